/*
 * A pooled obstacle that is kinematic after spawning; a hit from the Player-tagged object makes it
 * physical and knocks it upward and toward negative z, and despawning returns it to the origin.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class DestructibleObject : SpawnableObject {
	
	void Start () {
	
	}
	
	void Update () {
	
	}

	void OnSpawned () {
		transform.rigidbody.isKinematic = true;
	}

	void OnDespawned () {
		transform.position = Vector3.zero;
		transform.rotation = Quaternion.identity;
	}
	
	void OnCollisionEnter (Collision collision) {
		if (collision.gameObject.tag == "Player") {
			transform.rigidbody.isKinematic = false;
			transform.rigidbody.AddForce (new Vector3 (0, 500, -250), ForceMode.Impulse);
		}
	}
}
