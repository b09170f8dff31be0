/*
 * Lays out active children side by side and animates their widths as children appear.
 * UpdateChildren keeps an ordered list in step with the active children and stamps new entries
 * with the current time. LateUpdate then gives each child a share of the width weighted by its
 * eased activation, sliding new ones in from 100 units left. In edit mode, every item counts as
 * fully active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

[ExecuteInEditMode]
public class UIHorizontalLayoutEased : UIBehaviour
{
	public float Spacing = 10;

	struct ItemInstance
	{
		public RectTransform Transform;
		public float ActivationTime;

		public float GetActivation()
		{
			if (!Application.isPlaying) return 1;
			return Mathf.InverseLerp(0, 0.3f, Time.time - ActivationTime);
		}

		public float GetActivationEased()
		{
			float act = GetActivation();
			// Once the 0.3 s ramp is done, the raw value is returned without easing.
			if (act >= 1) return act;
			return Easing.PowerInOut(0, 1, 3, act);
		}
	}

	List<ItemInstance> instances = new List<ItemInstance>();


	public void OnEnable()
	{
		base.OnEnable();

		UpdateChildren();

		// Items present at enable time are backdated so they appear fully laid out instead of
		// animating in.
		for (int i = 0; i < instances.Count; i++)
		{
			var instance = instances[i];
			instance.ActivationTime = -100;
			instances[i] = instance;
		}
	}

	private void UpdateChildren()
	{
		RectTransform rt = (RectTransform)transform;

		int instanceIndex = 0;

		for (int i = 0; i < transform.childCount; i++)
		{
			RectTransform child = transform.GetChild(i) as RectTransform;

			if (child.gameObject.activeSelf)
			{
				// An active child that differs from the entry at this index gets a new entry
				// inserted. An inactive child that matches the entry drops it, and entries left
				// after the last active child are trimmed.
				if (instanceIndex >= instances.Count || instances[instanceIndex].Transform != child)
				{
					// Add a new instance
					instances.Insert(instanceIndex, new ItemInstance() { Transform = child, ActivationTime = Time.time });
				}

				instanceIndex++;
			}
			else if (instanceIndex < instances.Count)
			{
				if(instances[instanceIndex].Transform == child)
				{
					// Remove the instance
					instances.RemoveAt(instanceIndex);
				}
			}
		}

		while(instanceIndex < instances.Count)
		{
			// Remove the instance
			instances.RemoveAt(instanceIndex);
		}
	}

	public void LateUpdate()
	{
		UpdateChildren();
		RectTransform rt = (RectTransform)transform;

		float width = rt.rect.width + Spacing;

		float fullWeight = 0;
		for (int y = 0; y < instances.Count; y++)
		{
			fullWeight += instances[y].GetActivationEased();
		}
		// Keeps the division finite when there are no items or every item has only just appeared.
		if (fullWeight == 0) fullWeight = 0.01f;

		float offset = 0;

		for (int y = 0; y < instances.Count; y++)
		{
			RectTransform child = instances[y].Transform;

			float activation = instances[y].GetActivation();
			float activationEased = instances[y].GetActivationEased();

			float next = offset + activationEased;

			float offset2 = (activation >= 1 ? 0 : Easing.PowerOut(-100, 0, 3, activation));

			Vector2 min = child.offsetMin;
			Vector2 max = child.offsetMax;

			min.x = width * offset / fullWeight + offset2;
			// Each child spans one full share from its running offset. For example, two settled
			// children in a 200-wide rect with Spacing 10 give width 210 and weight 2, so they
			// span 0 to 95 and 105 to 200.
			max.x = width * (offset + 1) / fullWeight - Spacing + offset2;

			child.offsetMin = min;
			child.offsetMax = max;

			offset = next;
		}
	}
}
