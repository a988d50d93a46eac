// Stand-in for the Unity engine (UnityEngine): Screen (1920x1080 at 96 dpi unless the Player sets it).
namespace UnityEngine
{
    public enum ScreenOrientation { LandscapeLeft = 3, AutoRotation = 5 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        internal static int s_Width = 1920, s_Height = 1080;

        public static int width => s_Width;
        public static int height => s_Height;
        public static float dpi => 96f;
        public static bool fullScreen { get; set; }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static Resolution currentResolution => new Resolution { width = s_Width, height = s_Height, refreshRate = 60 };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The new size takes effect at once here, whereas Unity applies a resolution change
            // when the current frame ends.
            s_Width = width;
            s_Height = height;
            fullScreen = fullscreen;
        }
    }
}
