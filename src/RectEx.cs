/*
 * Rect helpers for mapping normalised positions to points, blending and adding rects, and growing,
 * clamping and insetting them.
 */
using UnityEngine;

public static class RectEx
{
	/// <summary>The point at the normalised position t within the rect</summary>
	public static Vector2 Lerp(this Rect r, Vector2 t)
	{
		return Lerp(r, t.x, t.y);
	}

	/// <summary>
	/// Unclamped, so t outside 0..1 lands outside the rect: tx 1.5 with xMin 0 and xMax 10 gives
	/// 15.
	/// </summary>
	public static Vector2 Lerp(Rect r, float tx, float ty)
	{
		return new Vector2(Mathf.LerpUnclamped(r.xMin, r.xMax, tx), Mathf.LerpUnclamped(r.yMin, r.yMax, ty));
	}

	public static Rect Lerp(Rect a, Rect b, float t)
	{
		// Blends position and size separately, and Mathf.Lerp clamps t to 0..1.
		return new Rect(
			Mathf.Lerp(a.x, b.x, t),
			Mathf.Lerp(a.y, b.y, t),
			Mathf.Lerp(a.width, b.width, t),
			Mathf.Lerp(a.height, b.height, t));
	}

	public static Rect Add(Rect a, Rect b)
	{
		// Adds every field, size included.
		return new Rect(a.x + b.x, a.y + b.y, a.width + b.width, a.height + b.height);
	}

	public static Rect ExpandToInclude(this Rect r, Vector2 p)
	{
		return Rect.MinMaxRect(
			Mathf.Min(r.xMin, p.x),
			Mathf.Min(r.yMin, p.y),
			Mathf.Max(r.xMax, p.x),
			Mathf.Max(r.yMax, p.y));
	}

	public static Vector2 RestrictToWithin(this Rect r, Vector2 p)
	{
		// Clamps each axis on its own to the rect's edges.
		return new Vector2(Mathf.Clamp(p.x, r.xMin, r.xMax), Mathf.Clamp(p.y, r.yMin, r.yMax));
	}

	/// <summary>Moves every side inward by amount (outward when negative)</summary>
	public static Rect Inset(this Rect r, float amount)
	{
		// An amount over half the width leaves the new xMin above xMax, and MinMaxRect then yields
		// a negative width.
		return Rect.MinMaxRect(r.xMin + amount, r.yMin + amount, r.xMax - amount, r.yMax - amount);
	}

	/// <summary>The part of the rect between the given normalised positions</summary>
	public static Rect MinMaxNormalised(this Rect r, float xMin, float yMin, float xMax, float yMax)
	{
		Vector2 min = r.Lerp(new Vector2(xMin, yMin));
		Vector2 max = r.Lerp(new Vector2(xMax, yMax));
		return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
	}
}
