// Plain stand-in for the GameAnalytics service (nothing is sent anywhere): events queue in memory
// and ForceSubmit empties the queue.
using System.Collections.Generic;

public static class GA_Queue
{
	static List<string> s_events;

	public static List<string> Events {
		get {
			if (s_events == null) s_events = new List<string> ();
			return s_events;
		}
	}

	public static int submitted;

	public static void ForceSubmit ()
	{
		submitted += Events.Count;
		Events.Clear ();
	}
}

public static class GA
{
	public static class API
	{
		public static class Design
		{
			public static void NewEvent (string eventName)
			{
				GA_Queue.Events.Add (eventName);
			}

			public static void NewEvent (string eventName, float value)
			{
				GA_Queue.Events.Add (eventName + "=" + value);
			}
		}

		public static class Business
		{
			public static void NewEvent (string eventName, string currency, int amount)
			{
				GA_Queue.Events.Add (eventName + "=" + amount + " " + currency);
			}
		}
	}
}
