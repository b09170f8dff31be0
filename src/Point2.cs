namespace flip
{
	/// <summary>
	/// A plain integer 2D point
	/// </summary>
	public struct Point2
	{
		public int X;
		public int Y;

		public Point2(int x, int y)
		{
			X = x;
			Y = y;
		}

		public int LengthSquared { get { return X * X + Y * Y; } }

		public static Point2 operator -(Point2 a, Point2 b)
		{
			return new Point2(a.X - b.X, a.Y - b.Y);
		}
	}
}
