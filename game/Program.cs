/*
 * Runs each standard-input line through Host.Execute and prints any non-empty output, until input
 * ends or a quit is requested.
 */
using System;
using UnityEngine;

public static class Program
{
	public static void Main (string[] args)
	{
		Host.Start ();
		string line;
		while (!Engine.QuitRequested && (line = Console.ReadLine ()) != null) {
			string output = Host.Execute (line);
			if (output.Length > 0) Console.WriteLine (output.TrimEnd ());
		}
		if (!Engine.QuitRequested) Application.Quit ();
	}
}
