using UnityEngine;

public static class RayExt
{
	/// <summary>Where the ray meets the plane through the origin with the given normal</summary>
	public static Vector3 ProjectTo(this Ray ray, Vector3 normal)
	{
		return ray.ProjectTo(normal, 0f);
	}

	/// <summary>Where the ray meets the plane of points p with Dot(normal, p) == height</summary>
	public static Vector3 ProjectTo(this Ray ray, Vector3 normal, float height)
	{
		float t = (height - Vector3.Dot(normal, ray.origin)) / Vector3.Dot(normal, ray.direction);
		return ray.origin + ray.direction * t;
	}

	/// <summary>Where the ray meets the plane through point with the given normal</summary>
	public static Vector3 ProjectTo(this Ray ray, Vector3 normal, Vector3 point)
	{
		return ray.ProjectTo(normal, Vector3.Dot(normal, point));
	}

	/// <summary>Distance from the point to the ray's line</summary>
	public static float DistanceTo(this Ray ray, Vector3 point)
	{
		return Mathf.Sqrt(ray.DistanceSqrTo(point));
	}

	public static float DistanceSqrTo(this Ray ray, Vector3 point)
	{
		return Vector3.Cross(ray.direction, point - ray.origin).sqrMagnitude;
	}

	public static Vector3 AtDistance(this Ray ray, float distance)
	{
		return ray.origin + ray.direction * distance;
	}
}
