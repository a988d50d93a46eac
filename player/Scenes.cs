// The scenes of the build, in build order, made from their JSON under player/Scenes/ (the asset loader's format).
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Player
{
    public static class Scenes
    {
        public const string Splash = "Splash";
        public const string Walkthrough = "Walkthrough";

        // --webgl: the app runs in the WebGL player from the walkthrough on. The splash scene's trial check is this
        // machine's desktop player's, and stays in force.
        public static bool WebGL;

        public static void Register()
        {
            Engine.RegisterScene(Splash, MakeSplash);
            Engine.RegisterScene(Walkthrough, MakeWalkthrough);
        }

        // SplashScene with its trial check (ExpiryController, enabled as in a shipped build).
        public static void MakeSplash() => Make(Splash);

        // The walkthrough: the camera rig with CameraController, the building, the main canvas with the toolbar
        // and the bottom bar, the widgets, the event system and the light.
        public static void MakeWalkthrough()
        {
            if (WebGL) Engine.SetPlatform(RuntimePlatform.WebGLPlayer);
            Make(Walkthrough);
        }

        // A scene file is one object whose children are the scene's roots; references inside it go by path from it.
        static void Make(string scene)
        {
            GameObject holder = Engine.BuildObject(Read(scene));
            foreach (Transform root in holder.transform.Cast<Transform>().ToList())
                root.SetParent(null, false);
            Object.DestroyImmediate(holder);
        }

        static string Read(string scene)
        {
            using Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("Scenes." + scene + ".json");
            using var reader = new StreamReader(s);
            return reader.ReadToEnd();
        }
    }
}
