// Stand-in for the Unity engine: the value types and maths helpers, holding only what the project calls.
using System;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float aX, float aY)
		{
			x = aX;
			y = aY;
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float aX, float aY, float aZ)
		{
			x = aX;
			y = aY;
			z = aZ;
		}

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 up { get { return new Vector3(0, 1, 0); } }
		public static Vector3 down { get { return new Vector3(0, -1, 0); } }
		public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
		public static Vector3 back { get { return new Vector3(0, 0, -1); } }
		public static Vector3 left { get { return new Vector3(-1, 0, 0); } }

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return (float)Math.Sqrt(sqrMagnitude); } }
		public Vector3 normalized { get { return magnitude > 1e-5f ? this / magnitude : zero; } }

		public static float Dot(Vector3 aA, Vector3 aB)
		{
			return aA.x * aB.x + aA.y * aB.y + aA.z * aB.z;
		}

		public static Vector3 Cross(Vector3 aA, Vector3 aB)
		{
			return new Vector3(aA.y * aB.z - aA.z * aB.y, aA.z * aB.x - aA.x * aB.z, aA.x * aB.y - aA.y * aB.x);
		}

		public static float Distance(Vector3 aA, Vector3 aB)
		{
			return (aA - aB).magnitude;
		}

		public static Vector3 operator +(Vector3 aA, Vector3 aB) { return new Vector3(aA.x + aB.x, aA.y + aB.y, aA.z + aB.z); }
		public static Vector3 operator -(Vector3 aA, Vector3 aB) { return new Vector3(aA.x - aB.x, aA.y - aB.y, aA.z - aB.z); }
		public static Vector3 operator -(Vector3 aA) { return new Vector3(-aA.x, -aA.y, -aA.z); }
		public static Vector3 operator *(Vector3 aA, float aB) { return new Vector3(aA.x * aB, aA.y * aB, aA.z * aB); }
		public static Vector3 operator *(float aA, Vector3 aB) { return aB * aA; }
		public static Vector3 operator /(Vector3 aA, float aB) { return new Vector3(aA.x / aB, aA.y / aB, aA.z / aB); }

		public override string ToString()
		{
			return "(" + x.ToString("F2") + ", " + y.ToString("F2") + ", " + z.ToString("F2") + ")";
		}
	}

	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float aX, float aY, float aZ, float aW)
		{
			x = aX;
			y = aY;
			z = aZ;
			w = aW;
		}

		public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

		/// <summary>
		/// Degrees, turned about z, then x, then y, as the engine does.
		/// </summary>
		public static Quaternion Euler(float aX, float aY, float aZ)
		{
			return Axis(Vector3.up, aY) * Axis(new Vector3(1, 0, 0), aX) * Axis(Vector3.forward, aZ);
		}

		public static Quaternion Euler(Vector3 aAngles)
		{
			return Euler(aAngles.x, aAngles.y, aAngles.z);
		}

		private static Quaternion Axis(Vector3 aAxis, float aDegrees)
		{
			double tHalf = aDegrees * Math.PI / 360.0;
			float tSin = (float)Math.Sin(tHalf);
			return new Quaternion(aAxis.x * tSin, aAxis.y * tSin, aAxis.z * tSin, (float)Math.Cos(tHalf));
		}

		public static Quaternion Inverse(Quaternion aRotation)
		{
			return new Quaternion(-aRotation.x, -aRotation.y, -aRotation.z, aRotation.w);
		}

		public static Quaternion operator *(Quaternion aA, Quaternion aB)
		{
			return new Quaternion(
				aA.w * aB.x + aA.x * aB.w + aA.y * aB.z - aA.z * aB.y,
				aA.w * aB.y - aA.x * aB.z + aA.y * aB.w + aA.z * aB.x,
				aA.w * aB.z + aA.x * aB.y - aA.y * aB.x + aA.z * aB.w,
				aA.w * aB.w - aA.x * aB.x - aA.y * aB.y - aA.z * aB.z);
		}

		public static Vector3 operator *(Quaternion aRotation, Vector3 aPoint)
		{
			Vector3 tAxis = new Vector3(aRotation.x, aRotation.y, aRotation.z);
			Vector3 tTwice = 2f * Vector3.Cross(tAxis, aPoint);
			return aPoint + aRotation.w * tTwice + Vector3.Cross(tAxis, tTwice);
		}
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float aR, float aG, float aB, float aA)
		{
			r = aR;
			g = aG;
			b = aB;
			a = aA;
		}

		public static Color red { get { return new Color(1, 0, 0, 1); } }

		public static Color operator -(Color aA, Color aB)
		{
			return new Color(aA.r - aB.r, aA.g - aB.g, aA.b - aB.b, aA.a - aB.a);
		}
	}

	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;

		public Ray(Vector3 aOrigin, Vector3 aDirection)
		{
			origin = aOrigin;
			direction = aDirection.normalized;
		}
	}

	public struct LayerMask
	{
		public int value;

		public static implicit operator LayerMask(int aValue)
		{
			return new LayerMask { value = aValue };
		}

		public static implicit operator int(LayerMask aMask)
		{
			return aMask.value;
		}
	}

	public struct Bounds
	{
		public Vector3 extents;
	}

	public static class Mathf
	{
		public static float Lerp(float aFrom, float aTo, float aT)
		{
			return aFrom + (aTo - aFrom) * Clamp(aT, 0f, 1f);
		}

		public static float Clamp(float aValue, float aMin, float aMax)
		{
			return aValue < aMin ? aMin : aValue > aMax ? aMax : aValue;
		}

		public static float Abs(float aValue)
		{
			return Math.Abs(aValue);
		}

		public static float Min(float aA, float aB)
		{
			return Math.Min(aA, aB);
		}

		public static float Max(float aA, float aB)
		{
			return Math.Max(aA, aB);
		}
	}

	public static class Random
	{
		private static readonly System.Random pRandom = new System.Random();

		/// <summary>
		/// An integer from aMin up to, not including, aMax.
		/// </summary>
		public static int Range(int aMin, int aMax)
		{
			return pRandom.Next(aMin, aMax);
		}

		public static float Range(float aMin, float aMax)
		{
			return aMin + (float)pRandom.NextDouble() * (aMax - aMin);
		}
	}
}
