namespace ClientUpdate
{
	/// <summary>
	/// A point or offset in the plane; the track code uses it for positions seen from above
	/// (world x and z). agF and agf are X and Y.
	/// </summary>
	public struct Point2
	{
		public float X;

		public float Y;

		public Point2(float x, float y)
		{
			this.X = x;
			this.Y = y;
		}

		public float agF
		{
			get { return this.X; }
			set { this.X = value; }
		}

		public float agf
		{
			get { return this.Y; }
			set { this.Y = value; }
		}

		/// <summary>The squared length.</summary>
		public float b()
		{
			return this.X * this.X + this.Y * this.Y;
		}

		public static Point2 operator +(Point2 l, Point2 r)
		{
			return new Point2(l.X + r.X, l.Y + r.Y);
		}

		public static Point2 operator -(Point2 l, Point2 r)
		{
			return new Point2(l.X - r.X, l.Y - r.Y);
		}

		public static Point2 operator *(float f, Point2 p)
		{
			return new Point2(f * p.X, f * p.Y);
		}
	}
}
