/*
 * Returns a copy of a colour with only its alpha replaced.
 */
using UnityEngine;

public static class ColorExt
{
	public static Color SetA(this Color c, float a)
	{
		c.a = a;
		return c;
	}
}
