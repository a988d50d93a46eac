// Stand-in for the Unity engine (UnityEngine): Debug (one line per message on standard output).
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    public sealed class Logger : ILogger
    {
        public bool logEnabled { get; set; } = true;
    }

    public static class Debug
    {
        static readonly object s_Lock = new object();
        public static ILogger unityLogger { get; } = new Logger();

        internal static void Write(LogType type, object message, Object context)
        {
            if (!unityLogger.logEnabled && type != LogType.Exception) return;
            string prefix = type switch
            {
                LogType.Error => "Error: ",
                LogType.Assert => "Assert: ",
                LogType.Warning => "Warning: ",
                LogType.Exception => "Exception: ",
                _ => ""
            };
            string text = message == null ? "Null" : message is Object o && o == null ? "null" : message.ToString();
            // Line breaks become " | " or spaces so each message stays on one line. Listeners of
            // logMessageReceived get this altered text and an empty stack trace, whereas Unity
            // passes them the message as it was logged.
            text = text.Replace("\r\n", " | ").Replace('\n', ' ').Replace('\r', ' ');
            lock (s_Lock) Console.Out.WriteLine(prefix + text);
            Application.RaiseLog(text, "", type);
        }

        public static void Log(object message) => Write(LogType.Log, message, null);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, context);
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
        {
            if (exception == null) return;
            string where = "";
            // Unless FullStackTraces is set, only the type and method of the first stack frame are
            // printed; Unity logs the exception's whole stack trace.
            if (Engine.FullStackTraces) where = " " + exception.StackTrace;
            else
            {
                var frames = new StackTrace(exception).GetFrames();
                if (frames != null && frames.Length > 0 && frames[0].GetMethod() != null)
                    where = " (at " + frames[0].GetMethod().DeclaringType?.Name + "." + frames[0].GetMethod().Name + ")";
            }
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message + where, context);
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
    }
}
