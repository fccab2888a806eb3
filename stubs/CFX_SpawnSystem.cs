// Small working replacement for the Cartoon FX spawn system, written from its callers in src/:
// each effect prefab gets a small pool of instances, made on first use and handed out in turn.
using System.Collections.Generic;
using UnityEngine;

public static class CFX_SpawnSystem
{
	const int PoolSize = 4;
	static Dictionary<GameObject, List<GameObject>> s_pools;
	static Dictionary<GameObject, int> s_next;

	public static GameObject GetNextObject (GameObject sourceObj, bool activateObject = true)
	{
		if (s_pools == null) {
			s_pools = new Dictionary<GameObject, List<GameObject>> ();
			s_next = new Dictionary<GameObject, int> ();
		}
		List<GameObject> pool;
		if (!s_pools.TryGetValue (sourceObj, out pool)) {
			s_pools[sourceObj] = pool = new List<GameObject> ();
			s_next[sourceObj] = 0;
		}
		int index = s_next[sourceObj];
		s_next[sourceObj] = (index + 1) % PoolSize;
		if (index >= pool.Count) pool.Add (null);
		if (pool[index] == null) {
			pool[index] = (GameObject)Object.Instantiate (sourceObj);
			pool[index].SetActive (false);
		}
		GameObject effect = pool[index];
		if (activateObject) {
			effect.SetActive (false);
			effect.SetActive (true);
		}
		return effect;
	}
}
