// Stand-in for the Unity engine (not the engine itself): audio, animation, particles, cameras,
// renderers, meshes, materials, textures and the network ping are a device and a renderer here, so
// each only keeps what is set on it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
	}

	public enum AudioRolloffMode
	{
		Logarithmic,
		Linear,
		Custom
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public float pan;
		public float panLevel = 1f;
		public float maxDistance = 500f;
		public bool loop;
		public bool mute;
		public AudioRolloffMode rolloffMode;
		public bool isPlaying;
		public bool isPaused;

		/// <summary>
		/// isPlaying stays true until Stop, since no clip ever finishes here; in Unity a
		/// non-looping source stops playing at the clip's end.
		/// </summary>
		public void Play () { isPlaying = true; isPaused = false; }
		public void PlayDelayed (float delay) { Play (); }
		public void Stop () { isPlaying = false; isPaused = false; }
		public void Pause () { isPaused = true; }
		public void UnPause () { isPaused = false; }
	}

	public class AnimationState
	{
		public float speed = 1f;
	}

	public class Animation : Behaviour
	{
		public string playing;
		Dictionary<string, AnimationState> m_states = new Dictionary<string, AnimationState> ();

		public bool isPlaying { get { return playing != null; } }

		public AnimationState this[string name] {
			get {
				AnimationState state;
				// Any name gets a state made on first use, whereas Unity returns null for an
				// animation the component lacks.
				if (!m_states.TryGetValue (name, out state)) m_states[name] = state = new AnimationState ();
				return state;
			}
		}

		public bool Play (string animation)
		{
			playing = animation;
			return true;
		}

		public bool IsPlaying (string animation)
		{
			return playing == animation;
		}

		public void Stop ()
		{
			playing = null;
		}
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying;

		public void Play () { isPlaying = true; }
		public void Stop () { isPlaying = false; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material;
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public class Mesh : Object
	{
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	public class Texture : Object
	{
	}

	public enum TextureFormat
	{
		RGB24
	}

	public class Texture2D : Texture
	{
		public int width, height;

		public Texture2D (int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public Texture2D (int width, int height, TextureFormat format, bool mipmap) : this (width, height)
		{
		}

		/// <summary>
		/// These bodies are empty, so no pixels are stored, unlike Unity's Texture2D.
		/// </summary>
		public void SetPixel (int x, int y, Color color) { }
		public void Apply () { }
		public void ReadPixels (Rect source, int destX, int destY) { }
	}

	public class Material : Object
	{
		public Texture mainTexture;
		Dictionary<string, Vector4> m_vectors = new Dictionary<string, Vector4> ();

		public void SetVector (string propertyName, Vector4 vector)
		{
			m_vectors[propertyName] = vector;
		}

		public Vector4 GetVector (string propertyName)
		{
			Vector4 vector;
			m_vectors.TryGetValue (propertyName, out vector);
			return vector;
		}
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;

		public static Camera main {
			get {
				foreach (GameObject go in Engine.Objects ()) {
					if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
					Camera camera = go.GetComponent<Camera> ();
					if (camera != null && camera.enabled) return camera;
				}
				return null;
			}
		}
	}

	/// <summary>No network is reached: the ping only keeps its address and never finishes.</summary>
	public sealed class Ping
	{
		public string ip;
		public bool isDone { get { return false; } }

		public Ping (string address)
		{
			ip = address;
		}
	}
}
