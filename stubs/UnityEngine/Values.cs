// Stand-in for the Unity engine (not Unity's code): vectors, time, input and layers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2 one => new Vector2(1, 1);

		public static Vector2 up => new Vector2(0, 1);

		public static Vector2 right => new Vector2(1, 0);

		public float magnitude => MathF.Sqrt(x * x + y * y);

		/// <summary>
		/// A zero vector gives NaN here, whereas Unity returns a zero vector.
		/// </summary>
		public Vector2 normalized => this * (1 / magnitude);

		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);

		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);

		public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);

		public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);

		public static Vector2 operator *(float d, Vector2 a) => a * d;

		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);

		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero => new Vector3(0, 0, 0);

		public static Vector3 one => new Vector3(1, 1, 1);

		public static Vector3 down => new Vector3(0, -1, 0);

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

		/// <summary>
		/// The comparison is exact, whereas Unity's == accepts vectors a tiny distance apart.
		/// </summary>
		public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;

		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
	}

	public struct Quaternion
	{
		public Vector3 eulerAngles;

		public static Quaternion identity => new Quaternion();

		public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3(x, y, z) };
	}

	public struct Bounds
	{
		public Vector3 center;
		public Vector3 size;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			this.size = size;
		}

		public Vector3 min => center - size * 0.5f;

		public Vector3 max => center + size * 0.5f;
	}

	public static class Mathf
	{
		public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);

		public static int Max(int a, int b) => Math.Max(a, b);

		public static float Max(float a, float b) => Math.Max(a, b);
	}

	public static class Time
	{
		// The fixed step is the frame.
		public static float deltaTime => 0.02f;

		public static float time { get; internal set; }
	}

	public static class Input
	{
		private static HashSet<string> s_held = new HashSet<string>();
		private static HashSet<string> s_heldLastFrame = new HashSet<string>();

		/// <summary>
		/// An unknown name gives false, whereas Unity throws ArgumentException.
		/// </summary>
		public static bool GetButton(string buttonName) => s_held.Contains(buttonName);

		public static bool GetButtonDown(string buttonName) => s_held.Contains(buttonName) && !s_heldLastFrame.Contains(buttonName);

		public static void SetHeldButtons(IEnumerable<string> buttonNames)
		{
			s_held = new HashSet<string>(buttonNames);
		}

		internal static void EndFrame()
		{
			s_heldLastFrame = s_held;
		}
	}

	public static class LayerMask
	{
		private static readonly string[] s_names = new string[32];

		public static void SetLayerName(int layer, string layerName)
		{
			s_names[layer] = layerName;
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string layerName in layerNames)
			{
				// An unknown name gives index -1, and 1 << -1 sets bit 31, whereas Unity's GetMask
				// skips it.
				mask |= 1 << Array.IndexOf(s_names, layerName);
			}

			return mask;
		}
	}
}
