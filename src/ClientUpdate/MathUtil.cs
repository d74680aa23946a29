using System;

namespace ClientUpdate
{
	/// <summary>
	/// Single-precision maths helpers of the track and vehicle code. The short names are the
	/// scrambled forms its callers use: A/d = Abs, A(3) = Clamp, A(int,int)/b(2) = Max,
	/// a(int,int)/C(2) = Min, a(1) = Acos, b(1) = Atan, B = Asin, c = Pow, g = Sin, h = Tan,
	/// G = Sign, H = Sqrt.
	/// </summary>
	public static class MathUtil
	{
		public static float Max(float a, float b)
		{
			return a > b ? a : b;
		}

		public static float Min(float a, float b)
		{
			return a < b ? a : b;
		}

		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
			{
				return min;
			}
			if (value > max)
			{
				return max;
			}
			return value;
		}

		public static float Abs(float value)
		{
			return value < 0f ? -value : value;
		}

		public static float Pow(float value, float exponent)
		{
			return (float)Math.Pow(value, exponent);
		}

		/// <summary>-1, 0 or 1; zero gives 0.</summary>
		public static int Sign(float value)
		{
			return value > 0f ? 1 : (value < 0f ? -1 : 0);
		}

		public static float Sin(float angle)
		{
			return (float)Math.Sin(angle);
		}

		/// <summary>
		/// Asin of the value clamped to -1..1, so a unit vector's rounding can't leave the domain;
		/// NaN (a zero vector scaled by 1/0, as a resting rider's motion direction is) gives 0.
		/// </summary>
		public static float Asin(float value)
		{
			if (float.IsNaN(value))
			{
				return 0f;
			}
			return (float)Math.Asin(Clamp(value, -1f, 1f));
		}

		public static float Sqrt(float value)
		{
			return (float)Math.Sqrt(value);
		}

		public static float A(float value)
		{
			return Abs(value);
		}

		public static float A(float value, float min, float max)
		{
			return Clamp(value, min, max);
		}

		public static int A(int a, int b)
		{
			return a > b ? a : b;
		}

		public static int a(int a, int b)
		{
			return a < b ? a : b;
		}

		public static float a(float cosine)
		{
			return (float)Math.Acos(cosine);
		}

		public static float b(float a, float b)
		{
			return Max(a, b);
		}

		public static float b(float value)
		{
			return (float)Math.Atan(value);
		}

		public static float B(float value)
		{
			return Asin(value);
		}

		public static float C(float a, float b)
		{
			return Min(a, b);
		}

		public static float c(float value, float exponent)
		{
			return Pow(value, exponent);
		}

		public static float d(float value)
		{
			return Abs(value);
		}

		public static float g(float angle)
		{
			return Sin(angle);
		}

		public static float h(float angle)
		{
			return (float)Math.Tan(angle);
		}

		public static int G(float value)
		{
			return Sign(value);
		}

		public static float H(float value)
		{
			return Sqrt(value);
		}
	}
}
