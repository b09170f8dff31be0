using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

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

struct DT_CompletePercent
{
    float _value;
    public DynamicText Text;
    public DT_CompletePercent(DynamicText text)
    {
        // Starts just below 0 so that the first Set, even with 0, counts as a change and writes
        // the text.
        _value = -0.0001f;
        Text = text;
    }
    public float Value { get { return _value; } }
    public bool IsValid { get { return Text.Set != null; } }
    /// <returns>True if the value has changed</returns>
    public bool Set(float completionN, bool ease = true)
    {
        if (_value != completionN)
        {
            _value = ease ? Easing.PowerEase(_value, completionN, 2, Time.deltaTime) : completionN;
            if (IsValid && Text.IsValid)
            {
                Text.SetValue(_value >= 1 ? "Complete" : (_value * 100f).ToString("0") + "%");
            }
            return true;
        }
        return false;
    }
}

struct DT_Float
{
    float _value;
    public DynamicText Text;
    public DT_Float(DynamicText text)
    {
        // Starts just below 0 so that the first Set, even with 0, counts as a change and writes
        // the text.
        _value = -0.0001f;
        Text = text;
    }
    public float Value { get { return _value; } }
    public bool IsValid { get { return Text.Set != null; } }
    /// <returns>True if the value has changed</returns>
    public bool Set(float value, bool fraction = false, float easeRate = 1)
    {
        if (_value != value)
        {
            // An easeRate of 0 jumps straight to the target value.
            _value = easeRate != 0 ? Easing.PowerEase(_value, value, 2, Time.deltaTime * easeRate) : value;
            if (IsValid && Text.IsValid)
            {
                Text.SetValue(TextExt.StringifyValue(_value, fraction));
            }
            return true;
        }
        return false;
    }
}

