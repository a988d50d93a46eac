// Stand-in for the Unity engine (UnityEngine): Application (the desktop player's paths, platform (WebGL when the host says so) and quit).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, Android = 11,
WebGLPlayer = 17     }

    public static class Application
    {
        internal static string s_PersistentDataPath;
        internal static bool s_Quitting;
        internal static RuntimePlatform s_Platform = RuntimePlatform.WindowsPlayer;
        static string s_Company = "DefaultCompany", s_Product = "Walkthrough";

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;

        internal static void RaiseLog(string message, string stack, LogType type)
        {
            logMessageReceived?.Invoke(message, stack, type);
            logMessageReceivedThreaded?.Invoke(message, stack, type);
        }

        public static string companyName => s_Company;
        public static string productName => s_Product;
        public static string identifier => "com." + s_Company + "." + s_Product.Replace(" ", "");
        /// <summary>
        /// This is always 1.0 here, while Unity returns the version set in the Player Settings.
        /// </summary>
        public static string version => "1.0";
        public static RuntimePlatform platform => s_Platform;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => false;
        public static int targetFrameRate { get; set; } = -1;

        // The per-user folder of a desktop player, unless the Player names another (Engine.SetDataFolder).
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    string baseDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    if (string.IsNullOrEmpty(baseDir)) baseDir = Path.Combine(Path.GetTempPath(), "unity3d");
                    string dir = Path.Combine(baseDir, "unity3d", s_Company, s_Product);
                    Directory.CreateDirectory(dir);
                    s_PersistentDataPath = dir;
                }
                return s_PersistentDataPath;
            }
        }
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, s_Product + "_Data").Replace('\\', '/');

        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null)
                foreach (Func<bool> f in wantsToQuit.GetInvocationList())
                    if (!f()) return;
            quitting?.Invoke();
            Engine.QuitRequested = true;
        }

        /// <summary>
        /// This only writes the URL to the log; Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
        public static void ExternalCall(string functionName, params object[] args) =>
            Debug.Log("Application.ExternalCall: " + functionName + "(" + string.Join(", ", args ?? new object[0]) + ") (no web page)");
        public static void ExternalEval(string script) => Debug.Log("Application.ExternalEval: " + script + " (no web page)");
    }
}
