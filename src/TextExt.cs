/*
 * Formats numbers and time spans for display: values at or above a thousand, million or billion
 * are divided into "k", "m" or "b" units, and ChangedValue rounds a float to that same precision,
 * so the caller stores the shown value and learns whether it changed.
 */
using System;
using UnityEngine;

public static class TextExt
{
    /// <summary>
    /// Decimals depend on size: with the default of one, 1234 over 1000 is 1.234, shown as "1.2k";
    /// from 100 units up it prints whole numbers.
    /// </summary>
    static string StringifyMagnitude(double amnt, double magnitude, string magnitudeSuffix, int maxDecimals = 1)
    {
        amnt /= magnitude;
        return (maxDecimals >= 2 && amnt < 10 ? amnt.ToString("0.##") :
            maxDecimals >= 1 && amnt < 100 ? amnt.ToString("0.#") :
            amnt.ToString("0")) + magnitudeSuffix;
    }
    /// <summary>
    /// Rounds like StringifyMagnitude but returns the number in magnitude units, ignoring the
    /// suffix; the caller multiplies it back.
    /// </summary>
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
    /// <summary>
    /// 1234 is kept as 1.2 thousand, so a later 1210 reads as unchanged while 1260, rounding to 1.3
    /// thousand, counts as a change.
    /// </summary>
    public static bool ChangedValue(ref float dest, float amnt, bool fraction = false)
    {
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
        // Days show only when non-zero; seconds also show when neither hours nor minutes are
        // requested and under a minute remains, so 45 seconds gives "45s".
        return (days > 0 ? days + "d " : string.Empty) +
            (time.Hours > 0 || hours ? time.Hours + "h " : string.Empty) +
            (time.Minutes > 0 || minutes ? time.Minutes.ToString("00") + "m " : string.Empty) +
            (seconds || (!hmOnly && time.TotalSeconds < 60) ? time.Seconds.ToString("00") + "s" : string.Empty);
    }
}
