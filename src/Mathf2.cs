using UnityEngine;

public static class Mathf2
{
	/// <summary>Where value lies between from and to, clamped to 0..1; an empty range steps at from</summary>
	public static float Unlerp(float from, float to, float value)
	{
		if (from == to)
			return value < from ? 0f : 1f;

		return Mathf.Clamp01((value - from) / (to - from));
	}

	public static int CountBits(int mask)
	{
		return System.Numerics.BitOperations.PopCount((uint)mask);
	}

	/// <summary>
	/// Moves value by delta; a step that leads further out of bounds is damped, down to nothing once
	/// value is softness outside
	/// </summary>
	public static Vector2 SoftClamp(Vector2 value, Vector2 delta, Rect bounds, float softness)
	{
		return new Vector2(
			SoftClamp(value.x, delta.x, bounds.xMin, bounds.xMax, softness),
			SoftClamp(value.y, delta.y, bounds.yMin, bounds.yMax, softness));
	}

	private static float SoftClamp(float value, float delta, float min, float max, float softness)
	{
		if (delta < 0f && value + delta < min)
			delta *= Mathf.Clamp01(1f - (min - value - delta) / softness);
		else if (delta > 0f && value + delta > max)
			delta *= Mathf.Clamp01(1f - (value + delta - max) / softness);

		return value + delta;
	}
}