[Serializable]
public class DynamicTextSet
{
    struct DynamicState
    {
        public string Value;
        public float Time;
    }
    struct TextData
    {
        public string[] Statics;
        public int[] Dynamics;
        public bool Dirty;
    }
    static List<int> _references = new List<int>();
    static List<string> _statics = new List<string>();
    static List<int> _dynamicIs = new List<int>();
    static List<string> _dynamics = new List<string>();
    static StringBuilder _builder = new StringBuilder();
    TextData[] data;
    string[] dynamicNames;
    DynamicState[] dynamicValues;
    int[][] dynamicReferences;
    public Text[] Items;
    public TMP_Text[] TMPItems;
    [NonSerialized]
    public string[] Texts;
    public int Count { get { return (Items != null ? Items.Length : 0) + (TMPItems != null ? TMPItems.Length : 0); } }
    public void Require()
    {
        if (Texts == null || Texts.Length != Count)
            Initialise();
    }
    public void Initialise()
    {
        // Texts keeps the template strings read from the components. Push writes only to the
        // components, so later Initialise calls read back the filled-in text.
        Texts = new string[Count];
        data = new TextData[Texts.Length];
        for (int t = 0; t < Count; ++t)
        {
            Texts[t] = (t < Items.Length ? Items[t].text : TMPItems[t - Items.Length].text);
            string full = Texts[t];
            // Splits the text into literal pieces and {{name}} placeholders. A text without
            // placeholders produces one static piece. A piece that follows the last placeholder
            // adds one more static than dynamics, and Push relies on that interleaving order.
            for (int i = 0; i < full.Length; )
            {
                int open = full.IndexOf("{{", i);
                if (open == -1) open = full.Length;
                int close = (open < full.Length ? full.IndexOf("}}", open + 2) : open);
                if (close == -1)
                {
                    Debug.LogError("Unable to find }} in " + full);
                    break;
                }
                _statics.Add(full.Substring(i, open - i));
                if (close > open)
                {
                    string name = full.Substring(open + 2, close - open - 2);
                    int id = 0;
                    // The same name used in several texts shares one id, so a single SetDynamic
                    // call updates all of them.
                    for (; id < _dynamics.Count; ++id)
                        if (_dynamics[id] == name)
                            break;
                    if (id == _dynamics.Count)
                        _dynamics.Add(name);
                    _dynamicIs.Add(id);
                }
                i = close + 2;
            }
            data[t] = new TextData { Statics = _statics.ToArray(), Dynamics = _dynamicIs.ToArray() };
            _statics.Clear();
            _dynamicIs.Clear();
        }
        dynamicNames = _dynamics.ToArray();
        dynamicValues = new DynamicState[_dynamics.Count];
        for (int i = 0; i < dynamicValues.Length; ++i)
        {
            // Each placeholder starts out holding its own name as its value, so SetDynamic with
            // the name as value returns false and does not mark the texts dirty.
            dynamicValues[i] = new DynamicState { Value = _dynamics[i] };
        }
        dynamicReferences = new int[_dynamics.Count][];
        _dynamics.Clear();
        // Builds the reverse map from each id to the texts that use it, so SetDynamic marks only
        // those texts dirty. A text that uses a name twice is listed twice.
        for (int d = 0; d < dynamicReferences.Length; ++d)
        {
            for (int i = 0; i < data.Length; ++i)
                for (int j = 0; j < data[i].Dynamics.Length; ++j)
                    if (data[i].Dynamics[j] == d)
                        _references.Add(i);
            dynamicReferences[d] = _references.ToArray();
            _references.Clear();
        }
        _references.Clear();
    }
    public string this[int index]
    {
        get { return Texts[index]; }
        set 
        {
            if (index < Items.Length)
                Items[index].text = value;
            else
                TMPItems[index - Items.Length].text = value;
        }
    }
    public string GetDynamicName(int id)
    {
        return dynamicNames[id];
    }
    public int GetDynamicId(string name)
    {
        // Returns -1 when the name is absent. GetDynamic then yields a DynamicText whose IsValid
        // is false.
        for (int i = dynamicNames.Length - 1; i >= 0; --i)
            if (dynamicNames[i] == name)
                return i;
        return -1;
    }
    public DynamicText GetDynamic(string name)
    {
        return new DynamicText(this, GetDynamicId(name));
    }
    public void SetDynamic(string name, string value)
    {
        int i = GetDynamicId(name);
        if (i == -1) return;
        SetDynamic(i, value);
    }
    public void SetDynamic(string name, double value)
    {
        SetDynamic(name, value.ToString());
    }
    public bool SetDynamic(int id, string value)
    {
        if (dynamicValues[id].Value == value)
            return false;
        dynamicValues[id].Value = value;
        dynamicValues[id].Time = Time.time;
        for (int i = 0; i < dynamicReferences[id].Length; ++i)
        {
            int tID = dynamicReferences[id][i];
            var td = data[tID];
            td.Dirty = true;
            data[tID] = td;
        }
        return true;
    }
    public void Push()
    {
        for (int i = 0; i < data.Length; ++i)
        {
            // Only texts touched by SetDynamic since the last Push are rebuilt. The shared builder
            // is emptied after each text.
            if (!data[i].Dirty)
                continue;
            var t = data[i];
            t.Dirty = false;
            for (int j = 0; j < t.Statics.Length; ++j)
            {
                _builder.Append(t.Statics[j]);
                if (j < t.Dynamics.Length)
                    _builder.Append(dynamicValues[t.Dynamics[j]].Value);
            }
            this[i] = _builder.ToString();
            _builder.Length = 0;
            data[i] = t;
        }
    }
    public float GetChangeTime(int id)
    {
        return dynamicValues[id].Time;
    }
    public void GetTextItems(int id, List<MaskableGraphic> items)
    {
        if (id == -1) return;
        for (int i = 0; i < dynamicReferences[id].Length; ++i)
        {
            items.Add((dynamicReferences[id][i] < Items.Length ?
                (MaskableGraphic)Items[dynamicReferences[id][i]] :
                TMPItems[dynamicReferences[id][i] - Items.Length]));
        }
    }
}
public struct DynamicText
{
    public readonly static DynamicText None = new DynamicText(null, -1);
    static List<MaskableGraphic> items = new List<MaskableGraphic>();
    public readonly DynamicTextSet Set;
    public readonly int DynamicId;
    public DynamicText(DynamicTextSet set, int id)
    {
        Set = set;
        DynamicId = id;
    }
    public float TimeSinceChange { get { return Time.time - Set.GetChangeTime(DynamicId); } }
    public bool IsValid { get { return DynamicId >= 0; } }
    public string Name { get { return Set.GetDynamicName(DynamicId); } }
    /// <summary>
    /// Returns true if the value changed.
    /// </summary>
    public bool SetValue(string value)
    {
        if (IsValid) return Set.SetDynamic(DynamicId, value);
        return false;
    }
    public List<MaskableGraphic> GetTextItems()
    {
        // The list is static and shared, so each call overwrites the result of the previous one.
        items.Clear();
        Set.GetTextItems(DynamicId, items);
        return items;
    }
    public void SetEnabledGO(bool enable)
    {
        List<MaskableGraphic> items = GetTextItems();
        for (int i = 0; i < items.Count; ++i)
            items[i].gameObject.SetActive(enable);
    }
    public void SetColor(Color color)
    {
        List<MaskableGraphic> items = GetTextItems();
        for (int i = 0; i < items.Count; ++i)
            items[i].color = color;
    }
    public void SetAlpha(float alpha)
    {
        List<MaskableGraphic> items = GetTextItems();
        for (int i = 0; i < items.Count; ++i)
            items[i].color = items[i].color.SetA(alpha);
    }
    public void SetPivot(Vector2 piv)
    {
        List<MaskableGraphic> items = GetTextItems();
        for (int i = 0; i < items.Count; ++i)
            items[i].rectTransform.pivot = piv;
    }
    public void SetScale(Vector3 scale)
    {
        List<MaskableGraphic> items = GetTextItems();
        for (int i = 0; i < items.Count; ++i)
            items[i].rectTransform.localScale = scale;
    }
    /// <summary>
    /// Bobbles the pivot of the text UI component in the vertical axis.
    /// </summary>
    /// <param name="pivot">The original pivot</param>
    public void BobblePivot(Vector2 pivot, float amount = 0.1f, float rate = 40, float duration = 0.4f)
    {
        float tis = TimeSinceChange;
        // The extra 0.1 s keeps updating after the bob has decayed, so the last frame written has
        // a power of 0 and the pivot's y is back at the original.
        if (tis < duration + 0.1f)
        {
            List<MaskableGraphic> items = GetTextItems();
            float power = Mathf.Clamp01(1 - tis / duration);
            // Squaring the linear fade makes the wobble die out faster near the end.
            float bob = amount * Mathf.Sin(rate * tis) * power * power;
            for (int i = 0; i < items.Count; ++i)
            {
                var rt = items[i].rectTransform;
                var piv = rt.pivot;
                piv.y = pivot.y + bob;
                rt.pivot = piv;
            }
        }
    }
}
public static class TextExt
{
    static string StringifyMagnitude(double amnt, double magnitude, string magnitudeSuffix, int maxDecimals = 1)
    {
        amnt /= magnitude;
        // Values under 10 get up to two decimals when allowed, values under 100 get up to one, and
        // larger ones get none. For example, 1,234,567 with one decimal becomes "1.2m".
        return (maxDecimals >= 2 && amnt < 10 ? amnt.ToString("0.##") :
            maxDecimals >= 1 && amnt < 100 ? amnt.ToString("0.#") :
            amnt.ToString("0")) + magnitudeSuffix;
    }
    static double MinifyMagnitude(double amnt, double magnitude, string magnitudeSuffix, int maxDecimals = 1)
    {
        amnt /= magnitude;
        return (maxDecimals >= 2 && amnt < 10 ? Math.Round(amnt * 100) / 100 :
            maxDecimals >= 1 && amnt < 100 ? Math.Round(amnt * 10) / 10 :
            Math.Round(amnt));
    }
    public static string StringifyValue(this double amnt, bool fraction = false)
    {
        return amnt >= 1000000000 ? StringifyMagnitude(amnt, 1000000000, "b") :
            amnt >= 1000000 ? StringifyMagnitude(amnt, 1000000, "m") :
            amnt >= 1000 ? StringifyMagnitude(amnt, 1000, "k") :
            StringifyMagnitude(amnt, 1, string.Empty, fraction ? 1 : 0);
    }
    public static string StringifyCount(this float count)
    {
        // Counts never show decimals, so 1,499 becomes "1k".
        return count >= 1000000000 ? StringifyMagnitude(count, 1000000000, "b", 0) :
            count >= 1000000 ? StringifyMagnitude(count, 1000000, "m", 0) :
            count >= 1000 ? StringifyMagnitude(count, 1000, "k", 0) :
            StringifyMagnitude(count, 1, string.Empty, 0);
    }
    public static bool ChangedValue(ref int dest, int amnt)
    {
        if (dest == amnt)
            return false;
        dest = amnt;
        return true;
    }
    public static bool ChangedValue(ref float dest, float amnt, bool fraction = false)
    {
        // Compares the rounded value as it would be displayed, so changes too small to show report
        // false and leave dest alone.
        float val = (amnt >= 1000000000 ? (float)(MinifyMagnitude(amnt, 1000000000, "b") * 1000000000) :
            amnt >= 1000000 ? (float)(MinifyMagnitude(amnt, 1000000, "m") * 1000000) :
            amnt >= 1000 ? (float)(MinifyMagnitude(amnt, 1000, "k") * 1000) :
            (float)MinifyMagnitude(amnt, 1, string.Empty, fraction ? 1 : 0));
        if (val == dest)
            return false;
        dest = val;
        return true;
    }
    public static string StringifyTime(this TimeSpan time, bool seconds = false, bool minutes = true, bool hours = true)
    {
        int days = Mathf.FloorToInt((float)time.TotalDays);
        bool hmOnly = hours || minutes;
        // Days come from the total, while hours and minutes are the parts left within the day. For
        // example, 26 h 5 min gives "1d 2h 05m ". Without seconds the result ends in a space.
        return (days > 0 ? days + "d " : string.Empty) +
            (time.Hours > 0 || hours ? time.Hours + "h " : string.Empty) +
            (time.Minutes > 0 || minutes ? time.Minutes.ToString("00") + "m " : string.Empty) +
            (seconds || (!hmOnly && time.TotalSeconds < 60) ? time.Seconds.ToString("00") + "s" : string.Empty);
    }
}

public class EventSystemThreshold : MonoBehaviour
{
    public UnityEngine.EventSystems.EventSystem EventSystem;
    public float DragThesholdInches = 0.1f;
    public void Awake()
    {
        // Converts inches to pixels for the current screen and rounds up. For example, 0.1 in at
        // 326 dpi gives 33 px. Unity reports a dpi of 0 when it is unknown, which makes the
        // threshold 0.
        EventSystem.pixelDragThreshold = Mathf.CeilToInt(DragThesholdInches * Screen.dpi);
    }
}
