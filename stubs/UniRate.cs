// Plain stand-in for UniRate (the app store's rate page is a service): it records that the rate
// page was asked for and prints it.
using System;

public class UniRate
{
	static UniRate s_instance;

	public int ratePageOpened;

	public static UniRate Instance {
		get {
			if (s_instance == null) s_instance = new UniRate ();
			return s_instance;
		}
	}

	public void OpenRatePage ()
	{
		ratePageOpened++;
		Console.WriteLine ("rate page opened");
	}
}
