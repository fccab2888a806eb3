// Stand-in for the Unity engine (not the engine itself): MonoBehaviour with coroutines and Invoke,
// run by the frame loop in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// A coroutine runs to its first yield when started, then Engine.Frame resumes it at most once
	/// per later frame after Invokes, with WaitForEndOfFrame ones in a second pass. WaitForSeconds
	/// counts scaled Time.time, and a yielded Coroutine waits until that one is done.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool m_awoken;
		[NonSerialized] internal bool m_started;
		[NonSerialized] internal List<Coroutine> m_coroutines = new List<Coroutine> ();
		[NonSerialized] internal List<KeyValuePair<string, float>> m_invokes = new List<KeyValuePair<string, float>> ();

		public Coroutine StartCoroutine (IEnumerator routine)
		{
			return Begin (routine, null);
		}

		public Coroutine StartCoroutine (string methodName, object value = null)
		{
			MethodInfo method = Engine.FindMethod (GetType (), methodName, value != null);
			if (method == null) {
				Debug.LogError ("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object[] args = method.GetParameters ().Length == 1 ? new object[] { value } : null;
			return Begin ((IEnumerator)method.Invoke (this, args), methodName);
		}

		Coroutine Begin (IEnumerator routine, string methodName)
		{
			if (!gameObject.activeInHierarchy) {
				Debug.LogError ("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine (routine, methodName);
			m_coroutines.Add (co);
			co.Step (this);
			return co;
		}

		public void StopCoroutine (string methodName)
		{
			foreach (Coroutine co in m_coroutines) {
				if (co.m_name == methodName) co.m_done = true;
			}
		}

		public void StopAllCoroutines ()
		{
			foreach (Coroutine co in m_coroutines) co.m_done = true;
		}

		public void Invoke (string methodName, float time)
		{
			m_invokes.Add (new KeyValuePair<string, float> (methodName, Time.time + time));
		}

		internal void RunInvokes ()
		{
			if (m_invokes.Count == 0) return;
			foreach (KeyValuePair<string, float> due in m_invokes.ToArray ()) {
				if (due.Value > Time.time) continue;
				m_invokes.Remove (due);
				Engine.Call (this, due.Key, null, false);
			}
		}

		internal void RunCoroutines (bool endOfFrame)
		{
			if (m_coroutines.Count == 0) return;
			foreach (Coroutine co in m_coroutines.ToArray ()) {
				if (!co.m_done && co.Ready (endOfFrame)) co.Step (this);
			}
			m_coroutines.RemoveAll (c => c.m_done);
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_seconds;

		public WaitForSeconds (float seconds)
		{
			m_seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator m_routine;
		internal string m_name;
		internal bool m_done;
		object m_wait;
		float m_resumeTime;
		int m_stepFrame;

		internal Coroutine (IEnumerator routine, string name)
		{
			m_routine = routine;
			m_name = name;
		}

		internal bool Ready (bool endOfFrame)
		{
			if (m_wait is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame || m_stepFrame == Time.frameCount) return false;
			if (m_wait is WaitForSeconds) return Time.time >= m_resumeTime;
			if (m_wait is Coroutine) return ((Coroutine)m_wait).m_done;
			return true;
		}

		internal void Step (MonoBehaviour owner)
		{
			m_stepFrame = Time.frameCount;
			bool more;
			try {
				more = m_routine.MoveNext ();
			} catch (Exception e) {
				Debug.LogException (e);
				more = false;
			}
			if (!more) {
				m_done = true;
				return;
			}
			m_wait = m_routine.Current;
			if (m_wait is WaitForSeconds) m_resumeTime = Time.time + ((WaitForSeconds)m_wait).m_seconds;
		}
	}
}
