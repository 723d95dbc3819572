// Stand-in for the handheld runtime's math types (Sce.PlayStation.Core): the vectors and the
// projection that the game uses, computed for real.
using System;

namespace Sce.PlayStation.Core
{
	/// <summary>
	/// Vector2 does component-wise arithmetic, with Normalize dividing by Length; Vector3 only
	/// holds values; Ortho fills the scale, depth and translation terms of an otherwise zero
	/// matrix.
	/// </summary>
	public struct Vector2
	{
		public float X;
		public float Y;

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		public float Length()
		{
			return (float)Math.Sqrt(X * X + Y * Y);
		}

		public Vector2 Normalize()
		{
			return this / Length();
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
		public static Vector2 operator *(Vector2 a, float f) { return new Vector2(a.X * f, a.Y * f); }
		public static Vector2 operator *(float f, Vector2 a) { return a * f; }
		public static Vector2 operator /(Vector2 a, float f) { return new Vector2(a.X / f, a.Y / f); }
	}

	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;
	}

	/// <summary>
	/// Column-major 4x4 matrix; M41..M43 hold the translation.
	/// </summary>
	public struct Matrix4
	{
		public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

		public static Matrix4 Ortho(float left, float right, float bottom, float top, float near, float far)
		{
			Matrix4 m = new Matrix4();
			m.M11 = 2.0f / (right - left);
			m.M22 = 2.0f / (top - bottom);
			m.M33 = -2.0f / (far - near);
			m.M41 = -(right + left) / (right - left);
			m.M42 = -(top + bottom) / (top - bottom);
			m.M43 = -(far + near) / (far - near);
			m.M44 = 1.0f;
			return m;
		}
	}
}
