/*
 * Parses the text of Unity UI Text and TextMeshPro components for {{name}} placeholders and keeps
 * each text as literal pieces plus placeholder ids, with values shared by name across every text
 * in a set. Setting a value marks each text that uses it dirty, and Push rebuilds only dirty texts
 * by interleaving pieces with current values and writing them back to the components. DynamicText
 * is a handle to one named value that also reaches the graphics showing it, for colour, scale,
 * pivot and visibility effects. DT_CompletePercent and DT_Float ease a number toward a target each
 * frame and format it into a DynamicText. Initialise (or Require) must run before any lookup or
 * set, and changes only appear after Push.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

struct DT_CompletePercent
{
    float _value;
    public DynamicText Text;
    public DT_CompletePercent(DynamicText text)
    {
        // Starts slightly below zero so the first Set, even with 0, counts as a change and writes
        // text.
        _value = -0.0001f;
        Text = text;
    }
    public float Value { get { return _value; } }
    /// <summary>
    /// DynamicText.None and default handles have a null Set, so they fail this check.
    /// </summary>
    public bool IsValid { get { return Text.Set != null; } }
    /// <returns>True if the value has changed</returns>
    public bool Set(float completionN, bool ease = true)
    {
        if (_value != completionN)
        {
            // With easing, one call only moves part of the way via Easing.PowerEase and frame
            // time, so the caller keeps calling, and it keeps returning true until _value exactly
            // equals the target.
            _value = ease ? Easing.PowerEase(_value, completionN, 2, Time.deltaTime) : completionN;
            if (IsValid && Text.IsValid)
            {
                // Values at or above 1 show "Complete"; otherwise the percentage is rounded to a
                // whole number, e.g. 0.456 gives "46%".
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
            // An easeRate of 0 snaps straight to the target; larger rates scale the frame time
            // handed to the easing.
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
    /// <summary>
    /// Time records Time.time of the last real change, read back by DynamicText.TimeSinceChange.
    /// </summary>
    struct DynamicState
    {
        public string Value;
        public float Time;
    }
    /// <summary>
    /// For "a{{x}}b", Statics is ["a","b"] and Dynamics is [id of x]; a placeholder follows each
    /// static, so Statics has the same count as Dynamics or one more.
    /// </summary>
    struct TextData
    {
        public string[] Statics;
        public int[] Dynamics;
        public bool Dirty;
    }
    /// <summary>
    /// Scratch lists shared by every instance; Initialise fills and clears them within a single
    /// call.
    /// </summary>
    static List<int> _references = new List<int>();
    static List<string> _statics = new List<string>();
    static List<int> _dynamicIs = new List<int>();
    static List<string> _dynamics = new List<string>();
    static StringBuilder _builder = new StringBuilder();
    TextData[] data;
    string[] dynamicNames;
    DynamicState[] dynamicValues;
    int[][] dynamicReferences;
    /// <summary>
    /// Items and TMPItems form one index space: indices below Items.Length are Text, the rest are
    /// TMPItems at index minus Items.Length.
    /// </summary>
    public Text[] Items;
    public TMP_Text[] TMPItems;
    [NonSerialized]
    public string[] Texts;
    public int Count { get { return (Items != null ? Items.Length : 0) + (TMPItems != null ? TMPItems.Length : 0); } }
    public void Require()
    {
        // Re-parses only when nothing has been parsed yet or the component count has changed.
        if (Texts == null || Texts.Length != Count)
            Initialise();
    }
    public void Initialise()
    {
        Texts = new string[Count];
        data = new TextData[Texts.Length];
        for (int t = 0; t < Count; ++t)
        {
            // The template is whatever text the component holds right now, so placeholders must
            // still be present when this runs.
            Texts[t] = (t < Items.Length ? Items[t].text : TMPItems[t - Items.Length].text);
            string full = Texts[t];
            for (int i = 0; i < full.Length; )
            {
                int open = full.IndexOf("{{", i);
                // With no further "{{", open and close both become the length, so the rest of the
                // string is stored as the final static.
                if (open == -1) open = full.Length;
                int close = (open < full.Length ? full.IndexOf("}}", open + 2) : open);
                if (close == -1)
                {
                    // Parsing of this text stops here, but the pieces already gathered are still
                    // stored below.
                    Debug.LogError("Unable to find }} in " + full);
                    break;
                }
                _statics.Add(full.Substring(i, open - i));
                if (close > open)
                {
                    string name = full.Substring(open + 2, close - open - 2);
                    // The linear search reuses an id when the same name appears anywhere in the
                    // set, so one value can feed several texts.
                    int id = 0;
                    for (; id < _dynamics.Count; ++id)
                        if (_dynamics[id] == name)
                            break;
                    if (id == _dynamics.Count)
                        _dynamics.Add(name);
                    _dynamicIs.Add(id);
                }
                // Skips past "}}"; in the no-placeholder case this moves i beyond the end and ends
                // the loop.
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
            // Each value starts as the placeholder's own name; texts are not dirty yet, so nothing
            // is rewritten until a value is set.
            dynamicValues[i] = new DynamicState { Value = _dynamics[i] };
        }
        dynamicReferences = new int[_dynamics.Count][];
        _dynamics.Clear();
        // Builds the inverse map from each dynamic id to the text indices using it; a text that
        // uses a name twice is listed twice, which only re-marks it dirty.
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
        for (int i = dynamicNames.Length - 1; i >= 0; --i)
            if (dynamicNames[i] == name)
                return i;
        return -1;
    }
    public DynamicText GetDynamic(string name)
    {
        // An unknown name yields id -1, giving a handle whose IsValid is false.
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
        // Uses double.ToString() with the current culture's formatting.
        SetDynamic(name, value.ToString());
    }
    public bool SetDynamic(int id, string value)
    {
        // An unchanged value leaves Time and dirty flags alone, so TimeSinceChange measures from
        // the last real change.
        if (dynamicValues[id].Value == value)
            return false;
        dynamicValues[id].Value = value;
        dynamicValues[id].Time = Time.time;
        for (int i = 0; i < dynamicReferences[id].Length; ++i)
        {
            int tID = dynamicReferences[id][i];
            // TextData is a struct, so it is copied, modified and written back into the array.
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
            if (!data[i].Dirty)
                continue;
            var t = data[i];
            t.Dirty = false;
            // E.g. Statics ["Score: ", " pts"] with a value "12" gives "Score: 12 pts".
            for (int j = 0; j < t.Statics.Length; ++j)
            {
                _builder.Append(t.Statics[j]);
                if (j < t.Dynamics.Length)
                    _builder.Append(dynamicValues[t.Dynamics[j]].Value);
            }
            // Writes to the component only; Texts keeps the parsed template.
            this[i] = _builder.ToString();
            // Empties the shared builder before the next dirty text.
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
        // An invalid handle adds no items.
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
    /// <summary>
    /// Shared by every DynamicText; GetTextItems refills it on each call, so the returned list is
    /// only good until the next call.
    /// </summary>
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
            // power falls linearly from 1 to 0 over duration and is squared, so the sine wobble
            // decays; e.g. at tis 0.2 with defaults, power is 0.5 and bob is 0.1 × sin(8) × 0.25,
            // about 0.025.
            float power = Mathf.Clamp01(1 - tis / duration);
            float bob = amount * Mathf.Sin(rate * tis) * power * power;
            for (int i = 0; i < items.Count; ++i)
            {
                var rt = items[i].rectTransform;
                var piv = rt.pivot;
                // Only y is offset from the given pivot; x keeps its current value.
                piv.y = pivot.y + bob;
                rt.pivot = piv;
            }
        }
    }
}
