// Small working replacement for PoolManager, written from its callers in src/: a SpawnPool
// registers under its poolName, Spawn reuses a despawned instance of a prefab or makes one, placed
// where the prefab is, and Despawn puts it away again.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
	public static class PoolManager
	{
		static Dictionary<string, SpawnPool> s_pools;

		public static Dictionary<string, SpawnPool> Pools {
			get {
				if (s_pools == null) s_pools = new Dictionary<string, SpawnPool> ();
				return s_pools;
			}
		}
	}

	public class SpawnPool : MonoBehaviour
	{
		public string poolName = "";
		List<KeyValuePair<Transform, Transform>> m_instances = new List<KeyValuePair<Transform, Transform>> ();

		void Awake ()
		{
			PoolManager.Pools[poolName] = this;
		}

		public Transform Spawn (Transform prefab)
		{
			Transform instance = null;
			foreach (KeyValuePair<Transform, Transform> pair in m_instances) {
				if (pair.Key == prefab && pair.Value != null && !pair.Value.gameObject.activeSelf) {
					instance = pair.Value;
					break;
				}
			}
			if (instance == null) {
				instance = (Transform)Instantiate (prefab);
				instance.parent = transform;
				m_instances.Add (new KeyValuePair<Transform, Transform> (prefab, instance));
			}
			instance.position = prefab.position;
			instance.rotation = prefab.rotation;
			instance.gameObject.SetActive (true);
			instance.gameObject.BroadcastMessage ("OnSpawned", null, SendMessageOptions.DontRequireReceiver);
			return instance;
		}

		public void Despawn (Transform instance)
		{
			instance.gameObject.BroadcastMessage ("OnDespawned", null, SendMessageOptions.DontRequireReceiver);
			instance.gameObject.SetActive (false);
		}
	}
}
