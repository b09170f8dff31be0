/*
 * Keeps a list of spawned UI items in step with a source array, reusing existing items that
 * already show the same source object and destroying or creating the rest. ClearList destroys
 * every item and empties the list.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Object = UnityEngine.Object;

public static class UIListItems
{
	/// <summary>
	/// Matching is by reference and in order. For items [A,B,C] and source [A,C], A matches, B is
	/// destroyed, and then C matches, giving [A,C].
	/// </summary>
	public static void RefreshList<T, S>(List<T> items, S[] source, T prefab, Func<S, bool> selector = null) where T : MonoBehaviour, IUIItem<T, S> where S : class
	{
		prefab.gameObject.SetActive(false);

		int i = 0;
		for (int j = 0; j < source.Length; j++)
		{
			var item = source[j];

			if(selector != null && !selector(item))
			{
				continue;
			}

			// If the source object is not found at or after i, this loop destroys every remaining
			// item. The new item is then appended at index i.
			while (i < items.Count && items[i].Item != item)
			{
				Object.Destroy(items[i].gameObject);
				items.RemoveAt(i);
			}

			if (i < items.Count)
			{
				if (items[i].Item == item)
				{
					i++;
					continue;
				}
			}

			var go = prefab.Create();

			if(item is MonoBehaviour)
			{
				int ndStart;
				// The first "Prefab" in the new object's name is replaced with the source object's
				// name.
				if ((ndStart = go.name.IndexOf("Prefab")) >= 0)
				{
					go.name = go.name.Remove(ndStart, "Prefab".Length).Insert(ndStart, ((MonoBehaviour)(object)item).name);
				}
			}
			
			items.Add(go);
			go.Initialise(item);
			i++;
		}

		// Items left over after the last source entry are destroyed.
		while (i < items.Count)
		{
			Object.Destroy(items[i].gameObject);
			items.RemoveAt(i);
		}
	}

	public static void ClearList<T>(List<T> items) where T : MonoBehaviour
	{
		for (int i = 0; i < items.Count; i++)
		{
			Object.Destroy(items[i].gameObject);
		}
		items.Clear();
	}
}
