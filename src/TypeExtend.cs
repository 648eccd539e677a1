using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Conversions the game uses on its data: text and enums to numbers, dates to the cloud's day keys.
/// </summary>
public static class TypeExtend
{
    /// <summary>The number in the text ("12", " 3 ", "2.0"), 0 when there is none.</summary>
    public static int ToInt(this string s)
    {
        int i;
        double d;
        if (string.IsNullOrEmpty(s))
            return 0;
        if (int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
            return i;
        return double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
    }

    /// <summary>The decimal number in the text ("0.5"), 0 when there is none.</summary>
    public static float ToSingle(this string s)
    {
        float f;
        return s != null && float.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0f;
    }

    public static bool IsNullOrWhiteSpace(this string s) { return string.IsNullOrWhiteSpace(s); }

    public static int ToInt(this Enum e) { return Convert.ToInt32(e); }

    public static int ToInt(this int i) { return i; }

    /// <summary>The sum, also where a file does not use System.Linq (int[] and List&lt;int&gt; only, so Linq's Sum stays unambiguous).</summary>
    public static int Sum(this int[] array) { return Sum((IEnumerable<int>)array); }

    public static int Sum(this List<int> list) { return Sum((IEnumerable<int>)list); }

    static int Sum(IEnumerable<int> values)
    {
        int sum = 0;
        foreach (int v in values)
            sum += v;
        return sum;
    }

    /// <summary>A date saved with DateTime.ToString().</summary>
    public static DateTime ToDate(this string s) { return DateTime.Parse(s, CultureInfo.CurrentCulture); }

    /// <summary>The key of the challenge day: "yyyy_MM_dd".</summary>
    public static string ToChallengeDay(this DateTime d) { return d.ToString("yyyy_MM_dd", CultureInfo.InvariantCulture); }

    /// <summary>The week of the year, weeks starting on Monday.</summary>
    public static int WeekOfYear(this DateTime d)
    {
        return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
    }
}
