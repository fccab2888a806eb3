/*
 * When the pool despawns an obstacle, its rigidbody and collider return from the state BombImpact
 * leaves them in.
 */
using UnityEngine;

public class ObstacleObject : SpawnableObject{

    void OnSpawned() {
    }

    void OnDespawned() {
        if (rigidbody != null) {
            rigidbody.isKinematic = true;
            rigidbody.useGravity = false;
        }
        if (collider != null)
        {
            collider.enabled = true;
        }

            
    }


}
