// Stand-in for the Unity engine (UnityEngine): SystemInfo, QualitySettings, RenderSettings, Cursor, Caching, TouchScreenKeyboard, Handheld.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
    public enum CursorMode { Auto = 0, ForceSoftware = 1 }
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }
    public enum OperatingSystemFamily { Other = 0, MacOSX = 1, Windows = 2, Linux = 3 }
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum TouchScreenKeyboardType
    {
        Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5,
        NamePhonePad = 6, EmailAddress = 7, NintendoNetworkAccount = 8, Social = 9, Search = 10, DecimalPad = 11
    }

    public static class SystemInfo
    {
        public const string unsupportedIdentifier = "n/a";
        // A stable id of this machine and user, as Unity's is.
        public static string deviceUniqueIdentifier
        {
            get
            {
                using var sha = SHA1.Create();
                byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return BitConverter.ToString(h).Replace("-", "").ToLowerInvariant();
            }
        }
        public static string deviceModel => "PC";
        public static string deviceName => Environment.MachineName;
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string operatingSystem => "Windows 10  (10.0.0) 64bit";
        public static OperatingSystemFamily operatingSystemFamily => OperatingSystemFamily.Windows;
        public static int systemMemorySize => 16384;
        public static int processorCount => Environment.ProcessorCount;
        public static string processorType => "x64";
        public static int graphicsMemorySize => 2048;
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => "";
        public static int graphicsShaderLevel => 50;
        public static int maxTextureSize => 16384;
        public static bool supportsInstancing => true;
        public static bool supportsShadows => true;
        public static bool supportsRenderTextures => true;
        public static bool SupportsTextureFormat(TextureFormat format) => true;
    }

    public static class QualitySettings
    {
        static int s_Level = 3;
        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int antiAliasing { get; set; }
        public static int vSyncCount { get; set; } = 1;
        public static int pixelLightCount { get; set; } = 4;
        public static float shadowDistance { get; set; } = 150f;
        public static float lodBias { get; set; } = 1f;
        public static int masterTextureLimit { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; }
        public static int GetQualityLevel() => s_Level;
        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => s_Level = Math.Max(0, Math.Min(names.Length - 1, index));
        public static void IncreaseLevel() => SetQualityLevel(s_Level + 1);
        public static void DecreaseLevel() => SetQualityLevel(s_Level - 1);
    }

    public enum AnisotropicFiltering { Disable = 0, Enable = 1, ForceEnable = 2 }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Color ambientSkyColor { get => ambientLight; set => ambientLight = value; }
        public static float ambientIntensity { get; set; } = 1f;
        public static AmbientMode ambientMode { get; set; }
        public static Material skybox { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.gray;
        public static float fogDensity { get; set; } = 0.01f;
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Light sun { get; set; }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public struct Hash128
    {
        readonly string m_Text;
        Hash128(string text) { m_Text = text; }
        public static Hash128 Parse(string hashString) => new Hash128(hashString ?? "");
        public bool isValid => !string.IsNullOrEmpty(m_Text);
        public override string ToString() => m_Text ?? "";
    }

    public static class Caching
    {
        public static bool ready => true;
        public static bool compressionEnabled { get; set; } = true;
        public static long maximumAvailableDiskSpace { get; set; } = long.MaxValue;
        public static long spaceOccupied => 0;
        internal static bool IsCached(string url, int version) => WWW.CachedBytes(url, version) != null;
        public static bool IsVersionCached(string url, int version) => IsCached(url, version);
        public static bool IsVersionCached(string url, Hash128 hash) => false;
        public static bool ClearCache() => WWW.ClearCache();
        public static bool CleanCache() => ClearCache();
    }

    public class TouchScreenKeyboard
    {
        public enum Status { Visible = 0, Done = 1, Canceled = 2, LostFocus = 3 }
        public static bool isSupported => false;
        public static bool visible => false;
        public static bool hideInput { get; set; }
        public static Rect area => new Rect(0, 0, 0, 0);
        public string text { get; set; }
        public bool active { get; set; }
        public Status status => Status.Done;
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
            => new TouchScreenKeyboard { text = text };
    }

    public static class Handheld
    {
        public static void Vibrate() { }
    }
}
