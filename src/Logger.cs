/*
 * Writes log lines as "[LEVEL]target: method - message". All three levels go through Debug.Log
 * with the level only in the text, and a null message drops the " - " suffix.
 */
using UnityEngine;

internal static class Logger
{
    static void Log(string level, string target, string method, string message = null)
    {
        message = message == null ? "" : " - " + message;
        UnityEngine.Debug.Log("[" + level + "]" + target + ": " + method + message);
    }

    public static void Debug(string target, string method, string message = null)
    {
        Log("DEBUG", target, method, message);
    }

    public static void Info(string target, string method, string message = null)
    {
        Log("INFO", target, method, message);
    }

    public static void Error(string target, string method, string message = null)
    {
        Log("ERROR", target, method, message);
    }
}
