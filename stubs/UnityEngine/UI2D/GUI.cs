// Stand-in for the Unity engine (UnityEngine): immediate-mode GUI, Gizmos, GL (nothing is drawn; nothing is ever clicked).
using System;

namespace UnityEngine
{
    public sealed class GUILayoutOption { }

    public static class GUI
    {
        public static bool Button(Rect position, string text) => false;
    }

    public static class GUILayout
    {
        public static bool Button(string text, params GUILayoutOption[] options) => false;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
