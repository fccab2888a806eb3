// Small working replacement for PlayMaker, written from its callers in src/: a finite-state
// machine whose states send their entry messages to their own GameObject and move on events.
// The graph itself is the game's flow and is built with the scene.
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public class Fsm
	{
		internal GameObject m_owner;
		Dictionary<string, string[]> m_messages = new Dictionary<string, string[]> ();
		Dictionary<string, string> m_transitions = new Dictionary<string, string> ();

		public string ActiveStateName;

		public void AddState (string name, params string[] entryMessages)
		{
			m_messages[name] = entryMessages;
			if (ActiveStateName == null) ActiveStateName = name;
		}

		public void AddTransition (string from, string eventName, string to)
		{
			m_transitions[from + "/" + eventName] = to;
		}

		public void Event (string eventName)
		{
			string next;
			if (ActiveStateName == null || !m_transitions.TryGetValue (ActiveStateName + "/" + eventName, out next)) return;
			ActiveStateName = next;
			foreach (string message in m_messages[next]) m_owner.SendMessage (message);
			if (ActiveStateName == next) Event ("FINISHED");
		}
	}
}

public class PlayMakerFSM : MonoBehaviour
{
	HutongGames.PlayMaker.Fsm m_fsm = new HutongGames.PlayMaker.Fsm ();

	public HutongGames.PlayMaker.Fsm Fsm {
		get {
			m_fsm.m_owner = gameObject;
			return m_fsm;
		}
	}
}
