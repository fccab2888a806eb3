// Stand-in for the Unity engine (not the engine itself): the player loop that the start drives
// (scenes, frames, messages, destruction), and Time, Input, Screen, Application, PlayerPrefs,
// Resources and Debug.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Drives the scripts as the player would. Scenes registered by name are built into one shared
	/// world list. LoadLevel destroys the old non-persistent roots and wakes the new ones. Frame
	/// advances time by 0.02 seconds, then runs Start, FixedUpdate, Update, due Invokes and
	/// coroutines, end-of-frame coroutines, queued destructions and any requested level, in that
	/// order.
	/// </summary>
	public static class Engine
	{
		static List<GameObject> s_objects;
		static List<Object> s_destroyQueue;
		static Dictionary<string, Action> s_scenes;
		static Dictionary<string, MethodInfo> s_methods;
		static string s_pendingLevel;
		internal static bool s_building;
		public static bool QuitRequested;

		public const float FrameTime = 0.02f;

		static List<GameObject> World { get { if (s_objects == null) s_objects = new List<GameObject> (); return s_objects; } }

		internal static GameObject[] Objects ()
		{
			return World.ToArray ();
		}

		internal static void Register (GameObject go)
		{
			World.Add (go);
		}

		public static void RegisterScene (string name, Action build)
		{
			if (s_scenes == null) s_scenes = new Dictionary<string, Action> ();
			s_scenes[name] = build;
		}

		/// <summary>Takes a built object out of the scene, as a prefab or other asset that only Instantiate brings in.</summary>
		public static T ToAsset<T> (T target) where T : Object
		{
			GameObject go = target is Component ? (target as Component).gameObject : target as GameObject;
			foreach (Transform t in go.GetComponentsInChildren<Transform> (true)) {
				World.Remove (t.gameObject);
				t.gameObject.m_asset = true;
			}
			return target;
		}

		internal static void RequestLevel (string name)
		{
			s_pendingLevel = name;
		}

		public static void LoadLevel (string name)
		{
			Action build;
			if (s_scenes == null || !s_scenes.TryGetValue (name, out build)) {
				Debug.LogError ("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			foreach (GameObject go in Objects ()) {
				if (go.transform.m_parent == null && !go.m_persistent && !go.m_destroyed) DestroyNow (go);
			}
			int first = World.Count;
			s_building = true;
			try {
				build ();
			} finally {
				s_building = false;
			}
			List<GameObject> loaded = World.GetRange (first, World.Count - first);
			foreach (GameObject go in loaded) {
				if (go.transform.m_parent == null) Wake (go);
			}
		}

		public static void Frame ()
		{
			Time.Advance (FrameTime);
			foreach (MonoBehaviour b in Behaviours ()) {
				if (b.m_awoken && !b.m_started && Live (b)) {
					b.m_started = true;
					Call (b, "Start", null, false);
				}
			}
			// Unity runs FixedUpdate zero or more times per frame; here it runs once per frame
			// with deltaTime, so at timeScale 2 the one call sees 0.04 seconds, and at timeScale 0
			// no call runs.
			if (Time.deltaTime > 0) {
				foreach (MonoBehaviour b in Behaviours ()) {
					if (b.m_started && Live (b)) Call (b, "FixedUpdate", null, false);
				}
				Physics.Step ();
			}
			foreach (MonoBehaviour b in Behaviours ()) {
				if (b.m_started && Live (b)) Call (b, "Update", null, false);
			}
			foreach (MonoBehaviour b in Behaviours ()) {
				if (Active (b)) {
					b.RunInvokes ();
					b.RunCoroutines (false);
				}
			}
			foreach (MonoBehaviour b in Behaviours ()) {
				if (Active (b)) b.RunCoroutines (true);
			}
			FlushDestroyed ();
			Input.EndFrame ();
			if (s_pendingLevel != null) {
				string level = s_pendingLevel;
				s_pendingLevel = null;
				LoadLevel (level);
			}
		}

		public static void Run (float seconds)
		{
			int frames = (int)Math.Ceiling (seconds / FrameTime - 0.001f);
			for (int i = 0; i < frames && !QuitRequested; i++) Frame ();
		}

		/// <summary>Sends a message to every active behaviour, as the player does with OnApplicationPause and the like.</summary>
		public static void Broadcast (string message, object value)
		{
			foreach (MonoBehaviour b in Behaviours ()) {
				if (Active (b)) Call (b, message, value, false);
			}
		}

		static bool Active (MonoBehaviour b)
		{
			return !b.m_destroyed && b.gameObject.activeInHierarchy;
		}

		static bool Live (MonoBehaviour b)
		{
			return Active (b) && b.m_enabled;
		}

		static List<MonoBehaviour> Behaviours ()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour> ();
			foreach (GameObject go in World.ToArray ()) {
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.m_components) {
					if (c is MonoBehaviour) list.Add ((MonoBehaviour)c);
				}
			}
			return list;
		}

		internal static MethodInfo FindMethod (Type type, string name, bool withArgument)
		{
			if (s_methods == null) s_methods = new Dictionary<string, MethodInfo> ();
			string key = type.FullName + ":" + name + ":" + withArgument;
			MethodInfo found;
			if (s_methods.TryGetValue (key, out found)) return found;
			MethodInfo none = null, one = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name != name) continue;
					int count = m.GetParameters ().Length;
					if (count == 0 && none == null) none = m;
					if (count == 1 && one == null) one = m;
				}
			}
			found = withArgument ? (one ?? none) : (none ?? one);
			s_methods[key] = found;
			return found;
		}

		/// <summary>Calls a message on one behaviour, private or not; answers whether it has that method.</summary>
		internal static bool Call (MonoBehaviour b, string name, object value, bool withArgument)
		{
			MethodInfo m = FindMethod (b.GetType (), name, withArgument || value != null);
			if (m == null) return false;
			ParameterInfo[] parameters = m.GetParameters ();
			object[] args = null;
			if (parameters.Length == 1) {
				Type type = parameters[0].ParameterType;
				args = new object[] { value == null ? (type.IsValueType ? Activator.CreateInstance (type) : null) : Convert (value, type) };
			}
			try {
				m.Invoke (b, args);
			} catch (TargetInvocationException e) {
				Debug.LogException (e.InnerException);
			}
			return true;
		}

		static object Convert (object value, Type type)
		{
			if (type.IsInstanceOfType (value)) return value;
			return System.Convert.ChangeType (value, type, CultureInfo.InvariantCulture);
		}

		internal static void Wake (GameObject go)
		{
			if (!go.m_activeSelf || go.m_destroyed) return;
			foreach (Component c in go.m_components.ToArray ()) WakeComponent (c);
			foreach (Transform child in go.transform.m_children.ToArray ()) Wake (child.gameObject);
		}

		internal static void WakeComponent (Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null || b.m_destroyed || !b.gameObject.activeInHierarchy) return;
			if (!b.m_awoken) {
				b.m_awoken = true;
				Call (b, "Awake", null, false);
			}
			if (b.m_enabled && !b.m_destroyed && b.gameObject.activeInHierarchy) Call (b, "OnEnable", null, false);
		}

		internal static void ActivationChanged (GameObject go, bool active)
		{
			if (s_building || go.m_asset) return;
			if (active) {
				Wake (go);
			} else {
				Sleep (go, true);
			}
		}

		static void Sleep (GameObject go, bool root)
		{
			if (!root && !go.m_activeSelf) return;
			foreach (Component c in go.m_components.ToArray ()) {
				MonoBehaviour b = c as MonoBehaviour;
				if (b == null || !b.m_awoken || b.m_destroyed) continue;
				b.StopAllCoroutines ();
				if (b.m_enabled) Call (b, "OnDisable", null, false);
			}
			foreach (Transform child in go.transform.m_children.ToArray ()) Sleep (child.gameObject, false);
		}

		internal static void QueueDestroy (Object obj)
		{
			if (s_destroyQueue == null) s_destroyQueue = new List<Object> ();
			s_destroyQueue.Add (obj);
		}

		static void FlushDestroyed ()
		{
			if (s_destroyQueue == null) return;
			while (s_destroyQueue.Count > 0) {
				Object obj = s_destroyQueue[0];
				s_destroyQueue.RemoveAt (0);
				if (obj.m_destroyed) continue;
				if (obj is GameObject) {
					DestroyNow ((GameObject)obj);
				} else {
					DestroyComponent ((Component)obj);
				}
			}
		}

		static void DestroyNow (GameObject go)
		{
			if (go.activeInHierarchy) Sleep (go, true);
			foreach (Transform t in go.GetComponentsInChildren<Transform> (true)) {
				foreach (Component c in t.gameObject.m_components.ToArray ()) {
					MonoBehaviour b = c as MonoBehaviour;
					if (b != null && b.m_awoken) Call (b, "OnDestroy", null, false);
					c.m_destroyed = true;
				}
				t.gameObject.m_destroyed = true;
				World.Remove (t.gameObject);
			}
			if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove (go.transform);
		}

		static void DestroyComponent (Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null && b.m_awoken && b.gameObject.activeInHierarchy) {
				b.StopAllCoroutines ();
				if (b.m_enabled) Call (b, "OnDisable", null, false);
				Call (b, "OnDestroy", null, false);
			}
			c.m_destroyed = true;
			c.gameObject.m_components.Remove (c);
		}
	}

	public static class Time
	{
		static float s_timeScale = 1f;

		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }

		public static float timeScale {
			get { return s_timeScale; }
			set { s_timeScale = Math.Max (0f, value); }
		}

		internal static void Advance (float step)
		{
			frameCount++;
			unscaledDeltaTime = step;
			deltaTime = step * s_timeScale;
			time += deltaTime;
			realtimeSinceStartup += step;
		}
	}

	public enum KeyCode
	{
		None,
		Escape,
		Return,
		Space
	}

	public static class Input
	{
		static List<KeyCode> s_down;

		public static bool GetKeyDown (KeyCode key)
		{
			return s_down != null && s_down.Contains (key);
		}

		/// <summary>Holds the key down for the next frame, as a key press on the device does.</summary>
		public static void PressKey (KeyCode key)
		{
			if (s_down == null) s_down = new List<KeyCode> ();
			s_down.Add (key);
		}

		internal static void EndFrame ()
		{
			if (s_down != null) s_down.Clear ();
		}
	}

	public static class Screen
	{
		/// <summary>
		/// These are fixed, writable values here; Unity's are read-only and report the real display
		/// size.
		/// </summary>
		public static int width = 1280;
		public static int height = 720;
	}

	public static class Application
	{
		public const string DataPathVariable = "GAME_DATA_PATH";

		public static string persistentDataPath {
			get {
				// Unity's path follows the platform and project settings; this one takes the
				// environment variable or a folder under local application data, and creates it on
				// each read.
				string path = Environment.GetEnvironmentVariable (DataPathVariable);
				if (string.IsNullOrEmpty (path)) path = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.LocalApplicationData), "unity-standin-game");
				Directory.CreateDirectory (path);
				return path;
			}
		}

		public static void LoadLevel (string name)
		{
			Engine.RequestLevel (name);
		}

		public static void Quit ()
		{
			Engine.Broadcast ("OnApplicationQuit", null);
			PlayerPrefs.Save ();
			Engine.QuitRequested = true;
		}
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> s_values;
		static string s_loadedFrom;

		/// <summary>
		/// Unlike Unity's per-platform store, prefs sit in a key=value text file that is reread
		/// when the data path changes, and only ints are kept.
		/// </summary>
		static string File { get { return Path.Combine (Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, string> Values {
			get {
				string file = File;
				if (s_values == null || s_loadedFrom != file) {
					s_values = new Dictionary<string, string> ();
					s_loadedFrom = file;
					if (System.IO.File.Exists (file)) {
						foreach (string line in System.IO.File.ReadAllLines (file)) {
							int eq = line.IndexOf ('=');
							if (eq > 0) s_values[line.Substring (0, eq)] = line.Substring (eq + 1);
						}
					}
				}
				return s_values;
			}
		}

		public static bool HasKey (string key)
		{
			return Values.ContainsKey (key);
		}

		public static void SetInt (string key, int value)
		{
			Values[key] = value.ToString (CultureInfo.InvariantCulture);
		}

		public static int GetInt (string key)
		{
			string value;
			int result;
			return Values.TryGetValue (key, out value) && int.TryParse (value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
		}

		public static void Save ()
		{
			List<string> lines = new List<string> ();
			foreach (KeyValuePair<string, string> pair in Values) lines.Add (pair.Key + "=" + pair.Value);
			System.IO.File.WriteAllLines (File, lines);
		}
	}

	public class TextAsset : Object
	{
		public string text;
	}

	public static class Resources
	{
		static Dictionary<string, Object> s_assets;

		/// <summary>Places an asset under a Resources path, as a project's Resources folder holds it.</summary>
		public static void Register (string path, Object asset)
		{
			if (s_assets == null) s_assets = new Dictionary<string, Object> ();
			s_assets[path] = asset;
		}

		public static Object Load (string path)
		{
			Object asset;
			if (s_assets != null && s_assets.TryGetValue (path, out asset)) return asset;
			// An unregistered path falls back to a same-named file of any extension under a
			// Resources folder beside the program, always returned as a TextAsset; Unity loads
			// only built assets, each with its own type.
			string folder = Path.Combine (AppContext.BaseDirectory, "Resources", Path.GetDirectoryName (path));
			if (!Directory.Exists (folder)) return null;
			foreach (string file in Directory.GetFiles (folder, Path.GetFileName (path) + ".*")) {
				if (Path.GetFileNameWithoutExtension (file) != Path.GetFileName (path)) continue;
				TextAsset text = new TextAsset ();
				text.name = Path.GetFileName (path);
				text.text = System.IO.File.ReadAllText (file);
				return text;
			}
			return null;
		}

		public static T Load<T> (string path) where T : Object
		{
			return Load (path) as T;
		}
	}

	public static class Debug
	{
		public static List<string> Errors;

		public static void Log (object message)
		{
			Console.WriteLine ("log: " + message);
		}

		public static void LogWarning (object message)
		{
			Console.WriteLine ("warning: " + message);
		}

		public static void LogError (object message)
		{
			// Unity keeps no such list; here each error, logged exceptions included, is also
			// collected in Errors.
			if (Errors == null) Errors = new List<string> ();
			Errors.Add (message.ToString ());
			Console.Error.WriteLine ("error: " + message);
		}

		public static void LogException (Exception e)
		{
			LogError (e.ToString ());
		}
	}
}
