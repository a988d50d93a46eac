// Stand-in for the Unity engine (UnityEngine): Application (the desktop player's paths, platform and quit).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum SystemLanguage { English = 10, Unknown = 42 }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        internal static string s_PersistentDataPath;
        internal static bool s_Quitting;
        static string s_Company = "DefaultCompany", s_Product = "Walkthrough";

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        public static event Action<bool> focusChanged;

        internal static void RaiseLog(string message, string stack, LogType type)
        {
            logMessageReceived?.Invoke(message, stack, type);
            logMessageReceivedThreaded?.Invoke(message, stack, type);
        }

        // Sets the company and product names (they also name the default data folder).
        public static void SetProduct(string company, string product) { s_Company = company; s_Product = product; }

        public static string companyName => s_Company;
        public static string productName => s_Product;
        public static string identifier => "com." + s_Company + "." + s_Product.Replace(" ", "");
        public static string version => "1.0";
        public static string unityVersion => "2019.4.40f1";
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => false;
        public static bool isConsolePlatform => false;
        public static bool isFocused => true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static string absoluteURL => "";
        public static string installerName => "";
        public static bool genuine => true;
        public static bool genuineCheckAvailable => false;

        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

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
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets").Replace('\\', '/');
        public static string temporaryCachePath
        {
            get
            {
                string dir = Path.Combine(Path.GetTempPath(), s_Company, s_Product);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        public static string consoleLogPath => "";

        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null)
                foreach (Func<bool> f in wantsToQuit.GetInvocationList())
                    if (!f()) return;
            quitting?.Invoke();
            Engine.QuitRequested = true;
        }

        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
        public static void ExternalCall(string functionName, params object[] args) =>
            Debug.Log("Application.ExternalCall: " + functionName + "(" + string.Join(", ", args ?? new object[0]) + ") (no web page)");
        public static void ExternalEval(string script) => Debug.Log("Application.ExternalEval: " + script + " (no web page)");

        [Obsolete] public static void LoadLevel(string name) => SceneManagement.SceneManager.LoadScene(name);
        [Obsolete] public static void LoadLevel(int index) => SceneManagement.SceneManager.LoadScene(index);
        [Obsolete] public static int loadedLevel => SceneManagement.SceneManager.GetActiveScene().buildIndex;
        [Obsolete] public static string loadedLevelName => SceneManagement.SceneManager.GetActiveScene().name;

        public static bool CanStreamedLevelBeLoaded(string levelName) => Engine.SceneIndexOf(levelName) >= 0;
        public static bool HasUserAuthorization(UserAuthorization mode) => false;
    }

    public enum UserAuthorization { WebCam = 1, Microphone = 2 }
}
