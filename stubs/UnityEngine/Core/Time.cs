// Stand-in for the Unity engine (UnityEngine): Time (advances a fixed step each frame).
namespace UnityEngine
{
    public static class Time
    {
        internal static float s_Time, s_FixedTime, s_Unscaled, s_DeltaTime, s_UnscaledDelta;
        internal static int s_FrameCount;
        internal static bool s_InFixed;
        static float s_TimeScale = 1f;

        /// <summary>
        /// Each frame advances by the given step rather than by measured time, and deltaTime has no
        /// maximumDeltaTime cap as it does in Unity.
        /// </summary>
        internal static void Advance(float step)
        {
            s_FrameCount++;
            s_UnscaledDelta = step;
            s_DeltaTime = step * s_TimeScale;
            s_Unscaled += step;
            s_Time += s_DeltaTime;
        }

        public static float time => s_InFixed ? s_FixedTime : s_Time;
        public static float deltaTime => s_InFixed ? fixedDeltaTime : s_DeltaTime;
        public static float unscaledTime => s_Unscaled;
        public static float unscaledDeltaTime => s_UnscaledDelta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale
        {
            get => s_TimeScale;
            set => s_TimeScale = value < 0f ? 0f : value;
        }
        public static int frameCount => s_FrameCount;
    }
}
