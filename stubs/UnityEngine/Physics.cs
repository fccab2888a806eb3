// Stand-in for the Unity engine (not the engine itself): plain physics. Box colliders are tested
// for overlap each frame and a new overlap sends OnTriggerEnter or OnCollisionEnter; rigidbodies
// keep their flags and velocity, and forces are only recorded.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool isTrigger;
		bool m_enabled = true;

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }

		public Rigidbody attachedRigidbody {
			get {
				for (Transform t = transform; t != null; t = t.parent) {
					Rigidbody body = t.GetComponent<Rigidbody> ();
					if (body != null) return body;
				}
				return null;
			}
		}

		internal virtual void Bounds (out Vector3 min, out Vector3 max)
		{
			min = max = transform.position;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override void Bounds (out Vector3 min, out Vector3 max)
		{
			Vector3 middle = transform.position + center;
			min = middle - size / 2f;
			max = middle + size / 2f;
		}
	}

	public enum ForceMode
	{
		Force,
		Acceleration,
		Impulse,
		VelocityChange
	}

	public class Rigidbody : Component
	{
		public bool isKinematic;
		public bool useGravity = true;
		public bool freezeRotation;
		public bool detectCollisions = true;
		public Vector3 velocity;
		public Vector3 centerOfMass;
		/// <summary>The forces asked for since the body was made, newest last.</summary>
		[NonSerialized] public List<Vector3> forces = new List<Vector3> ();

		public void AddForce (Vector3 force, ForceMode mode = ForceMode.Force) { forces.Add (force); }
		/// <summary>
		/// Torque is dropped with no record, whereas Unity would turn the body.
		/// </summary>
		public void AddTorque (Vector3 torque) { }
		public void AddTorque (float x, float y, float z, ForceMode mode) { }
		public void AddForceAtPosition (Vector3 force, Vector3 position, ForceMode mode) { forces.Add (force); }

		public void AddExplosionForce (float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
		{
			// Unity weakens the push with distance from explosionPosition inside explosionRadius
			// and aims it away from that point. This stub records a straight upward force of
			// explosionForce and ignores the position, radius, modifier and mode.
			forces.Add (Vector3.up * explosionForce);
		}
	}

	public struct ContactPoint
	{
		public Vector3 point;
		public Vector3 normal;
	}

	public class Collision
	{
		public Collider collider;
		public ContactPoint[] contacts;

		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.transform; } }
		public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
	}

	public static class Physics
	{
		static HashSet<long> s_touching;
		static Dictionary<Collider, int> s_ids;

		static long Key (Collider a, Collider b)
		{
			if (s_ids == null) s_ids = new Dictionary<Collider, int> ();
			int ia, ib;
			if (!s_ids.TryGetValue (a, out ia)) s_ids[a] = ia = s_ids.Count;
			if (!s_ids.TryGetValue (b, out ib)) s_ids[b] = ib = s_ids.Count;
			return ia < ib ? ((long)ia << 32) | (uint)ib : ((long)ib << 32) | (uint)ia;
		}

		internal static void Step ()
		{
			List<Collider> colliders = new List<Collider> ();
			foreach (GameObject go in Engine.Objects ()) {
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.m_components) {
					Collider col = c as Collider;
					if (col != null && col.enabled && !col.m_destroyed) colliders.Add (col);
				}
			}
			int n = colliders.Count;
			Vector3[] min = new Vector3[n], max = new Vector3[n];
			for (int i = 0; i < n; i++) colliders[i].Bounds (out min[i], out max[i]);
			HashSet<long> touching = new HashSet<long> ();
			for (int i = 0; i < n; i++) {
				for (int j = i + 1; j < n; j++) {
					if (min[i].x >= max[j].x || min[j].x >= max[i].x || min[i].y >= max[j].y || min[j].y >= max[i].y || min[i].z >= max[j].z || min[j].z >= max[i].z) continue;
					Collider a = colliders[i], b = colliders[j];
					if (a.enabled == false || b.enabled == false || a.m_destroyed || b.m_destroyed) continue;
					Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
					if ((ra != null && !ra.detectCollisions) || (rb != null && !rb.detectCollisions)) continue;
					bool trigger = a.isTrigger || b.isTrigger;
					// Unity sends trigger messages only when at least one of the two colliders has
					// a rigidbody. This stub sends them for any overlap involving a trigger and
					// requires a rigidbody only for collisions.
					if (!trigger && ra == null && rb == null) continue;
					long key = Key (a, b);
					touching.Add (key);
					if (s_touching != null && s_touching.Contains (key)) continue;
					if (trigger) {
						a.gameObject.SendMessage ("OnTriggerEnter", b, SendMessageOptions.DontRequireReceiver);
						b.gameObject.SendMessage ("OnTriggerEnter", a, SendMessageOptions.DontRequireReceiver);
					} else {
						a.gameObject.SendMessage ("OnCollisionEnter", Hit (min[i], max[i], b, min[j], max[j]), SendMessageOptions.DontRequireReceiver);
						b.gameObject.SendMessage ("OnCollisionEnter", Hit (min[j], max[j], a, min[i], max[i]), SendMessageOptions.DontRequireReceiver);
					}
				}
			}
			s_touching = touching;
		}

		/// <summary>The receiver's view of a hit: the normal points from the other collider to the receiver along the axis of least overlap.</summary>
		static Collision Hit (Vector3 minR, Vector3 maxR, Collider other, Vector3 minO, Vector3 maxO)
		{
			float[] overlap = new float[3];
			float[] direction = new float[3];
			float[] point = new float[3];
			float[] lowR = { minR.x, minR.y, minR.z }, highR = { maxR.x, maxR.y, maxR.z };
			float[] lowO = { minO.x, minO.y, minO.z }, highO = { maxO.x, maxO.y, maxO.z };
			int axis = 0;
			for (int k = 0; k < 3; k++) {
				float low = Math.Max (lowR[k], lowO[k]), high = Math.Min (highR[k], highO[k]);
				overlap[k] = high - low;
				point[k] = (low + high) / 2f;
				direction[k] = (lowR[k] + highR[k]) >= (lowO[k] + highO[k]) ? 1f : -1f;
				if (overlap[k] < overlap[axis]) axis = k;
			}
			float[] normal = new float[3];
			normal[axis] = direction[axis];
			Collision collision = new Collision ();
			collision.collider = other;
			ContactPoint contact = new ContactPoint ();
			contact.point = new Vector3 (point[0], point[1], point[2]);
			contact.normal = new Vector3 (normal[0], normal[1], normal[2]);
			collision.contacts = new ContactPoint[] { contact };
			return collision;
		}
	}
}
