// Small replacement for iTween's camera fade, written from its callers in src/: the fade is the
// renderer's work, so this keeps the fade texture and the amount last asked for.
using System.Collections;
using UnityEngine;

public static class iTween
{
	public static Texture2D fadeTexture;
	public static float fadeAmount;

	public static GameObject CameraFadeAdd (Texture2D texture)
	{
		fadeTexture = texture;
		return null;
	}

	public static void CameraFadeFrom (Hashtable args)
	{
		fadeAmount = System.Convert.ToSingle (args["amount"]);
	}

	public static Hashtable Hash (params object[] args)
	{
		Hashtable table = new Hashtable ();
		for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
		return table;
	}
}
