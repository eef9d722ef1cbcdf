// The game's logger: tags each message with its source (or a developer channel) and hands it to Unity's console.
using System;
using UnityEngine;

/// <summary>
/// Every public method funnels into Write with one of Unity's Debug log methods, so the tagging and
/// LogEvent work the same at every level.
/// </summary>
public static class LogIt
{
    /// Raised with every message written, already tagged (LogItDisplay shows them on screen).
    public static event Action<string> LogEvent;

    public static void Log(object message)
    {
        Write(Debug.Log, null, message);
    }

    public static void Log(object source, object message)
    {
        Write(Debug.Log, source, message);
    }

    public static void LogFormat(string format, params object[] args)
    {
        Write(Debug.Log, null, string.Format(format, args));
    }

    public static void Warn(object message)
    {
        Write(Debug.LogWarning, null, message);
    }

    public static void Warn(object source, object message)
    {
        Write(Debug.LogWarning, source, message);
    }

    public static void Error(object message)
    {
        Write(Debug.LogError, null, message);
    }

    public static void Error(object source, object message)
    {
        Write(Debug.LogError, source, message);
    }

    public static void ErrorFormat(object source, string format, params object[] args)
    {
        Write(Debug.LogError, source, string.Format(format, args));
    }

    #region developer channels
    public static void Garth(object source, object message)
    {
        // The message carries the caller's name and the channel becomes the tag. For example,
        // Garth(this, "x") called from a class named Loader writes "[Garth] Loader: x".
        Write(Debug.Log, "Garth", SourceName(source) + ": " + message);
    }

    public static void Mukul(object message)
    {
        Write(Debug.Log, "Mukul", message);
    }

    public static void Mukul(object source, object message)
    {
        Write(Debug.Log, "Mukul", SourceName(source) + ": " + message);
    }

    public static void Tom(object message)
    {
        Write(Debug.Log, "Tom", message);
    }

    public static void Ralrano(object message)
    {
        Write(Debug.Log, "Ralrano", message);
    }
    #endregion

    /// <summary>
    /// A string source is used as given, any other object by its type name, and null as the text
    /// "null".
    /// </summary>
    private static string SourceName(object source)
    {
        if (source == null)
        {
            return "null";
        }

        string sourceName = source as string;
        return sourceName ?? source.GetType().Name;
    }

    private static void Write(Action<object> unityLog, object source, object message)
    {
        // callers also hand over { source, message } or { message } as one array
        object[] parts = message as object[];
        // An array is split only when no source was given. With two or more items the first is the
        // source and the last is the message, and any items in between are dropped; a one-item
        // array is just the message. For example, { this, "a", "b" } logs "[TypeName] b".
        if (source == null && parts != null && parts.Length > 0)
        {
            source = parts.Length > 1 ? parts[0] : null;
            message = parts[parts.Length - 1];
        }

        // With no source, the message goes out untagged.
        string text = source == null ? "" + message : "[" + SourceName(source) + "] " + message;

        unityLog(text);

        // LogEvent receives exactly the text Unity's console got, after the Unity call.
        if (LogEvent != null)
        {
            LogEvent(text);
        }
    }
}
