/*
 * Inspector-set spawn settings for an obstacle prefab; Start resets spawnStep to zero.
 */
using UnityEngine;

public class SpawnProbability : MonoBehaviour {
    public float probability;
    public int distanceStart;
    public int stepDistance;
    
    [HideInInspector]
    public int spawnStep;

	void Start () {
        spawnStep = 0;
	}
}
