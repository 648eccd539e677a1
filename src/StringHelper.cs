using System;
using System.Globalization;
using System.Linq;
using System.Text;

/// <summary>
/// Text helpers: count-down times, Chinese numerals, int arrays as text (the cloud keeps them as "1,2,3").
/// </summary>
public static class StringHelper
{
    const string ChineseDigits = "零一二三四五六七八九";
    const string ChineseUnits = " 十百千";

    /// <summary>12 -> "十二", 105 -> "一百零五"; numbers from 10000 up stay in digits.</summary>
    public static string GetChineseNumber(int num)
    {
        if (num < 0 || num >= 10000)
            return num.ToString();
        if (num == 0)
            return ChineseDigits[0].ToString();
        if (num >= 10 && num < 20)
            return "十" + (num % 10 == 0 ? string.Empty : ChineseDigits[num % 10].ToString());
        string digits = num.ToString();
        var sb = new StringBuilder();
        bool zero = false;
        for (int i = 0; i < digits.Length; i++)
        {
            int d = digits[i] - '0';
            int unit = digits.Length - 1 - i;
            if (d == 0)
            {
                zero = true;
                continue;
            }
            if (zero)
                sb.Append(ChineseDigits[0]);
            zero = false;
            sb.Append(ChineseDigits[d]);
            if (unit > 0)
                sb.Append(ChineseUnits[unit]);
        }
        return sb.ToString();
    }

    /// <summary>"hh:mm:ss" (hours may pass 24); a negative span shows as zero.</summary>
    public static string GetTimeCountDownString(TimeSpan span)
    {
        if (span < TimeSpan.Zero)
            span = TimeSpan.Zero;
        return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)span.TotalHours, span.Minutes, span.Seconds);
    }

    /// <summary>Seconds as a count-down (90.GetTimeCountDownString() is "00:01:30").</summary>
    public static string GetTimeCountDownString(this int seconds)
    {
        return GetTimeCountDownString(TimeSpan.FromSeconds(seconds));
    }

    /// <summary>The count-down from now to end: leftSeconds (0 once it is over) and whether it still runs.</summary>
    public static string GetTimeCountDownString(DateTime now, DateTime end, out long leftSeconds, out bool running)
    {
        TimeSpan span = end - now;
        leftSeconds = Math.Max(0L, (long)span.TotalSeconds);
        running = leftSeconds > 0;
        return GetTimeCountDownString(TimeSpan.FromSeconds(leftSeconds));
    }

    /// <summary>The count-down to the end of today's challenge (the next midnight of the server's day).</summary>
    public static string GetTimeCountDownString(out long leftSeconds, out bool running)
    {
        DateTime now = GlobalVars.ServerTime;
        return GetTimeCountDownString(now, now.Date.AddDays(1), out leftSeconds, out running);
    }

    public static string TransArrayIntToString(int[] array)
    {
        return array == null ? string.Empty : string.Join(",", array.Select(p => p.ToString(CultureInfo.InvariantCulture)));
    }

    /// <summary>"1,2,3" as an array of size values, 0 where the text has none.</summary>
    public static int[] TransStringToIntArray(string s, int size)
    {
        int[] array = new int[size];
        if (string.IsNullOrEmpty(s))
            return array;
        int[] values = CapsConfig.ParseStringToIntArray(s);
        for (int i = 0; i < size && i < values.Length; i++)
            array[i] = values[i];
        return array;
    }
}
