// Stand-in for Unity's engine, not Unity itself: vectors, quaternions (Unity's Euler order: z, then x,
// then y), colours and the math helpers the game calls, handed on to System.Numerics where it does the work.
using Num = System.Numerics;

namespace UnityEngine {
	public record struct Vector2(float x, float y) {
		public static Vector2 one {
			get { return new Vector2(1, 1); }
		}

		public static Vector2 operator -(Vector2 v) {
			return new Vector2(-v.x, -v.y);
		}
	}

	public record struct Vector3(float x, float y, float z) {
		public static Vector3 zero {
			get { return new Vector3(0, 0, 0); }
		}

		public static Vector3 one {
			get { return new Vector3(1, 1, 1); }
		}

		public static Vector3 up {
			get { return new Vector3(0, 1, 0); }
		}

		public static Vector3 back {
			get { return new Vector3(0, 0, -1); }
		}

		internal Num.Vector3 N {
			get { return new Num.Vector3(x, y, z); }
		}

		internal static Vector3 U(Num.Vector3 v) {
			return new Vector3(v.X, v.Y, v.Z);
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) {
			return U(a.N + b.N);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b) {
			return U(a.N - b.N);
		}

		public static Vector3 operator *(Vector3 a, float d) {
			return U(a.N * d);
		}

		public static Vector3 operator *(float d, Vector3 a) {
			return U(a.N * d);
		}

		public static Vector3 operator /(Vector3 a, float d) {
			return U(a.N / d);
		}

		public static implicit operator Vector2(Vector3 v) {
			return new Vector2(v.x, v.y);
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
			return a + (b - a) * Mathf.Clamp01(t);
		}
	}

	public struct Quaternion {
		internal Num.Quaternion q;

		internal Quaternion(Num.Quaternion q) {
			this.q = q;
		}

		public static Quaternion identity {
			get { return new Quaternion(Num.Quaternion.Identity); }
		}

		public static Quaternion Euler(float x, float y, float z) {
			const float rad = System.MathF.PI / 180;
			return new Quaternion(Num.Quaternion.CreateFromYawPitchRoll(y * rad, x * rad, z * rad));
		}

		public static Quaternion Euler(Vector3 euler) {
			return Euler(euler.x, euler.y, euler.z);
		}

		public static Quaternion Slerp(Quaternion a, Quaternion b, float t) {
			return new Quaternion(Num.Quaternion.Slerp(a.q, b.q, Mathf.Clamp01(t)));
		}

		internal static Quaternion Inverse(Quaternion rotation) {
			return new Quaternion(Num.Quaternion.Inverse(rotation.q));
		}

		public static Quaternion operator *(Quaternion a, Quaternion b) {
			return new Quaternion(a.q * b.q);
		}

		public static Vector3 operator *(Quaternion rotation, Vector3 point) {
			return Vector3.U(Num.Vector3.Transform(point.N, rotation.q));
		}

		// Degrees in 0-360, x read as -90 to 90, so that Euler(eulerAngles) gives the same rotation.
		public Vector3 eulerAngles {
			get {
				Num.Matrix4x4 m = Num.Matrix4x4.CreateFromQuaternion(Num.Quaternion.Normalize(q));
				float x = System.MathF.Asin(System.Math.Clamp(-m.M32, -1f, 1f));
				float y, z = 0;
				if (System.MathF.Abs(m.M32) < 0.9999f) {
					y = System.MathF.Atan2(m.M31, m.M33);
					z = System.MathF.Atan2(m.M12, m.M22);
				} else {
					y = System.MathF.Atan2(-m.M13, m.M11);
				}
				return new Vector3(Degrees(x), Degrees(y), Degrees(z));
			}
		}

		static float Degrees(float radians) {
			return (radians * 180 / System.MathF.PI % 360 + 360) % 360;
		}
	}

	public record struct Color(float r, float g, float b, float a) {
		public static Color white {
			get { return new Color(1, 1, 1, 1); }
		}

		public static Color black {
			get { return new Color(0, 0, 0, 1); }
		}

		public static Color operator *(Color c, float d) {
			return new Color(c.r * d, c.g * d, c.b * d, c.a * d);
		}
	}

	public static class Mathf {
		public static float Abs(float f) {
			return System.MathF.Abs(f);
		}

		internal static float Clamp01(float t) {
			return System.Math.Clamp(t, 0f, 1f);
		}

		public static float Lerp(float a, float b, float t) {
			return a + (b - a) * Clamp01(t);
		}

		public static float SmoothStep(float from, float to, float t) {
			t = Clamp01(t);
			t = t * t * (3 - 2 * t);
			return from + (to - from) * t;
		}

		// The shortest difference between two angles in degrees, from -180 to 180.
		public static float DeltaAngle(float current, float target) {
			float delta = ((target - current) % 360 + 360) % 360;
			return delta > 180 ? delta - 360 : delta;
		}
	}

	public static class Random {
		static System.Random random = new System.Random();

		public static int Range(int minInclusive, int maxExclusive) {
			return maxExclusive <= minInclusive ? minInclusive : random.Next(minInclusive, maxExclusive);
		}

		/// <summary>
		/// Never returns the maximum exactly, since NextDouble stays below 1. Unity's float Range
		/// can return its maximum.
		/// </summary>
		public static float Range(float minInclusive, float maxInclusive) {
			return minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
		}
	}
}
