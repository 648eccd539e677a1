/*
 * Sends cloud-layer messages to the Unity console. Plain logs show only in debug mode or before
 * CloudInitializing exists; warnings and errors always show.
 */
using UnityEngine;

/// <summary>
/// Log lines of the cloud layer.
/// </summary>
public static class CloudLog
{
    public static void Log(string msg)
    {
        if (CloudInitializing.Instance == null || CloudInitializing.Instance.IsDebug)
            Debug.Log(msg);
    }

    public static void LogWarning(string msg)
    {
        Debug.LogWarning(msg);
    }

    public static void LogError(string msg)
    {
        Debug.LogError(msg);
    }
}
