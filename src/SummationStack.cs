using System;
using System.Collections.Generic;
using UnityEngine;

public class SummationStack<T> : SummationStack<T, T>
{
    public SummationStack(AppendDelegate appendFn) :
        base(appendFn, null) { }
}
/// <summary>
/// Provides the set of <see cref="Item"/> that can be added and removed
/// from the <see cref="SummationStack{Itm, Res}.Items"/> collection
/// while ensuring their proper combined value in the <see cref="SummationStack{Itm, Res}.GetValue"/>
/// function. To combine the values, one of two patterns most be followed:
/// 
/// Interpolation:
/// Values can be added and removed over time to build an epic combination of X types. The value
/// can be interpolated from one set of types to another while using the <see cref="EaseFunction"/>
/// to quantify the interpolation.
/// 
/// Cumulation:
/// Values can be added to build an epic summation of X. Where the <see cref="EaseFunction"/> is
/// not specified, <see cref="Item"/> are added together in full as each <see cref="Item"/>
/// is added (removal occurs as with <see cref="Interpolation"/>).
/// </summary>
/// <typeparam name="Itm">The type of the values in the set</typeparam>
/// <typeparam name="Res">The type of the interpolated or cumulated value</typeparam>
public class SummationStack<Itm, Res>
{
    /// <returns>The resultant value when two values are appended together using the given amount
    /// (0 == A, 1 == B, 0.5 == half of B and half of A)</returns>
    public delegate Res AppendDelegate(Res res, Itm value, float amount);
    public delegate float EaseFunctionDelegate(float lerp);
    [Serializable]
    public struct Item
    {
        public float StartTime, Duration;
        public Itm Value;
        public float TimeSinceStart { get { return Time.time - StartTime; } }
        public float Activation
        {
            get
            {
                // Activation goes from 0 to 1 over a positive duration and from 1 to 0 over a
                // negative one. A zero duration is always 1.
                return
                    Duration == 0 ? 1 :
                    Duration > 0 ? Mathf.Clamp01(TimeSinceStart / (Duration)) :
                    Duration < 0 ? Mathf.Clamp01(1 + TimeSinceStart / (Duration)) :
                    float.NaN;
            }
        }
        public bool Active
        {
            get
            {
                return
                    Duration >= 0 ?
                    TimeSinceStart > 0 :
                    TimeSinceStart < -Duration;
            }
        }
        public bool Remove
        {
            get { return Duration < 0; }
        }
    }
    public List<Item> Items = new List<Item>();
    public EaseFunctionDelegate EaseFunction;
    public AppendDelegate Append;
    public bool AutoDestroy;
    public SummationStack(AppendDelegate appendFn, EaseFunctionDelegate easeFn = null)
    {
        Append = appendFn;
        EaseFunction = easeFn;
    }
    // Returns the value most recently added to the stack
    public Itm CurrentValue { get { return Items.Count > 0 ? Items[0].Value : default(Itm); } }
    // Adds an <see cref="Item"/>.
    public void Add(Itm value, float delay = 0, float duration = 0.5f)
    {
        // New items go to index 0, so the newest item is the first to take its share in GetValue
        // and CurrentValue returns it.
        Items.Insert(0, new Item { Value = value, StartTime = Time.time + delay, Duration = duration });
    }
    // Removes an <see cref="Item"/> each by its <see cref="Item.Value"/>.
    public void Remove(Itm value, float delay = 0, float duration = -1)
    {
        int i = 0;
        // Reference types are matched by identity and value types by Equals. Only the first match,
        // which is the newest, is changed.
        if (!ReflectExt.IsValueType(typeof(Itm)))
        {
            for (; i < Items.Count; ++i)
                if (object.ReferenceEquals(Items[i].Value, value))
                    break;
        }
        else
        {
            for (; i < Items.Count; ++i)
            {
                Item item = Items[i];
                if (item.Value.Equals(value))
                    break;
            }
        }
        // An unknown value is logged and the stack is left as it is.
        if (i >= Items.Count)
        {
            Debug.LogError(value + " not found!");
            return;
        }
        Item itm = Items[i];
        if (duration >= 0)
            itm.Duration = duration;
        float a = itm.Activation;
        // Sets StartTime so the fade-out starts from the current activation rather than jumping to
        // 1. For example, with Duration 0.5 and activation 0.6, StartTime becomes now - 0.2 +
        // delay. With the negated duration, activation is then 1 + 0.2 / -0.5 = 0.6 at this
        // moment.
        itm.StartTime = Time.time - ((1 - a) * Mathf.Abs(itm.Duration)) + delay;
        // A negative duration is what marks the item for removal. The -float.Epsilon floor keeps a
        // zero duration negative, so Remove still becomes true.
        itm.Duration = Mathf.Min(-Mathf.Abs(itm.Duration), -float.Epsilon);
        Items[i] = itm;
    }
    // Returns true if any <see cref="Item"/> should appear in the result when <see cref="GetValue"/> is called.
    public bool GetIsInterpolating()
    {
        for (int i = 0; i < Items.Count; ++i)
        {
            float a = Items[i].Activation;
            if (a > 0 && a < 1)
                return true;
        }
        return false;
    }
    // Gets the cumulative value of all active <see cref="Item"/> in the stack.
    public Res GetValue()
    {
        Res result = default(Res);
        if (Items.Count == 0)
            return result;
        float sumFill = 0;
        for (int i = 0; i < Items.Count; ++i)
        {
            Item item = Items[i];
            // Each item fills only the share that newer items have left, scaled by (1 - sumFill).
            // For example, if the newest item is at 0.6, the next item at full activation adds
            // 0.4, and anything older adds 0.
            float itemFill = GetFill(item, sumFill);
            // Once the items in front have filled the total and AutoDestroy is set, every older
            // item is dropped; one item is always kept. Fully faded removal items are dropped too.
            // The i-- keeps the loop on the element that shifts into the freed index.
            if ((Items.Count > 1 && sumFill >= 1 - 1e-3f && AutoDestroy) ||
                (itemFill <= 1e-4f && item.Remove))
            {
                Items.RemoveAt(i--);
            }
            else
            {
                sumFill += itemFill;
            }
        }
        float lastSum = 0;
        for (int i = 0; i < Items.Count; ++i)
        {
            Item item = Items[i];
            // When no item has any fill, for example when every item is still within its start
            // delay, the newest item is used at full weight so the result is not the default.
            if (sumFill == 0 && i == 0)
            {
                result = Append(result, item.Value, 1);
                break;
            }
            float itemFill = GetFill(item, lastSum);
            if (itemFill > 0)
            {
                // Amounts are divided by the total fill, so the weights passed to Append add up to
                // 1 even while the stack is only partly filled.
                result = Append(result, item.Value, itemFill / sumFill);
                lastSum += itemFill;
            }
            // Items behind a fully filled front contribute nothing, so the loop stops.
            if (lastSum >= 1 - 1e-4f)
                break;
        }
        return result;
    }
    float GetFill(Item item, float sumFill)
    {
        float itemFill = item.Activation;
        if (EaseFunction != null)
            itemFill = EaseFunction(itemFill);
        itemFill *= (1 - sumFill);
        return itemFill;
    }
}
