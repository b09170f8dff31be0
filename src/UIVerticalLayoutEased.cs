/*
 * Stacks the active children from top to bottom, giving each a share of the height in proportion
 * to how far it has eased in, so shown items grow into place over 0.3 s and hidden ones drop out.
 * UpdateChildren keeps the instance list in step with the children before each layout pass;
 * outside play mode every item counts as fully shown.
 */
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;
using UnityEngine;

[ExecuteInEditMode]
public class UIVerticalLayoutEased : UIBehaviour
{
    public float Spacing = 10f;

    struct ItemInstance
    {
        public RectTransform Transform;
        public float ActivationTime;

        public float GetActivation()
        {
            if (!Application.isPlaying)
            {
                return 1f;
            }

            return
                Mathf.InverseLerp(0f, 0.3f, Time.time - ActivationTime);
        }

        public float GetActivationEased()
        {
            var a = GetActivation();
            if (a >= 1f)
                return a;
            return Easing.PowerInOut(0f, 1f, 3f, a);
        }
    }

    List<ItemInstance> instances = new List<ItemInstance>();

    public void OnEnable()
    {
        base.OnEnable();
        UpdateChildren();
        // Children present at enable are back-dated so they appear settled; each struct is copied
        // out and written back because the list indexer returns copies.
        for (int i = 0; i < instances.Count; i++)
        {
            var x = instances[i];
            x.ActivationTime = -100f;
            instances[i] = x;
        }
    }

    void UpdateChildren()
    {
        var rt = (RectTransform)transform;
        var instanceIndex = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i) as RectTransform;
            if (child.gameObject.activeSelf)
            {
                // Instances stay in child order: an active child not matching the instance at this
                // position is inserted, timed from now.
                if (instanceIndex >= instances.Count ||
                    instances[instanceIndex].Transform != child)
                {
                    instances.Insert(instanceIndex, new ItemInstance()
                    {
                        Transform = child,
                        ActivationTime = Time.time
                    });
                }
                instanceIndex++;
            }
            else
            {
                if (instanceIndex < instances.Count)
                {
                    if (instances[instanceIndex].Transform == child)
                        instances.RemoveAt(instanceIndex);
                }
            }
        }
        while (instanceIndex < instances.Count)
        {
            instances.RemoveAt(instanceIndex);
        }
    }

    public void LateUpdate()
    {
        UpdateChildren();
        var rt = (RectTransform)transform;
        var x = rt.rect.height + Spacing;
        var count = 0f;

        // Generate total count
        for (int i = 0; i < instances.Count; i++)
        {
            count += instances[i].GetActivationEased();
        }

        // Avoids dividing by zero when no item has started to show.
        if (count == 0f)
        {
            count = 0.01f;
        }

        var y = 0f;
        for (int i = 0; i < instances.Count; i++)
        {
            var inst = instances[i].Transform;
            var a = instances[i].GetActivation();
            var dy = instances[i].GetActivationEased();
            var end = y + dy;
            // A new item also starts 100 units lower and eases up.
            var dz = a >= 1f ? 0f :
                Easing.PowerOut(-100f, 0f, 3f, a);
            var iMin = inst.offsetMin;
            var iMax = inst.offsetMax;
            // With height 290 and spacing 10, x is 300; of three settled items the first spans
            // offsets 145 down to 145 - (100 - 10) = 55, the second 45 down to -45.
            iMin.y = rt.rect.height / 2f - (x * end / count - Spacing) + dz;
            iMax.y = rt.rect.height / 2f - (x * (y) / count) + dz;
            inst.offsetMin = iMin;
            inst.offsetMax = iMax;
            y = end;
        }
    }
}
