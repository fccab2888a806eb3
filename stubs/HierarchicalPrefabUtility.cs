// Small working replacement for HierarchicalPrefabUtility, written from its caller LevelManager: a
// copy of a prefab's hierarchy, named with the "_(Clone)" suffix that GetCurrentObstacleSet strips.
using UnityEngine;

public static class HierarchicalPrefabUtility
{
	public static GameObject Instantiate (GameObject prefab)
	{
		GameObject copy = (GameObject)Object.Instantiate (prefab);
		copy.name = prefab.name + "_(Clone)";
		return copy;
	}
}
