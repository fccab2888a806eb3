/*
 * Inspector settings for placing a spawnable object: its lane, offset, centering and rotation.
 * Each one requires a SpawnProbability.
 */
using UnityEngine;

[RequireComponent(typeof(SpawnProbability))]
public class SpawnableObject : MonoBehaviour {
    public enum SpawnPosition {
        left,center,right,sides,all
    }
    public SpawnPosition  spawnPosition;
    public float positionOffset;
    public bool centerObject;
    public Vector3 rotationOffset;
    public bool randomRotation;
}
