using UnityEngine;

public static class VectorExt
{
	/// <summary>The horizontal (ground plane) part of a world position</summary>
	public static Vector2 XZ(this Vector3 v)
	{
		return new Vector2(v.x, v.z);
	}

	public static Vector2 XY(this Vector3 v)
	{
		return new Vector2(v.x, v.y);
	}

	/// <summary>A ground plane position raised to the given height</summary>
	public static Vector3 Y(this Vector2 v, float y)
	{
		return new Vector3(v.x, y, v.y);
	}

	public static Vector3 Z(this Vector2 v, float z)
	{
		return new Vector3(v.x, v.y, z);
	}
}
