/*
 * Small helpers: a tall-screen test, minutes-and-seconds text, milliseconds since the Unix epoch
 * and an in-place shuffle.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Utils : UnitySingleton<Utils>
{
    public bool IsNotchScreen()
    {
        // A 1125 by 2436 screen gives 2.17 and counts as a notch screen; 1080 by 1920 gives 1.78
        // and does not.
        return 1f * Screen.height / Screen.width > 2;
    }

    public string GetFormatTime(int seconds)
    {
        if (seconds < 0)
        {
            return null;
        }
        // 125 seconds gives 02:05; a negative input gives null.
        return $"{seconds / 60:00}:{seconds % 60:00}";
    }

    public long GetTotalMillionSeconds(DateTime date)
    {
        // A date with unspecified kind is treated as local time before the conversion.
        return (long)(date.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
    }

    public void Shuffle<T>(List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            // Range with int bounds excludes the upper one, so j is between 0 and i inclusive,
            // which makes each order equally likely.
            int j = UnityEngine.Random.Range(0, i + 1);
            T t = list[i];
            list[i] = list[j];
            list[j] = t;
        }
    }
}
