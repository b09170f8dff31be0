using System;
using UnityEngine;

/// <summary>
/// A cell of the hex grid: pointy-top hexes in rows, odd rows shifted half a cell right.
/// Points add, subtract and scale as axial vectors, so Centre + Directions[d] * r walks a ring;
/// PackedX/PackedY are the offset-row indices into Map.Data.
/// </summary>
[Serializable]
public struct PointH : IEquatable<PointH>
{
	public const float HexInnerRadius = 0.5f;
	public const float HexOuterRadius = 0.57735027f; // HexInnerRadius * 2 / sqrt(3)
	/// <summary>Distance between neighbours in a row</summary>
	public const float HexHSize = HexInnerRadius * 2f;
	/// <summary>Distance between rows</summary>
	public const float HexVSize = HexOuterRadius * 1.5f;

	public static readonly PointH Zero = new PointH(0, 0);
	public static readonly PointH Invalid = new PointH(int.MinValue, int.MinValue);

	/// <summary>The six neighbour steps, clockwise seen from above, starting to the right (+x)</summary>
	public static readonly PointH[] Directions =
	{
		Axial(1, 0),
		Axial(1, -1),
		Axial(0, -1),
		Axial(-1, 0),
		Axial(-1, 1),
		Axial(0, 1),
	};

	public static readonly Vector2[] DirectionV = Array.ConvertAll(Directions, d => d.ToVector2());

	// Axial co-ordinates: q along a row, r the row
	private int q;
	private int r;

	public PointH(int x, int y)
	{
		r = y;
		q = x - RowShift(y);
	}

	/// <summary>
	/// The cell holding the given world XZ position
	/// </summary>
	public PointH(Vector2 worldXZ)
	{
		float fr = worldXZ.y / HexVSize;
		float fq = worldXZ.x / HexHSize - fr * 0.5f;
		float fs = -fq - fr;

		int rq = Mathf.RoundToInt(fq);
		int rr = Mathf.RoundToInt(fr);
		int rs = Mathf.RoundToInt(fs);
		float dq = Mathf.Abs(rq - fq);
		float dr = Mathf.Abs(rr - fr);
		float ds = Mathf.Abs(rs - fs);

		// Rounding each cube co-ordinate can break q + r + s = 0; the one rounded furthest is rebuilt
		if (dq > dr && dq > ds)
			rq = -rr - rs;
		else if (dr > ds)
			rr = -rq - rs;

		q = rq;
		r = rr;
	}

	private static PointH Axial(int q, int r)
	{
		PointH p = default(PointH);
		p.q = q;
		p.r = r;
		return p;
	}

	private static int RowShift(int y)
	{
		return (y - (y & 1)) / 2;
	}

	public int PackedX
	{
		get { return q + RowShift(r); }
		set { q = value - RowShift(r); }
	}

	public int PackedY
	{
		get { return r; }
		set
		{
			int x = PackedX;
			r = value;
			q = x - RowShift(r);
		}
	}

	/// <summary>If the cell is on an odd row, shifted half a cell right</summary>
	public bool IsHalf { get { return (r & 1) != 0; } }

	public Vector2 ToVector2()
	{
		return new Vector2((q + r * 0.5f) * HexHSize, r * HexVSize);
	}

	/// <summary>
	/// A fixed, non-negative pseudo random number for this cell
	/// </summary>
	public int GetCellRandomI()
	{
		unchecked
		{
			int h = PackedX * 374761393 + PackedY * 668265263;
			h = (h ^ (h >> 13)) * 1274126177;
			return (h ^ (h >> 16)) & int.MaxValue;
		}
	}

	/// <summary>Number of steps between two cells (no wrapping)</summary>
	public static int Distance(PointH a, PointH b)
	{
		return Length(a - b);
	}

	/// <summary>Number of steps from the origin</summary>
	public static int Length(PointH p)
	{
		return (Mathf.Abs(p.q) + Mathf.Abs(p.r) + Mathf.Abs(p.q + p.r)) / 2;
	}

	public static PointH operator +(PointH a, PointH b)
	{
		return Axial(a.q + b.q, a.r + b.r);
	}

	public static PointH operator -(PointH a, PointH b)
	{
		return Axial(a.q - b.q, a.r - b.r);
	}

	public static PointH operator *(PointH a, int s)
	{
		return Axial(a.q * s, a.r * s);
	}

	public static bool operator ==(PointH a, PointH b)
	{
		return a.q == b.q && a.r == b.r;
	}

	public static bool operator !=(PointH a, PointH b)
	{
		return !(a == b);
	}

	public bool Equals(PointH other)
	{
		return this == other;
	}

	public override bool Equals(object obj)
	{
		return obj is PointH && this == (PointH)obj;
	}

	public override int GetHashCode()
	{
		return q * 397 ^ r;
	}

	public override string ToString()
	{
		return "(" + PackedX + ", " + PackedY + ")";
	}
}
