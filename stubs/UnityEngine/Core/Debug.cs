// Stand-in for the Unity engine (UnityEngine): Debug (one line per message on standard output).
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public interface ILogger
    {
        bool logEnabled { get; set; }
        void Log(object message);
    }

    public sealed class Logger : ILogger
    {
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;
        public void Log(object message) { if (logEnabled) Debug.Write(LogType.Log, message, null); }
    }

    public static class Debug
    {
        static readonly object s_Lock = new object();
        public static ILogger unityLogger { get; } = new Logger();
        public static bool isDebugBuild => false;
        public static bool developerConsoleVisible { get; set; }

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
            text = text.Replace("\r\n", " | ").Replace('\n', ' ').Replace('\r', ' ');
            lock (s_Lock) Console.Out.WriteLine(prefix + text);
            Application.RaiseLog(text, "", type);
        }

        public static void Log(object message) => Write(LogType.Log, message, null);
        public static void Log(object message, Object context) => Write(LogType.Log, message, context);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, context);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, context);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), null);
        public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args), context);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), null);
        public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), context);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args), null);
        public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args), context);
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
        {
            if (exception == null) return;
            string where = "";
            if (Engine.FullStackTraces) where = " " + exception.StackTrace;
            else
            {
                var frames = new StackTrace(exception).GetFrames();
                if (frames != null && frames.Length > 0 && frames[0].GetMethod() != null)
                    where = " (at " + frames[0].GetMethod().DeclaringType?.Name + "." + frames[0].GetMethod().Name + ")";
            }
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message + where, context);
        }

        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", null); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message, null); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) Write(LogType.Assert, message, context); }
        public static void Assert(bool condition, string message) { if (!condition) Write(LogType.Assert, message, null); }
        public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) Write(LogType.Assert, string.Format(format, args), null); }

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
        public static void Break() { }
        public static void ClearDeveloperConsole() { }
    }
}
