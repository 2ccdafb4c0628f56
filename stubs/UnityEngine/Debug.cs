// Part of the engine stand-in: the console log, also handed to Application's log callbacks.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Stand-in only: where log lines go (the console by default).</summary>
        public static Action<LogType, string> Output = (type, text) => Console.WriteLine(type == LogType.Log ? text : type + ": " + text);

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Output?.Invoke(type, text);
            Application.Log(text, "", type);
        }

        public static void Log(object message) { Write(LogType.Log, message); }
        /// <summary>
        /// These context overloads drop the context object. In Unity it only links the console
        /// entry to that object.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
        public static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception); }
    }
}
