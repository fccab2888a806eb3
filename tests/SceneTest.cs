using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

/// <summary>
/// Each test starts the program afresh: static state as a new process has it, an empty save
/// folder, and the scenes loaded by the start. Scripts may log no error.
/// </summary>
public abstract class SceneTest : IDisposable
{
	static readonly List<KeyValuePair<FieldInfo, object>> Statics = Snapshot ();
	protected readonly string DataPath = Path.Combine (Path.GetTempPath (), "game-test-" + Guid.NewGuid ().ToString ("N"));

	static List<KeyValuePair<FieldInfo, object>> Snapshot ()
	{
		List<KeyValuePair<FieldInfo, object>> fields = new List<KeyValuePair<FieldInfo, object>> ();
		foreach (Type type in typeof(Host).Assembly.GetTypes ()) {
			if (type.ContainsGenericParameters) continue;
			foreach (FieldInfo f in type.GetFields (BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				if (!f.IsLiteral && !f.IsInitOnly) fields.Add (new KeyValuePair<FieldInfo, object> (f, f.GetValue (null)));
			}
		}
		return fields;
	}

	readonly List<string> m_errors = new List<string> ();

	protected SceneTest ()
	{
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Environment.SetEnvironmentVariable (Application.DataPathVariable, DataPath);
		Debug.Errors = null;
		Restart ();
	}

	/// <summary>Ends the program and starts it again on the same save folder.</summary>
	protected void Restart ()
	{
		if (Debug.Errors != null) m_errors.AddRange (Debug.Errors);
		foreach (KeyValuePair<FieldInfo, object> field in Statics) field.Key.SetValue (null, field.Value);
		Host.Start ();
	}

	/// <summary>Starts the program on a save that holds the given progress, as a returning player has it.</summary>
	protected void Returning (Action<GameData> progress)
	{
		progress (GameData.Instance);
		GameData.Instance.Save ();
		GameData.Instance.SavePlayerPrefs ();
		Restart ();
	}

	protected string Do (params string[] commands)
	{
		string output = "";
		foreach (string command in commands) output = Host.Execute (command);
		return output;
	}

	protected static string Screen { get { return Host.Screen (); } }
	protected static GameManager.GameStates State { get { return GameManager.currentState; } }
	protected static GameObject Player { get { return GameManager.Instance.player; } }
	protected static Transform Truck { get { return EnemyController.instance.transform; } }

	protected static void Wait (float seconds)
	{
		Engine.Run (seconds);
	}

	protected static bool WaitUntil (Func<bool> condition, float seconds)
	{
		for (float t = 0; t < seconds; t += Engine.FrameTime) {
			if (condition ()) return true;
			Engine.Frame ();
		}
		return condition ();
	}

	/// <summary>Starts a run and waits for the intro to hand over to play.</summary>
	protected void StartRun (bool toSafeLane)
	{
		Do ("GUIManager OnStartGame");
		Assert.True (WaitUntil (() => State == GameManager.GameStates.gamePlaying, 6));
		Wait (0.1f);
		if (toSafeLane) Do ("GUIManager OnTurnLeft", "GUIManager OnTurnLeft");
	}

	protected static GameObject Find (string name)
	{
		return GameObject.Find (name);
	}

	public void Dispose ()
	{
		if (Debug.Errors != null) m_errors.AddRange (Debug.Errors);
		if (Directory.Exists (DataPath)) Directory.Delete (DataPath, true);
		Assert.Empty (m_errors);
	}
}
