// Stand-in for the Unity engine (not the engine itself): objects, game objects, components and the
// transform hierarchy, with only the members that the scripts, the other stubs and the start call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Keeps the object graph in memory. Each GameObject registers with Engine when built and owns
	/// its components and a Transform tree. Instantiate clones a tree, copies serialized fields,
	/// remaps references into the clone and then wakes it. Destroyed objects compare equal to null,
	/// as in Unity.
	/// </summary>
	public class Object
	{
		[NonSerialized] internal bool m_destroyed;
		[NonSerialized] internal string m_name = "";

		public string name {
			get { return this is Component ? ((Component)this).gameObject.m_name : m_name; }
			set { if (this is Component) ((Component)this).gameObject.m_name = value; else m_name = value; }
		}

		internal static bool IsNull (Object o)
		{
			return ReferenceEquals (o, null) || o.m_destroyed;
		}

		public static bool operator == (Object a, Object b)
		{
			bool aNull = IsNull (a), bNull = IsNull (b);
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals (a, b);
		}

		public static bool operator != (Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool (Object o)
		{
			return !IsNull (o);
		}

		public override bool Equals (object o)
		{
			return ReferenceEquals (this, o);
		}

		public override int GetHashCode ()
		{
			return base.GetHashCode ();
		}

		public override string ToString ()
		{
			return name + " (" + GetType ().Name + ")";
		}

		public static void Destroy (Object obj)
		{
			if (!IsNull (obj)) Engine.QueueDestroy (obj);
		}

		public static void DontDestroyOnLoad (Object target)
		{
			GameObject go = target is Component ? ((Component)target).gameObject : target as GameObject;
			// Unity warns and ignores the call for a child object; this marks the child's root as
			// persistent instead.
			if (go != null) go.transform.root.gameObject.m_persistent = true;
		}

		public static Object Instantiate (Object original)
		{
			GameObject source = original is Component ? ((Component)original).gameObject : (GameObject)original;
			Dictionary<Object, Object> map = new Dictionary<Object, Object> ();
			bool building = Engine.s_building;
			Engine.s_building = true;
			GameObject copy = CloneTree (source, map);
			foreach (KeyValuePair<Object, Object> pair in map) {
				if (pair.Key is Component && !(pair.Key is Transform)) CopyFields ((Component)pair.Key, (Component)pair.Value, map);
			}
			copy.m_name = source.m_name + "(Clone)";
			Engine.s_building = building;
			if (!building) Engine.Wake (copy);
			return map[original];
		}

		public static Object Instantiate (Object original, Vector3 position, Quaternion rotation)
		{
			// Outside scene building, Awake and OnEnable run inside the call above, before the
			// position and rotation are set; Unity applies them first, so there Awake sees the new
			// transform.
			Object copy = Instantiate (original);
			Transform t = copy is Component ? ((Component)copy).transform : ((GameObject)copy).transform;
			t.position = position;
			t.rotation = rotation;
			return copy;
		}

		static GameObject CloneTree (GameObject source, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject (source.m_name);
			copy.tag = source.tag;
			copy.m_activeSelf = source.m_activeSelf;
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.m_localPosition = source.transform.m_localPosition;
			copy.transform.m_localEuler = source.transform.m_localEuler;
			foreach (Component c in source.m_components) {
				if (c is Transform) continue;
				Component clone = (Component)Activator.CreateInstance (c.GetType (), true);
				copy.Attach (clone);
				map[c] = clone;
			}
			foreach (Transform child in source.transform.m_children) {
				GameObject childCopy = CloneTree (child.gameObject, map);
				childCopy.transform.m_parent = copy.transform;
				copy.transform.m_children.Add (childCopy.transform);
			}
			return copy;
		}

		static void CopyFields (Component from, Component to, Dictionary<Object, Object> map)
		{
			if (from is Behaviour) ((Behaviour)to).m_enabled = ((Behaviour)from).m_enabled;
			for (Type t = from.GetType (); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) {
				bool engineType = t.Namespace == "UnityEngine";
				foreach (FieldInfo f in t.GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if ((f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
					if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField> () == null) continue;
					// Only Unity objects, arrays and generic lists are remapped or copied, so
					// another class instance held in a field is shared with the original, whereas
					// Unity's serialization gives the copy its own instance.
					f.SetValue (to, Remap (f.GetValue (from), map));
				}
			}
		}

		static object Remap (object value, Dictionary<Object, Object> map)
		{
			Object unityObject = value as Object;
			if (!ReferenceEquals (unityObject, null)) {
				Object mapped;
				return map.TryGetValue (unityObject, out mapped) ? mapped : value;
			}
			Array array = value as Array;
			if (array != null) {
				Array copy = (Array)array.Clone ();
				for (int i = 0; i < copy.Length; i++) copy.SetValue (Remap (copy.GetValue (i), map), i);
				return copy;
			}
			IList list = value as IList;
			if (list != null && value.GetType ().IsGenericType) {
				IList copy = (IList)Activator.CreateInstance (value.GetType ());
				foreach (object item in list) copy.Add (Remap (item, map));
				return copy;
			}
			return value;
		}

		public static Object[] FindObjectsOfType (Type type)
		{
			List<Object> found = new List<Object> ();
			foreach (GameObject go in Engine.Objects ()) {
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.m_components) {
					if (type.IsInstanceOfType (c) && !c.m_destroyed) found.Add (c);
				}
			}
			Array result = Array.CreateInstance (type, found.Count);
			for (int i = 0; i < found.Count; i++) result.SetValue (found[i], i);
			return (Object[])result;
		}

		public static Object FindObjectOfType (Type type)
		{
			Object[] found = FindObjectsOfType (type);
			return found.Length > 0 ? found[0] : null;
		}

		public static T FindObjectOfType<T> () where T : Object
		{
			return (T)FindObjectOfType (typeof(T));
		}
	}

	public sealed class GameObject : Object
	{
		[NonSerialized] internal List<Component> m_components = new List<Component> ();
		[NonSerialized] internal bool m_activeSelf = true;
		[NonSerialized] internal bool m_persistent;
		[NonSerialized] internal bool m_asset;
		Transform m_transform;

		public string tag = "Untagged";

		public GameObject () : this ("New Game Object")
		{
		}

		public GameObject (string name)
		{
			m_name = name;
			m_transform = new Transform ();
			Attach (m_transform);
			Engine.Register (this);
		}

		public GameObject (string name, params Type[] components) : this (name)
		{
			foreach (Type t in components) AddComponent (t);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_activeSelf; } }

		public bool activeInHierarchy {
			get {
				if (m_destroyed || !m_activeSelf) return false;
				Transform parent = m_transform.m_parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		internal void Attach (Component c)
		{
			c.m_gameObject = this;
			m_components.Add (c);
		}

		public void SetActive (bool value)
		{
			if (m_activeSelf == value) return;
			bool was = activeInHierarchy;
			m_activeSelf = value;
			if (was != activeInHierarchy) Engine.ActivationChanged (this, !was);
		}

		public bool CompareTag (string t)
		{
			return tag == t;
		}

		public Component AddComponent (Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes (typeof(RequireComponent), true)) {
				if (GetComponent (r.m_Type0) == null) AddComponent (r.m_Type0);
			}
			Component c = (Component)Activator.CreateInstance (type, true);
			Attach (c);
			if (!Engine.s_building && activeInHierarchy) Engine.WakeComponent (c);
			return c;
		}

		public T AddComponent<T> () where T : Component
		{
			return (T)AddComponent (typeof(T));
		}

		public Component GetComponent (Type type)
		{
			foreach (Component c in m_components) {
				if (type.IsInstanceOfType (c) && !c.m_destroyed) return c;
			}
			return null;
		}

		public T GetComponent<T> () where T : class
		{
			return GetComponent (typeof(T)) as T;
		}

		public T[] GetComponents<T> () where T : class
		{
			List<T> found = new List<T> ();
			foreach (Component c in m_components) {
				T t = c as T;
				if (t != null && !c.m_destroyed) found.Add (t);
			}
			return found.ToArray ();
		}

		public T GetComponentInChildren<T> () where T : class
		{
			T[] all = GetComponentsInChildren<T> ();
			return all.Length > 0 ? all[0] : null;
		}

		public T[] GetComponentsInChildren<T> () where T : class
		{
			return GetComponentsInChildren<T> (false);
		}

		public T[] GetComponentsInChildren<T> (bool includeInactive) where T : class
		{
			List<T> found = new List<T> ();
			Collect (this, found, includeInactive);
			return found.ToArray ();
		}

		static void Collect<T> (GameObject go, List<T> found, bool includeInactive) where T : class
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			found.AddRange (go.GetComponents<T> ());
			foreach (Transform child in go.m_transform.m_children) Collect (child.gameObject, found, includeInactive);
		}

		public void SendMessage (string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			if (activeInHierarchy) {
				foreach (Component c in m_components.ToArray ()) {
					MonoBehaviour b = c as MonoBehaviour;
					if (b != null && !b.m_destroyed && Engine.Call (b, methodName, value, false)) received = true;
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError ("SendMessage " + methodName + " has no receiver on " + m_name + "!");
		}

		public void SendMessage (string methodName, SendMessageOptions options)
		{
			SendMessage (methodName, null, options);
		}

		public void BroadcastMessage (string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			// The options argument is ignored: every level uses DontRequireReceiver, so no error
			// is logged when nothing in the hierarchy receives the message, unlike Unity with
			// RequireReceiver.
			SendMessage (methodName, value, SendMessageOptions.DontRequireReceiver);
			foreach (Transform child in m_transform.m_children.ToArray ()) child.gameObject.BroadcastMessage (methodName, value, SendMessageOptions.DontRequireReceiver);
		}

		public static GameObject Find (string name)
		{
			foreach (GameObject go in Engine.Objects ()) {
				// This matches the exact name only; Unity also accepts a path with slashes.
				if (go.m_name == name && go.activeInHierarchy) return go;
			}
			return null;
		}

		public static GameObject FindGameObjectWithTag (string tag)
		{
			foreach (GameObject go in Engine.Objects ()) {
				// An undefined tag just finds nothing here, whereas Unity throws.
				if (go.tag == tag && go.activeInHierarchy) return go;
			}
			return null;
		}

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody> (); } }
		public Collider collider { get { return GetComponent<Collider> (); } }
		public Renderer renderer { get { return GetComponent<Renderer> (); } }
		public AudioSource audio { get { return GetComponent<AudioSource> (); } }
		public Animation animation { get { return GetComponent<Animation> (); } }
		public Camera camera { get { return GetComponent<Camera> (); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem> (); } }
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject m_gameObject;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.transform; } }
		public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }

		public bool CompareTag (string t) { return m_gameObject.tag == t; }
		public Component GetComponent (Type type) { return m_gameObject.GetComponent (type); }
		public T GetComponent<T> () where T : class { return m_gameObject.GetComponent<T> (); }
		public T GetComponentInChildren<T> () where T : class { return m_gameObject.GetComponentInChildren<T> (); }
		public T[] GetComponentsInChildren<T> () where T : class { return m_gameObject.GetComponentsInChildren<T> (); }
		public T[] GetComponentsInChildren<T> (bool includeInactive) where T : class { return m_gameObject.GetComponentsInChildren<T> (includeInactive); }

		public void SendMessage (string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			m_gameObject.SendMessage (methodName, value, options);
		}

		public void BroadcastMessage (string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			m_gameObject.BroadcastMessage (methodName, value, options);
		}

		public Rigidbody rigidbody { get { return m_gameObject.rigidbody; } }
		public Collider collider { get { return m_gameObject.collider; } }
		public Renderer renderer { get { return m_gameObject.renderer; } }
		public AudioSource audio { get { return m_gameObject.audio; } }
		public Animation animation { get { return m_gameObject.animation; } }
		public Camera camera { get { return m_gameObject.camera; } }
		public ParticleSystem particleSystem { get { return m_gameObject.particleSystem; } }
	}

	public class Behaviour : Component
	{
		[NonSerialized] internal bool m_enabled = true;

		public bool enabled {
			get { return m_enabled; }
			set {
				if (m_enabled == value) return;
				m_enabled = value;
				MonoBehaviour b = this as MonoBehaviour;
				if (b != null && b.m_awoken && gameObject.activeInHierarchy) Engine.Call (b, value ? "OnEnable" : "OnDisable", null, false);
			}
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal Vector3 m_localPosition;
		internal Vector3 m_localEuler;
		[NonSerialized] internal Transform m_parent;
		[NonSerialized] internal List<Transform> m_children = new List<Transform> ();

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }

		public Vector3 position {
			// World position adds the parents' positions without their rotation, unlike Unity, and
			// there is no scale at all.
			get { return m_parent == null ? m_localPosition : m_parent.position + m_localPosition; }
			set { m_localPosition = m_parent == null ? value : value - m_parent.position; }
		}

		public Vector3 localEulerAngles { get { return m_localEuler; } set { m_localEuler = Quaternion.Normalize (value); } }

		public Vector3 eulerAngles {
			// Euler angles are added component by component, which matches Unity's composed
			// rotation only when the rotations share one axis.
			get { return m_parent == null ? m_localEuler : Quaternion.Normalize (m_parent.eulerAngles + m_localEuler); }
			set { m_localEuler = Quaternion.Normalize (m_parent == null ? value : value - m_parent.eulerAngles); }
		}

		public Quaternion rotation { get { return Quaternion.Euler (eulerAngles); } set { eulerAngles = value.eulerAngles; } }

		public Transform parent {
			get { return m_parent; }
			set {
				if (m_parent == value) return;
				Vector3 world = position;
				Vector3 worldEuler = eulerAngles;
				bool was = gameObject.activeInHierarchy;
				if (m_parent != null) m_parent.m_children.Remove (this);
				m_parent = value;
				if (value != null) value.m_children.Add (this);
				position = world;
				eulerAngles = worldEuler;
				if (was != gameObject.activeInHierarchy) Engine.ActivationChanged (gameObject, !was);
			}
		}

		public Transform root { get { return m_parent == null ? this : m_parent.root; } }
		public int childCount { get { return m_children.Count; } }

		public Transform GetChild (int index)
		{
			return m_children[index];
		}

		public Transform Find (string name)
		{
			foreach (Transform child in m_children) {
				if (child.gameObject.m_name == name) return child;
			}
			return null;
		}

		public IEnumerator GetEnumerator ()
		{
			return m_children.ToArray ().GetEnumerator ();
		}

		public void Translate (Vector3 translation)
		{
			position += translation;
		}

		public void Translate (float x, float y, float z)
		{
			Translate (new Vector3 (x, y, z));
		}

		public void Rotate (Vector3 axis, float angle)
		{
			// Adds axis times angle to the local Euler angles instead of rotating about the axis
			// as Unity does; the two agree for a unit principal axis on an object with no other
			// rotation.
			localEulerAngles = m_localEuler + axis * angle;
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}

	[AttributeUsage (AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;

		public RequireComponent (Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}
	}

	[AttributeUsage (AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage (AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}
}
