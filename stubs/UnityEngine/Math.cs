// Stand-in for the Unity engine (not the engine itself): the vector, rotation, colour, rect and
// random maths that the scripts use. Rotations are kept as Euler angles.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Vectors, colours and rects are plain fields with the operators the scripts use, while Mathf
	/// and Random wrap System.Math and System.Random.
	/// </summary>
	public struct Vector2
	{
		public float x, y;

		public Vector2 (float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero { get { return new Vector2 (0, 0); } }

		public override string ToString ()
		{
			return "(" + x.ToString ("0.00") + ", " + y.ToString ("0.00") + ")";
		}
	}

	public struct Vector4
	{
		public float x, y, z, w;

		public Vector4 (float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static implicit operator Vector4 (Vector2 v)
		{
			return new Vector4 (v.x, v.y, 0, 0);
		}
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3 (float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero { get { return new Vector3 (0, 0, 0); } }
		public static Vector3 one { get { return new Vector3 (1, 1, 1); } }
		public static Vector3 up { get { return new Vector3 (0, 1, 0); } }
		public static Vector3 forward { get { return new Vector3 (0, 0, 1); } }
		public static Vector3 right { get { return new Vector3 (1, 0, 0); } }

		public float magnitude { get { return (float)Math.Sqrt (x * x + y * y + z * z); } }

		public static Vector3 operator + (Vector3 a, Vector3 b) { return new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator - (Vector3 a, Vector3 b) { return new Vector3 (a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator - (Vector3 a) { return new Vector3 (-a.x, -a.y, -a.z); }
		public static Vector3 operator * (Vector3 a, float d) { return new Vector3 (a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator * (float d, Vector3 a) { return a * d; }
		public static Vector3 operator / (Vector3 a, float d) { return new Vector3 (a.x / d, a.y / d, a.z / d); }
		public static bool operator == (Vector3 a, Vector3 b) { return (a - b).magnitude < 1e-5f; }
		public static bool operator != (Vector3 a, Vector3 b) { return !(a == b); }

		public override bool Equals (object o) { return o is Vector3 && this == (Vector3)o; }
		public override int GetHashCode () { return x.GetHashCode () ^ y.GetHashCode () ^ z.GetHashCode (); }

		public static float Dot (Vector3 a, Vector3 b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z;
		}

		public static Vector3 Lerp (Vector3 a, Vector3 b, float t)
		{
			t = Mathf.Clamp01 (t);
			return a + (b - a) * t;
		}

		public static Vector3 MoveTowards (Vector3 current, Vector3 target, float maxDistanceDelta)
		{
			Vector3 toTarget = target - current;
			float distance = toTarget.magnitude;
			if (distance <= maxDistanceDelta || distance == 0f) return target;
			return current + toTarget / distance * maxDistanceDelta;
		}

		public override string ToString ()
		{
			return "(" + x.ToString ("0.00") + ", " + y.ToString ("0.00") + ", " + z.ToString ("0.00") + ")";
		}
	}

	public struct Quaternion
	{
		Vector3 m_euler;

		public static Quaternion identity { get { return new Quaternion (); } }
		public Vector3 eulerAngles { get { return m_euler; } set { m_euler = Normalize (value); } }

		public static Quaternion Euler (float x, float y, float z)
		{
			return Euler (new Vector3 (x, y, z));
		}

		public static Quaternion Euler (Vector3 euler)
		{
			Quaternion q = new Quaternion ();
			q.m_euler = Normalize (euler);
			return q;
		}

		internal static Vector3 Normalize (Vector3 e)
		{
			return new Vector3 (Mathf.Repeat (e.x, 360), Mathf.Repeat (e.y, 360), Mathf.Repeat (e.z, 360));
		}
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;

		public static float Sin (float f) { return (float)Math.Sin (f); }
		public static float Abs (float f) { return Math.Abs (f); }
		public static float Round (float f) { return (float)Math.Round (f, MidpointRounding.ToEven); }
		public static int FloorToInt (float f) { return (int)Math.Floor (f); }
		public static int RoundToInt (float f) { return (int)Math.Round (f, MidpointRounding.ToEven); }
		public static float Max (float a, float b) { return a > b ? a : b; }

		public static float Clamp (float value, float min, float max)
		{
			return value < min ? min : value > max ? max : value;
		}

		public static int Clamp (int value, int min, int max)
		{
			return value < min ? min : value > max ? max : value;
		}

		public static float Clamp01 (float value)
		{
			return Clamp (value, 0f, 1f);
		}

		public static float Lerp (float a, float b, float t)
		{
			return a + (b - a) * Clamp01 (t);
		}

		public static float SmoothStep (float from, float to, float t)
		{
			t = Clamp01 (t);
			t = -2f * t * t * t + 3f * t * t;
			return to * t + from * (1f - t);
		}

		public static float Repeat (float t, float length)
		{
			return t - (float)Math.Floor (t / length) * length;
		}

		public static float DeltaAngle (float current, float target)
		{
			float delta = Repeat (target - current, 360f);
			return delta > 180f ? delta - 360f : delta;
		}

		/// <summary>
		/// Unity's SmoothDamp also takes maxSpeed and deltaTime; this behaves as Unity does with
		/// their defaults, no speed limit and Time.deltaTime.
		/// </summary>
		public static float SmoothDamp (float current, float target, ref float currentVelocity, float smoothTime)
		{
			smoothTime = Max (0.0001f, smoothTime);
			float omega = 2f / smoothTime;
			float x = omega * Time.deltaTime;
			float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
			float change = current - target;
			float temp = (currentVelocity + omega * change) * Time.deltaTime;
			currentVelocity = (currentVelocity - omega * temp) * exp;
			float output = target + (change + temp) * exp;
			if ((target - current > 0f) == (output > target)) {
				output = target;
				currentVelocity = Time.deltaTime > 0 ? (output - target) / Time.deltaTime : 0f;
			}
			return output;
		}

		public static float SmoothDampAngle (float current, float target, ref float currentVelocity, float smoothTime)
		{
			target = current + DeltaAngle (current, target);
			return SmoothDamp (current, target, ref currentVelocity, smoothTime);
		}
	}

	public static class Random
	{
		static System.Random s_random;
		static int s_seed;

		static System.Random Generator {
			get {
				if (s_random == null) s_random = new System.Random (s_seed = Environment.TickCount);
				return s_random;
			}
		}

		public static int seed {
			get { return s_seed; }
			// A seed yields System.Random's sequence, so the same seed gives other numbers than in
			// Unity; without a seed, the first use seeds from the tick count.
			set { s_seed = value; s_random = new System.Random (value); }
		}

		public static float value { get { return Generator.Next (0, (1 << 24) + 1) / (float)(1 << 24); } }

		public static int Range (int min, int max)
		{
			return min >= max ? min : Generator.Next (min, max);
		}

		public static float Range (float min, float max)
		{
			return min + value * (max - min);
		}
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color (float r, float g, float b, float a = 1f)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white { get { return new Color (1, 1, 1, 1); } }
		public static Color black { get { return new Color (0, 0, 0, 1); } }

		public override string ToString ()
		{
			return "RGBA(" + r.ToString ("0.000") + ", " + g.ToString ("0.000") + ", " + b.ToString ("0.000") + ", " + a.ToString ("0.000") + ")";
		}
	}

	public struct Color32
	{
		public byte r, g, b, a;

		public Color32 (byte r, byte g, byte b, byte a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static implicit operator Color (Color32 c)
		{
			return new Color (c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
		}
	}

	public struct Rect
	{
		public float x, y, width, height;

		public Rect (float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}
}
