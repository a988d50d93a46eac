// Stand-in for the Unity engine (UnityEngine.SceneManagement): Scene and SceneManager (scenes are made by the Player's makers).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0 }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;
        internal string m_Name;
        internal int m_BuildIndex;

        public GameObject[] GetRootGameObjects() => Engine.Roots(this).ToArray();

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        static int s_NextHandle = 1;
        internal static Scene s_Active = new Scene { m_Handle = s_NextHandle++, m_Name = "", m_BuildIndex = -1 };
        internal static readonly Scene DontDestroyScene = new Scene { m_Handle = -1, m_Name = "DontDestroyOnLoad", m_BuildIndex = -1 };
        internal static float s_LoadTime;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        internal static Scene NewScene(string name, int index)
        {
            Scene old = s_Active;
            s_Active = new Scene { m_Handle = s_NextHandle++, m_Name = name, m_BuildIndex = index };
            s_LoadTime = Time.s_Time;
            if (old.m_Name != "") sceneUnloaded?.Invoke(old);
            activeSceneChanged?.Invoke(old, s_Active);
            return s_Active;
        }

        internal static void RaiseLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);

        public static Scene GetActiveScene() => s_Active;

        // The load happens at the end of the current frame, as in Unity.
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        /// <summary>
        /// mode is not passed on, so every load replaces the active scene, as Single does in Unity.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.RequestScene(sceneName, null);
    }
}
