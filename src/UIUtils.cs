/*
 * Formats a count of seconds as minutes and seconds.
 */
using UnityEngine;

public static class UIUtils
{
    public static string TimeFormat(int second, bool useChar = false)
    {
        var minute = (int)Mathf.Floor (second / 60);
        var seconds = (int)Mathf.Floor(second % 60);
        if (useChar)
        {
            return string.Format("{0}分{1}秒", minute, seconds);
        }
        else
        {
            // Pads each part below 10 with a zero, so 125 gives "02:05". Minutes are not capped,
            // so 6000 gives "100:00".
            return string.Format("{0}:{1}", minute < 10 ? $"0{minute}"  : minute.ToString(), seconds < 10 ? $"0{seconds}" : seconds.ToString());
        }
    }
}
