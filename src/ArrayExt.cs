/*
 * Static helpers for counting items of a type, finding an array index and reading a list's last
 * item.
 */
using System.Collections;
using System.Collections.Generic;

public static class ArrayExt
{
	/// <summary>Number of items that are a T</summary>
	public static int CountWhere<T>(IEnumerable items)
	{
		int count = 0;
		foreach (object item in items)
		{
			if (item is T)
				count++;
		}

		return count;
	}

	public static int IndexOf<T>(T[] items, T item)
	{
		return System.Array.IndexOf(items, item);
	}

	public static T Last<T>(IList<T> items)
	{
		// Needs a non-empty list.
		return items[items.Count - 1];
	}
}
