// Stand-in for the engine's value math (UnityEngine), written from the calls in src/.
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y) { this.x = x; this.y = y; }

		public float sqrMagnitude => x * x + y * y;
		public float magnitude => (float)Math.Sqrt(x * x + y * y);
		public Vector2 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : new Vector2(0, 0); } }

		public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
		public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;

		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
		public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
		public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
		public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);
		public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
		public static bool operator ==(Vector2 a, Vector2 b) => (a - b).sqrMagnitude < 9.99999944E-11f;
		public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
		public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y);
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public float this[int i]
		{
			get { return i == 0 ? x : i == 1 ? y : i == 2 ? z : throw new IndexOutOfRangeException("Invalid Vector3 index!"); }
			set { if (i == 0) x = value; else if (i == 1) y = value; else if (i == 2) z = value; else throw new IndexOutOfRangeException("Invalid Vector3 index!"); }
		}

		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 up => new Vector3(0, 1, 0);
		public static Vector3 down => new Vector3(0, -1, 0);
		public static Vector3 forward => new Vector3(0, 0, 1);

		public float sqrMagnitude => x * x + y * y + z * z;
		public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
		public Vector3 normalized => Normalize(this);

		public static Vector3 Normalize(Vector3 v) { float m = v.magnitude; return m > 1e-5f ? v / m : zero; }
		public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
		public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
		{
			Vector3 d = target - current;
			float dist = d.magnitude;
			if (dist <= maxDistanceDelta || dist == 0f) return target;
			return current + d / dist * maxDistanceDelta;
		}

		// Turns the direction from a to b along the great circle and lerps the length.
		public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
		{
			t = Mathf.Clamp01(t);
			float ma = a.magnitude, mb = b.magnitude;
			if (ma < 1e-5f || mb < 1e-5f) return Lerp(a, b, t);
			Vector3 na = a / ma, nb = b / mb;
			double ang = Math.Acos(Math.Max(-1.0, Math.Min(1.0, Dot(na, nb))));
			Vector3 dir;
			if (ang < 1e-5) dir = Normalize(Lerp(na, nb, t));
			else if (Math.PI - ang < 1e-5)
			{
				Vector3 p = Cross(na, new Vector3(1, 0, 0));
				if (p.sqrMagnitude < 1e-6f) p = Cross(na, up);
				p = Normalize(p);
				dir = na * (float)Math.Cos(ang * t) + Cross(p, na) * (float)Math.Sin(ang * t);
			}
			else
			{
				double s = Math.Sin(ang);
				dir = na * (float)(Math.Sin((1 - t) * ang) / s) + nb * (float)(Math.Sin(t * ang) / s);
			}
			return dir * (ma + (mb - ma) * t);
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
		public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 9.99999944E-11f;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
	}

	public struct Vector4
	{
		public float x, y, z, w;

		public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static implicit operator Vector4(Vector2 v) => new Vector4(v.x, v.y, 0, 0);
		public static implicit operator Vector4(Vector3 v) => new Vector4(v.x, v.y, v.z, 0);

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
	}

	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity => new Quaternion(0, 0, 0, 1);

		// Angles in degrees, 0..360, such that Euler(eulerAngles) gives this rotation back.
		public Vector3 eulerAngles
		{
			get
			{
				float m00 = 1 - 2 * (y * y + z * z), m02 = 2 * (x * z + w * y), m10 = 2 * (x * y + w * z);
				float m11 = 1 - 2 * (x * x + z * z), m12 = 2 * (y * z - w * x), m20 = 2 * (x * z - w * y), m22 = 1 - 2 * (x * x + y * y);
				double ex, ey, ez;
				if (Math.Abs(m12) < 0.99999f)
				{
					ex = Math.Asin(-m12);
					ey = Math.Atan2(m02, m22);
					ez = Math.Atan2(m10, m11);
				}
				else
				{
					ex = m12 < 0 ? Math.PI / 2 : -Math.PI / 2;
					ey = Math.Atan2(-m20, m00);
					ez = 0;
				}
				return new Vector3(Deg360(ex), Deg360(ey), Deg360(ez));
			}
			set { this = Euler(value); }
		}

		static float Deg360(double rad)
		{
			float d = (float)(rad * (180.0 / Math.PI)) % 360f + 0f;
			if (d < 0) d += 360f;
			return d >= 360f ? 0f : d;
		}

		// Z first, then X, then Y.
		public static Quaternion Euler(float x, float y, float z)
		{
			double hx = x * Math.PI / 360.0, hy = y * Math.PI / 360.0, hz = z * Math.PI / 360.0;
			Quaternion qx = new Quaternion((float)Math.Sin(hx), 0, 0, (float)Math.Cos(hx));
			Quaternion qy = new Quaternion(0, (float)Math.Sin(hy), 0, (float)Math.Cos(hy));
			Quaternion qz = new Quaternion(0, 0, (float)Math.Sin(hz), (float)Math.Cos(hz));
			return qy * qx * qz;
		}

		public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

		public static Quaternion Inverse(Quaternion q)
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			if (n == 0f) return q;
			return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

		// forward becomes +Z, up (as near as it can) +Y.
		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			Vector3 f = Vector3.Normalize(forward);
			// A zero forward gives identity without a word here, while Unity also logs that the
			// look rotation viewing vector is zero before returning identity.
			if (f.sqrMagnitude == 0f) return identity;
			Vector3 r = Vector3.Normalize(Vector3.Cross(upwards, f));
			if (r.sqrMagnitude == 0f) return FromToRotation(Vector3.forward, f);
			Vector3 u = Vector3.Cross(f, r);
			return FromBasis(r, u, f);
		}

		// Rotation whose matrix has the columns r, u, f.
		static Quaternion FromBasis(Vector3 r, Vector3 u, Vector3 f)
		{
			float m00 = r.x, m10 = r.y, m20 = r.z, m01 = u.x, m11 = u.y, m21 = u.z, m02 = f.x, m12 = f.y, m22 = f.z;
			float tr = m00 + m11 + m22;
			Quaternion q;
			if (tr > 0f)
			{
				float s = (float)Math.Sqrt(tr + 1f) * 2f;
				q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
			}
			else if (m00 > m11 && m00 > m22)
			{
				float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
				q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
			}
			else if (m11 > m22)
			{
				float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
				q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
			}
			else
			{
				float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
				q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
			}
			return Norm(q);
		}

		public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
		{
			Vector3 a = Vector3.Normalize(fromDirection), b = Vector3.Normalize(toDirection);
			if (a.sqrMagnitude == 0f || b.sqrMagnitude == 0f) return identity;
			float d = Vector3.Dot(a, b);
			if (d > 0.999999f) return identity;
			if (d < -0.999999f)
			{
				Vector3 p = Vector3.Cross(new Vector3(1, 0, 0), a);
				if (p.sqrMagnitude < 1e-6f) p = Vector3.Cross(Vector3.up, a);
				p = Vector3.Normalize(p);
				return new Quaternion(p.x, p.y, p.z, 0);
			}
			Vector3 c = Vector3.Cross(a, b);
			return Norm(new Quaternion(c.x, c.y, c.z, 1f + d));
		}

		public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
		{
			t = Mathf.Clamp01(t);
			if (Dot(a, b) < 0f) b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			return Norm(new Quaternion(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t));
		}

		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			t = Mathf.Clamp01(t);
			float d = Dot(a, b);
			if (d < 0f) { b = new Quaternion(-b.x, -b.y, -b.z, -b.w); d = -d; }
			if (d > 0.9995f) return Lerp(a, b, t);
			double ang = Math.Acos(Math.Min(1.0, d)), s = Math.Sin(ang);
			float wa = (float)(Math.Sin((1 - t) * ang) / s), wb = (float)(Math.Sin(t * ang) / s);
			return Norm(new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb));
		}

		/// <summary>
		/// Dot is private here, while Unity exposes Quaternion.Dot publicly; this same four-term
		/// sum backs ==, Lerp and Slerp in this stub.
		/// </summary>
		static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

		static Quaternion Norm(Quaternion q)
		{
			float n = (float)Math.Sqrt(Dot(q, q));
			return n < 1e-12f ? identity : new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
		}

		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
			a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			Vector3 u = new Vector3(q.x, q.y, q.z);
			Vector3 t = Vector3.Cross(u, v) * 2f;
			return v + t * q.w + Vector3.Cross(u, t);
		}

		public static bool operator ==(Quaternion a, Quaternion b) => Dot(a, b) > 0.999999f;
		public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
	}

	// Column vectors: a point p maps to M * p; m03, m13, m23 hold the translation.
	public struct Matrix4x4
	{
		public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;

		public static Matrix4x4 identity => new Matrix4x4 { m00 = 1, m11 = 1, m22 = 1, m33 = 1 };

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			float x = q.x, y = q.y, z = q.z, w = q.w;
			return new Matrix4x4
			{
				m00 = (1 - 2 * (y * y + z * z)) * s.x, m01 = 2 * (x * y - w * z) * s.y, m02 = 2 * (x * z + w * y) * s.z, m03 = pos.x,
				m10 = 2 * (x * y + w * z) * s.x, m11 = (1 - 2 * (x * x + z * z)) * s.y, m12 = 2 * (y * z - w * x) * s.z, m13 = pos.y,
				m20 = 2 * (x * z - w * y) * s.x, m21 = 2 * (y * z + w * x) * s.y, m22 = (1 - 2 * (x * x + y * y)) * s.z, m23 = pos.z,
				m33 = 1
			};
		}

		float[] ToArray() => new[] { m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33 };

		static Matrix4x4 FromArray(float[] a) => new Matrix4x4
		{
			m00 = a[0], m01 = a[1], m02 = a[2], m03 = a[3], m10 = a[4], m11 = a[5], m12 = a[6], m13 = a[7],
			m20 = a[8], m21 = a[9], m22 = a[10], m23 = a[11], m30 = a[12], m31 = a[13], m32 = a[14], m33 = a[15]
		};

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			float[] x = a.ToArray(), y = b.ToArray(), r = new float[16];
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					r[i * 4 + j] = x[i * 4] * y[j] + x[i * 4 + 1] * y[4 + j] + x[i * 4 + 2] * y[8 + j] + x[i * 4 + 3] * y[12 + j];
			return FromArray(r);
		}

		// Gauss-Jordan with partial pivoting; a singular matrix gives all zeros.
		public Matrix4x4 inverse
		{
			get
			{
				float[] f = ToArray();
				double[,] m = new double[4, 8];
				for (int i = 0; i < 4; i++) { for (int j = 0; j < 4; j++) m[i, j] = f[i * 4 + j]; m[i, 4 + i] = 1; }
				for (int c = 0; c < 4; c++)
				{
					int p = c;
					for (int i = c + 1; i < 4; i++) if (Math.Abs(m[i, c]) > Math.Abs(m[p, c])) p = i;
					if (Math.Abs(m[p, c]) < 1e-12) return new Matrix4x4();
					for (int j = 0; j < 8; j++) { double t = m[c, j]; m[c, j] = m[p, j]; m[p, j] = t; }
					double d = m[c, c];
					for (int j = 0; j < 8; j++) m[c, j] /= d;
					for (int i = 0; i < 4; i++)
					{
						if (i == c || m[i, c] == 0) continue;
						double k = m[i, c];
						for (int j = 0; j < 8; j++) m[i, j] -= k * m[c, j];
					}
				}
				float[] r = new float[16];
				for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) r[i * 4 + j] = (float)m[i, 4 + j];
				return FromArray(r);
			}
		}

		public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
			m00 * p.x + m01 * p.y + m02 * p.z + m03,
			m10 * p.x + m11 * p.y + m12 * p.z + m13,
			m20 * p.x + m21 * p.y + m22 * p.z + m23);
	}

	public static class Mathf
	{
		/// <summary>
		/// PI, Deg2Rad and Rad2Deg are internal here, while Unity makes these Mathf constants
		/// public, so only code in this assembly can use them.
		/// </summary>
		internal const float PI = (float)Math.PI, Deg2Rad = PI / 180f, Rad2Deg = 180f / PI;

		/// <summary>
		/// Clamp01 is internal here, while Unity's Mathf.Clamp01 is public; both give 0 below 0, 1
		/// above 1 and the value itself in between.
		/// </summary>
		internal static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;

		public static float Abs(float f) => Math.Abs(f);
		public static int Abs(int v) => Math.Abs(v);
		public static float Atan(float f) => (float)Math.Atan(f);
		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
		// The shortest turn from current to target, in (-180, 180].
		public static float DeltaAngle(float current, float target) { float d = ((target - current) % 360 + 360) % 360; return d > 180 ? d - 360 : d; }
		public static int FloorToInt(float f) => (int)Math.Floor(f);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static float Max(float a, float b) => a > b ? a : b;
		public static int Max(int a, int b) => a > b ? a : b;
		public static float Min(float a, float b) => a < b ? a : b;
		public static int Min(int a, int b) => a < b ? a : b;
		public static float Pow(float f, float p) => (float)Math.Pow(f, p);
		public static float Round(float f) => (float)Math.Round(f);
		public static float Sqrt(float f) => (float)Math.Sqrt(f);
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) : this(r, g, b, 1f) { }

		public static Color black => new Color(0, 0, 0, 1);
		public static Color blue => new Color(0, 0, 1, 1);
		public static Color green => new Color(0, 1, 0, 1);
		public static Color red => new Color(1, 0, 0, 1);
		public static Color white => new Color(1, 1, 1, 1);
		public static Color yellow => new Color(1, 0.92f, 0.016f, 1);

		public static Color Lerp(Color a, Color b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}

		public static Color operator +(Color x, Color y) => new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
		public static Color operator -(Color x, Color y) => new Color(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a);
		public static Color operator *(Color x, Color y) => new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
		public static Color operator *(Color x, float d) => new Color(x.r * d, x.g * d, x.b * d, x.a * d);
		public static Color operator /(Color x, float d) => new Color(x.r / d, x.g / d, x.b / d, x.a / d);
		public static bool operator ==(Color x, Color y)
		{
			float dr = x.r - y.r, dg = x.g - y.g, db = x.b - y.b, da = x.a - y.a;
			return dr * dr + dg * dg + db * db + da * da < 9.99999944E-11f;
		}
		public static bool operator !=(Color x, Color y) => !(x == y);

		public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);
	}

	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

		public float xMin => x;
		public float yMin => y;
		public float xMax => x + width;
		public float yMax => y + height;

		public static bool operator ==(Rect a, Rect b) => a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height;
		public static bool operator !=(Rect a, Rect b) => !(a == b);
	}

	public static class Random
	{
		static readonly object gate = new object();
		/// <summary>
		/// System.Random backs every call, so a given seed yields a different sequence than the
		/// same seed in Unity's own generator, and Unity's public InitState and state members are
		/// absent; only the host's internal Seed reseeds it.
		/// </summary>
		static System.Random rng = new System.Random();

		// Seeded afresh in each process; the host's Reset seeds it so that the tests repeat.
		internal static void Seed(int seed) { lock (gate) rng = new System.Random(seed); }

		// In [0,1], both ends included.
		public static float value { get { lock (gate) return rng.Next(0x1000001) / (float)0x1000000; } }

		public static float Range(float min, float max) => min + (max - min) * value;

		// max excluded, as the engine's int form.
		public static int Range(int min, int max) { lock (gate) return rng.Next(min, max); }
	}

	public struct LayerMask
	{
		public int value;

		public static implicit operator int(LayerMask mask) => mask.value;
		public static implicit operator LayerMask(int v) => new LayerMask { value = v };
	}
}
