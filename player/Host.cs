// The Unity player's part: sets up the engine stand-in, makes the scenes, runs frames and applies the commands.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public static class Host
    {
        /// <summary>
        /// Set only by Quit and cleared by Start; once set, Execute refuses every command and
        /// RunFrames runs no frame.
        /// </summary>
        static bool s_ShutDown;
        /// <summary>
        /// Each server is built on the first Start that is not offline and reused by later ones
        /// (the ??= below), so its Url and the redirects to it stay the same.
        /// </summary>
        static Servers.FileServer s_Downloads;
        static Servers.AddressServer s_Addresses;
        static Servers.PortalServer s_Portal;
        public static string PortalFolder;   // the portal's store (--portal DIR); null: beside the per-user data folder

        // Points the engine at its data folder (null: the per-user default), registers the scenes and loads the first.
        // Offline, the app's servers are not reached (the machine has no connection).
        public static void Start(string dataFolder = null, bool offline = false)
        {
            s_ShutDown = false;
            // Loading the scripts here also puts Assembly-CSharp among the domain's assemblies,
            // which FindType searches first for "call".
            Assembly.Load("Assembly-CSharp");   // the scripts, as the player loads them before the first scene
            if (dataFolder != null) Engine.SetDataFolder(dataFolder);
            // The app's servers, stood in for on this machine: a setting (the host redirect) points the app at them.
            if (!offline)
            {
                s_Downloads ??= new Servers.FileServer(Path.Combine(RepoRoot(), "stubs", "Servers", "downloads"),
                    new Servers.Catalogue(Path.Combine(RepoRoot(), "Resources", "ObjectIds.txt")).Make);
                Engine.RedirectHost("downloads.example", s_Downloads.Url);
                Engine.RedirectHost("configs.vendor.example", s_Downloads.Url);   // the catalogue, its bundles, the skyboxes and the guest's list
                Engine.RedirectHost("scenes.example", s_Downloads.Url);
                s_Addresses ??= new Servers.AddressServer(Path.Combine(RepoRoot(), "stubs", "Servers", "addresses.txt"));
                Engine.RedirectHost("api.addressy.com", s_Addresses.Url);
                Engine.RedirectHost("address-proxy.example", s_Addresses.Url);
                // PortalFolder is read only when the portal server is first built; setting it
                // after that first Start has no effect.
                s_Portal ??= new Servers.PortalServer(Path.Combine(RepoRoot(), "stubs", "Servers", "portal"), PortalFolder
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d", Application.companyName, "Portal"));
                foreach (string host in new[] { "portal.example", "portal-test.example", "portal-uat.example" })
                    Engine.RedirectHost(host, s_Portal.Url);
            }
            // The scenes must be registered before the first of them can be loaded.
            Scenes.Register();
            Engine.LoadScene(Scenes.Splash);
        }

        /// <summary>
        /// Walks up from the binary's folder to the first folder holding Assembly-CSharp.csproj;
        /// with none found, the current directory is used.
        /// </summary>
        static string RepoRoot()
        {
            for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "Assembly-CSharp.csproj"))) return d.FullName;
            return Directory.GetCurrentDirectory();
        }

        public static bool HasQuit => s_ShutDown;

        /// <summary>
        /// Runs up to n frames and stops early once the player has quit; n of zero or less runs
        /// none.
        /// </summary>
        public static void RunFrames(int n)
        {
            for (int i = 0; i < n && !s_ShutDown; i++)
            {
                // A quit requested outside a frame skips the frame, and one requested during a
                // frame is acted on only after that frame ends.
                if (!Engine.QuitRequested) Engine.RunFrame();
                if (Engine.QuitRequested) Quit();
            }
        }

        // Ends the player as Unity does: OnApplicationQuit, then everything is destroyed.
        public static void Quit()
        {
            // Engine.Shutdown runs at most once, however often Quit is called.
            if (s_ShutDown) return;
            s_ShutDown = true;
            Engine.Shutdown();
        }

        // Applies one command line; returns false once the player has quit.
        public static bool Execute(string line)
        {
            if (s_ShutDown) return false;
            line = line.Trim();
            // Blank lines and "#" comment lines change nothing and run no frame.
            if (line.Length == 0 || line.StartsWith("#")) return true;
            string cmd = FirstWord(line, out string rest);
            try
            {
                switch (cmd)
                {
                    case "wait":
                        // A bare "wait" runs one frame; this returns at once, so no extra frame
                        // follows the count.
                        RunFrames(rest.Length == 0 ? 1 : int.Parse(rest, CultureInfo.InvariantCulture));
                        return !s_ShutDown;
                    case "pointer":
                    {
                        // "pointer X Y"; with fewer than two numbers the index fails and the line
                        // is reported as a bad command.
                        string[] p = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        Engine.SetMousePosition(float.Parse(p[0], CultureInfo.InvariantCulture), float.Parse(p[1], CultureInfo.InvariantCulture));
                        break;
                    }
                    case "press":
                        Engine.MouseDown(rest.Length == 0 ? 0 : int.Parse(rest, CultureInfo.InvariantCulture));
                        break;
                    case "release":
                        Engine.MouseUp(rest.Length == 0 ? 0 : int.Parse(rest, CultureInfo.InvariantCulture));
                        break;
                    case "scroll":
                        Engine.Scroll(float.Parse(rest, CultureInfo.InvariantCulture));
                        break;
                    case "key":
                        // The key is down for exactly one frame; the frame after the switch then
                        // sees it released.
                        Engine.KeyDown(Key(rest));
                        RunFrames(1);
                        Engine.KeyUp(Key(rest));
                        break;
                    case "hold":
                        Engine.KeyDown(Key(rest));
                        break;
                    case "let":
                        Engine.KeyUp(Key(rest));
                        break;
                    case "click":
                        Click(rest);
                        break;
                    case "type":
                        Type(rest);
                        break;
                    case "call":
                        Call(rest);
                        break;
                    case "dump":
                        // Dump runs no frame, so it shows the state the last frame left.
                        Console.Out.Write(Dump(rest.Length == 0 ? null : rest));
                        Console.Out.Flush();
                        return true;
                    case "quit":
                        Quit();
                        return false;
                    default:
                        Console.Out.WriteLine("Player: unknown command '" + cmd + "'");
                        return true;
                }
            }
            catch (PlayerException e)
            {
                Console.Out.WriteLine("Player: " + e.Message);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException
                || e is ArgumentException || e is InvalidCastException)
            {
                Console.Out.WriteLine("Player: bad command '" + line + "'");
                return true;
            }
            // Every command that leaves the switch by break is followed by one frame, so its
            // effect is processed before the next line.
            RunFrames(1);
            return !s_ShutDown;
        }

        class PlayerException : Exception
        {
            public PlayerException(string message) : base(message) { }
        }

        static string FirstWord(string s, out string rest)
        {
            int sp = s.IndexOf(' ');
            // Only the first space splits: "call A.B 1 2" gives "call" and "A.B 1 2"; a line
            // without a space gives an empty rest.
            rest = sp < 0 ? "" : s.Substring(sp + 1).Trim();
            return sp < 0 ? s : s.Substring(0, sp);
        }

        static KeyCode Key(string name)
        {
            string n = name.Trim();
            if (n.Length == 1 && char.IsDigit(n[0]) && Enum.TryParse("Alpha" + n, out KeyCode k)) return k;   // the digit keys, not a KeyCode number
            // Case is ignored; IsDefined rejects a bare number such as "300", which TryParse would
            // accept as a value with no name.
            if (Enum.TryParse(n, true, out k) && Enum.IsDefined(typeof(KeyCode), k)) return k;
            throw new PlayerException("unknown key '" + name + "'");
        }

        // ---- the hierarchy ----

        // The object at a hierarchy path ("Root/Child/Grandchild"); an active one is preferred where names repeat.
        public static GameObject Find(string path)
        {
            // Leading and trailing slashes are dropped, so "/Canvas/Panel/" finds the same object
            // as "Canvas/Panel"; names match exactly, with case.
            string[] parts = path.Trim().Trim('/').Split('/');
            GameObject found = null;
            foreach (GameObject root in Engine.RootObjects().Where(g => g.name == parts[0]))
            {
                GameObject hit = Descend(root.transform, parts, 1);
                // The first match is kept unless a later one is active while the kept one is not,
                // so among several active matches the first wins.
                if (hit != null && (found == null || (!found.activeInHierarchy && hit.activeInHierarchy))) found = hit;
            }
            return found;
        }

        // A part "Name[N]" picks the N-th (from 0) of the children so named, for siblings that share a name.
        static GameObject Descend(Transform t, string[] parts, int i)
        {
            if (i == parts.Length) return t.gameObject;
            string name = parts[i];
            // open > 0 keeps a name that begins with '[' whole; "Item[2]" means the third child
            // named "Item", and a part whose brackets hold no number is taken as a plain name.
            int nth = -1, open = name.LastIndexOf('[');
            if (open > 0 && name.EndsWith("]") && int.TryParse(name.Substring(open + 1, name.Length - open - 2), out int n))
            {
                nth = n;
                name = name.Substring(0, open);
            }
            GameObject found = null;
            foreach (Transform c in t)
            {
                if (c.name != name) continue;
                // With an index only that one child is followed; if the rest of the path is not
                // under it, the result is null and its same-named siblings are not tried.
                if (nth >= 0) { if (nth-- != 0) continue; return Descend(c, parts, i + 1); }
                GameObject hit = Descend(c, parts, i + 1);
                if (hit != null && (found == null || (!found.activeInHierarchy && hit.activeInHierarchy))) found = hit;
            }
            return found;
        }

        static GameObject FindOrFail(string path)
        {
            GameObject go = Find(path);
            if (go == null) throw new PlayerException("no object at '" + path + "'");
            return go;
        }

        // Each object's active state and the text it shows, indented by depth; hidden runner objects are left out.
        public static string Dump(string path = null)
        {
            var sb = new StringBuilder();
            if (path == null)
            {
                foreach (GameObject root in Engine.RootObjects()) DumpObject(sb, root.transform, 0);
            }
            else
            {
                GameObject go = Find(path);
                if (go == null) sb.AppendLine("Player: no object at '" + path + "'");
                else DumpObject(sb, go.transform, 0);
            }
            return sb.ToString();
        }

        static void DumpObject(StringBuilder sb, Transform t, int depth)
        {
            GameObject go = t.gameObject;
            // A hidden object is left out together with all its children.
            if ((go.hideFlags & HideFlags.HideInHierarchy) != 0) return;
            sb.Append(' ', depth * 2).Append(go.name);
            // Only an object whose own flag is off is marked; its children are listed without the
            // mark even though they are inactive in the hierarchy.
            if (!go.activeSelf) sb.Append(" (inactive)");
            string shown = ShownText(go);
            // Newlines are escaped and carriage returns dropped, so each object stays on one line
            // of the dump.
            if (shown != null) sb.Append(" \"").Append(shown.Replace("\r", "").Replace("\n", "\\n")).Append('"');
            sb.AppendLine();
            foreach (Transform c in t) DumpObject(sb, c, depth + 1);
        }

        static string ShownText(GameObject go)
        {
            InputField input = go.GetComponent<InputField>();
            // A password field shows one '*' per character of its text.
            if (input != null) return input.contentType == InputField.ContentType.Password ? new string('*', input.text.Length) : input.text;
            TMPro.TMP_InputField tmpInput = go.GetComponent<TMPro.TMP_InputField>();
            if (tmpInput != null) return tmpInput.text;
            Text text = go.GetComponent<Text>();
            if (text != null) return text.text;
            TMPro.TMP_Text tmp = go.GetComponent<TMPro.TMP_Text>();
            if (tmp != null) return tmp.text;
            return null;
        }

        // ---- UI commands ----

        // Pointer down, up and click on the object, through the UI event system, as a mouse click on it does.
        static void Click(string path)
        {
            GameObject go = FindOrFail(path);
            // An inactive object is refused, as a real pointer cannot reach it.
            if (!go.activeInHierarchy) throw new PlayerException("'" + path + "' is not active");
            var data = new PointerEventData(EventSystem.current)
            {
                button = PointerEventData.InputButton.Left,
                position = ScreenPoint(go),
                clickCount = 1,
                eligibleForClick = true,
            };
            data.pressPosition = data.position;
            // No raycast is made: the press and current raycasts name the object itself.
            data.pointerPressRaycast = data.pointerCurrentRaycast = new RaycastResult { gameObject = go };
            data.pointerEnter = go;
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerEnterHandler);
            // A press elsewhere than the selected object deselects it, as the event system's pointer input does.
            EventSystem es = EventSystem.current;
            if (es != null && ExecuteEvents.GetEventHandler<ISelectHandler>(go) != es.currentSelectedGameObject)
                es.SetSelectedGameObject(null, data);
            GameObject pressed = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
            // When nothing takes the pointer down, the click handler still receives the pointer
            // up, as the event system's own input does.
            if (pressed == null) pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            data.pointerPress = pressed;
            data.rawPointerPress = go;
            ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerUpHandler);
            // The click is sent only when the object that took the press also handles clicks for
            // this object.
            if (pressed != null && pressed == ExecuteEvents.GetEventHandler<IPointerClickHandler>(go))
                ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerClickHandler);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerExitHandler);
        }

        static Vector2 ScreenPoint(GameObject go)
        {
            if (go.transform is RectTransform rt)
            {
                Vector3[] corners = new Vector3[4];
                rt.GetWorldCorners(corners);
                Canvas canvas = go.GetComponentInParent<Canvas>();
                // A screen-space overlay canvas maps world to screen with no camera, so it gets
                // null.
                Camera cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
                // Corners 0 and 2 are opposite (bottom left, top right), so their midpoint is the
                // rectangle's centre.
                Vector3 centre = (corners[0] + corners[2]) * 0.5f;
                return RectTransformUtility.WorldToScreenPoint(cam, centre);
            }
            // An object without a RectTransform is clicked at the screen origin.
            return Vector2.zero;
        }

        // Sets the input field's text and ends the edit, as a user does: onValueChanged, then onEndEdit.
        static void Type(string rest)
        {
            string path = rest, text = "";
            // The path is the longest prefix that names an object; the text is what follows it.
            string[] words = rest.Split(' ');
            // Longest prefix first: "Form/Name Field Ann Lee" tries four words, then three, and so
            // on. With no prefix found, the whole rest is the path and FindOrFail reports it.
            for (int n = words.Length; n >= 1; n--)
            {
                string p = string.Join(" ", words.Take(n));
                if (Find(p) != null)
                {
                    path = p;
                    text = string.Join(" ", words.Skip(n));
                    break;
                }
            }
            GameObject go = FindOrFail(path);
            // The field may sit on the object or anywhere below it, inactive children included.
            InputField input = go.GetComponent<InputField>() ?? go.GetComponentInChildren<InputField>(true);
            if (input != null)
            {
                input.text = text;
                // A focused field ends its edit through DeactivateInputField; an unfocused one
                // gets onEndEdit invoked directly.
                if (input.isFocused) input.DeactivateInputField();
                else input.onEndEdit.Invoke(input.text);
                return;
            }
            TMPro.TMP_InputField tmp = go.GetComponent<TMPro.TMP_InputField>() ?? go.GetComponentInChildren<TMPro.TMP_InputField>(true);
            if (tmp != null)
            {
                tmp.text = text;
                if (tmp.isFocused) tmp.DeactivateInputField();
                else tmp.onEndEdit.Invoke(tmp.text);
                return;
            }
            throw new PlayerException("no input field at '" + path + "'");
        }

        // The call a button wired in the scene makes: Type.Method on a component of that type in the scene, or a static method.
        static void Call(string rest)
        {
            string target = FirstWord(rest, out string argText);
            int dot = target.LastIndexOf('.');
            // LastIndexOf lets the type name hold dots ("Ns.Type.Method"); a target with no dot,
            // or one starting with it, is refused.
            if (dot <= 0) throw new PlayerException("call needs Type.Method");
            string typeName = target.Substring(0, dot), methodName = target.Substring(dot + 1);
            Type type = FindType(typeName) ?? throw new PlayerException("no type '" + typeName + "'");
            string[] args = argText.Length == 0 ? new string[0] : argText.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            // A method fits when its parameters beyond the given arguments are all optional; an
            // overload taking exactly that many arguments is chosen first.
            MethodInfo method = type.GetMethods(flags)
                .Where(m => m.Name == methodName && Fits(m, args.Length))
                .OrderBy(m => m.GetParameters().Length == args.Length ? 0 : 1)
                .FirstOrDefault() ?? throw new PlayerException("no method " + typeName + "." + methodName + " taking " + args.Length + " argument(s)");
            object instance = null;
            if (!method.IsStatic)
            {
                // Inactive components are included, but an active one is preferred; an instance
                // method of a type that is not a Component always fails here.
                instance = typeof(Component).IsAssignableFrom(type)
                    ? UnityEngine.Object.FindObjectsOfType(type, true).OrderBy(o => ((Component)o).gameObject.activeInHierarchy ? 0 : 1).FirstOrDefault()
                    : null;
                if (instance == null) throw new PlayerException("no " + typeName + " in the scene");
            }
            ParameterInfo[] ps = method.GetParameters();
            object[] values = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
                values[i] = i < args.Length ? Convert(args[i], ps[i].ParameterType) : ps[i].DefaultValue;
            try
            {
                method.Invoke(instance, values);
            }
            catch (TargetInvocationException e)
            {
                // An exception from the called method is logged rather than rethrown, so the
                // command still counts as done and a frame follows.
                Debug.LogException(e.InnerException ?? e);
            }
        }

        static bool Fits(MethodInfo m, int argCount)
        {
            ParameterInfo[] ps = m.GetParameters();
            return ps.Length >= argCount && ps.Skip(argCount).All(p => p.IsOptional);
        }

        static Type FindType(string name)
        {
            // Assembly-CSharp comes first, so its types win over same-named ones elsewhere.
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies()
                .OrderBy(a => a.GetName().Name == "Assembly-CSharp" ? 0 : 1).ToArray();
            foreach (Assembly a in assemblies)
            {
                Type t = a.GetType(name, false);
                if (t != null) return t;
            }
            // Second pass, by short name or by nested name written with '.', in the scripts and
            // the UnityEngine core assembly only.
            foreach (Assembly a in assemblies)
            {
                if (a.GetName().Name != "Assembly-CSharp" && a != typeof(UnityEngine.Object).Assembly) continue;
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                Type t = types.FirstOrDefault(x => x.Name == name || x.FullName?.Replace('+', '.') == name);
                if (t != null) return t;
            }
            return null;
        }

        static object Convert(string s, Type t)
        {
            if (t == typeof(string)) return s;
            // Enum names match without regard to case.
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(bool)) return bool.Parse(s);
            if (t == typeof(GameObject)) return FindOrFail(s);
            // GetComponent yields null when the object lacks that component, and the method then
            // receives null.
            if (typeof(Component).IsAssignableFrom(t)) return FindOrFail(s).GetComponent(t);
            // Numbers use the invariant culture: "1.5" becomes 1.5 whatever the machine's locale.
            return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }
    }
}
