// Stand-in for the Unity engine (UnityEngine): SystemInfo, QualitySettings, RenderSettings, Cursor, Caching, TouchScreenKeyboard, Handheld.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum TouchScreenKeyboardType
    {
        Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, NumberPad = 4,         NamePhonePad = 6, EmailAddress = 7     }

    public static class SystemInfo
    {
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
        /// <summary>
        /// A fixed string here; Unity reports the device's own model name.
        /// </summary>
        public static string deviceModel => "PC";
    }

    public static class QualitySettings
    {
        static int s_Level = 3;
        /// <summary>
        /// A fixed list of six names here; in Unity the list comes from the project's quality
        /// settings.
        /// </summary>
        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int antiAliasing { get; set; }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => s_Level = Math.Max(0, Math.Min(names.Length - 1, index));
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Material skybox { get; set; }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class Caching
    {
        public static bool ready => true;
        internal static bool IsCached(string url, int version) => WWW.CachedBytes(url, version) != null;
        public static bool IsVersionCached(string url, int version) => IsCached(url, version);
    }
}
