// Stand-in for the Unity player (see README): it does the player's part and no more. It loads the first scene
// (the objects a scene would hold: GameInit, the DontCreateOnRequest singletons, the sign-in panel and loading
// bar), builds the UI scenes the game loads later (on SceneManager.sceneLoaded) and runs frames, reading
// commands from the console so that a person can play: screen, click, type, toggle, wait, quit.
// Scenes aren't written: each object gets the children its serialized fields ask for (see Scene).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public static class Program
    {
        public static int Main()
        {
            Scene.Load();
            Commands.Run("help");
            var commands = new BlockingCollection<string>();
            new Thread(() => { string line; while ((line = Console.ReadLine()) != null) commands.Add(line); commands.Add("quit"); }) { IsBackground = true }.Start();
            var clock = Stopwatch.StartNew();
            double waitUntil = 0;
            while (!EngineLoop.QuitRequested)
            {
                double frameStart = clock.Elapsed.TotalSeconds;
                EngineLoop.RunFrame();
                if (frameStart >= waitUntil && commands.TryTake(out var command))
                {
                    try { waitUntil = frameStart + Commands.Run(command.Trim()); }
                    catch (Exception e) { Console.WriteLine("> error: " + e); }
                }
                int rest = (int)((EngineLoop.DefaultDeltaTime - (clock.Elapsed.TotalSeconds - frameStart)) * 1000);
                if (rest > 0) Thread.Sleep(rest);
            }
            return 0;
        }
    }

    // The scenes: which objects each holds, and how an object's serialized fields are wired.
    public static class Scene
    {
        public const string First = "Login";
        const int MaxDepth = 2;
        static readonly Assembly game = typeof(SingletonTeardown).Assembly;
        static readonly Dictionary<string, Type> types = game.GetTypes().OrderBy(t => t.IsNested).GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());
        public static readonly Type UIPanel = Find("UIPanel");
        static readonly Dictionary<string, List<Type>> scenes = new Dictionary<string, List<Type>>();
        static bool hooked;
        // Scene files of NavigationLoader whose panel class has another name.
        static readonly Dictionary<string, string[]> aliases = new Dictionary<string, string[]> {
            ["MainHUD"] = new[] { "HUD" }, ["HUDMenuPanel"] = new[] { "MenuPanel" }, ["MailboxPanel"] = new[] { "MailPanel" },
            ["FriendsPanel"] = new[] { "FriendPanel" }, ["StorePanel"] = new[] { "StoreFront" },
            ["NavMissionResponsePanel"] = new[] { "MissionResponsePanel" },
            ["SectorMap"] = new[] { "SectorMapPanel", "SectorMapUIPanel", "SectorMapCamera" },
        };
        // Components a scene puts beside a wired one, because the game's code asks the object for them.
        static readonly Dictionary<string, Type[]> extras = new Dictionary<string, Type[]> {
            ["AutoSignInPanel.playBtn"] = new[] { typeof(CanvasGroup) },
            ["AutoSignInPanel.alvatraLogo"] = new[] { typeof(RawImage) },
            ["AutoSignInPanel.startrekLogo"] = new[] { typeof(Image) },
        };

        // Fields a scene leaves empty on most panels (no escape button, no particle camera).
        static readonly HashSet<string> unwired = new HashSet<string> { "UIPanel.EscapeButton", "UIPanel.ParticleCamera" };

        static Type Find(string name) => types.TryGetValue(name, out var t) ? t : null;

        // Decides where each object lives, builds the first scene and builds the others when the game loads them.
        public static void Load()
        {
            Put(First, typeof(EventSystem));
            foreach (var n in new[] { "GameInit", "MasterMixer", "LoadingBarPanel", "AutoSignInPanel", "ErrorPanel" }) Put(First, n);
            foreach (var n in new[] { "SpaceCamera", "BattleShotManager" }) Put("scene", n);   // the space world's scene
            string ui = First;
            var nav = Find("NavigationLoader");
            if (nav != null)
                foreach (var sub in (Array)nav.GetMethod("GetScenes").Invoke(null, null))
                {
                    var file = (string)sub.GetType().GetField("fileName").GetValue(sub);
                    if (ui == First) ui = file;
                    foreach (var path in (string[])sub.GetType().GetField("paths").GetValue(sub))
                    {
                        var name = System.IO.Path.GetFileNameWithoutExtension(path);
                        foreach (var n in aliases.TryGetValue(name, out var a) ? a : new[] { name, name + "Panel" }) Put(file, n);
                    }
                }
            Put("UISectorMap", "SectorMapCamera");
            foreach (var t in types.Values.Where(t => !t.IsAbstract && !t.IsGenericType))
                if (UIPanel != null && UIPanel.IsAssignableFrom(t)) Put(ui, t.Name);
                else if (IsSingleton(t, "DontCreateOnRequest")) Put(First, t.Name);
            if (!hooked) SceneManager.sceneLoaded += (scene, mode) => Build(scene.name);
            hooked = true;
            Build(First);
        }

        static void Put(string scene, string typeName) => Put(scene, Find(typeName));
        static void Put(string scene, Type t)
        {
            if (t == null || !typeof(MonoBehaviour).IsAssignableFrom(t) || scenes.Values.Any(l => l.Contains(t))) return;
            if (!scenes.TryGetValue(scene, out var list)) scenes[scene] = list = new List<Type>();
            list.Add(t);
        }

        static bool IsSingleton(Type t, string policy = null)
        {
            for (var b = t.BaseType; b != null; b = b.BaseType)
                if (b.IsGenericType && b.Name.StartsWith("SingletonMonoBehaviour"))
                    return policy == null || b.GetGenericArguments()[1].Name == policy;
            return false;
        }

        // Makes the scene's objects inactive, wires them, then activates them all (Awake, then Start on the next frame).
        public static void Build(string scene)
        {
            if (!scenes.TryGetValue(scene, out var list)) return;
            var made = new List<GameObject>();
            foreach (var t in list)
            {
                if (Object.FindObjectOfType(t) != null) continue;
                bool panel = UIPanel != null && UIPanel.IsAssignableFrom(t);
                var go = new GameObject(t.Name == "LoadingBarPanel" ? "CanvasLoadingbar" : t.Name);
                go.SetActive(false);
                if (panel || t.Name.EndsWith("Panel"))
                {
                    go.AddComponent<RectTransform>();
                    go.AddComponent<Canvas>();
                    go.AddComponent<CanvasGroup>();
                }
                if (panel) go.transform.SetParent(UIRoot().transform, false);
                Add(go, t, 0, t.Name);
                made.Add(go);
            }
            foreach (var go in made) go.SetActive(true);
        }

        static GameObject UIRoot()
        {
            var root = GameObject.Find("/UIRoot");
            if (root == null)
            {
                root = new GameObject("UIRoot");
                root.AddComponent<RectTransform>();
                root.AddComponent<Canvas>();
            }
            return root;
        }

        // Adds a component (with those it requires) and wires its fields when it is the game's own.
        static Component Add(GameObject go, Type type, int depth, string key)
        {
            foreach (var t in extras.TryGetValue(key, out var e) ? e : Type.EmptyTypes)
                if (go.GetComponent(t) == null) go.AddComponent(t);
            var c = go.GetComponent(type) ?? go.AddComponent(type);
            if (c is ScrollRect scroll && scroll.content == null) scroll.content = (RectTransform)Child(go, "Content").AddComponent(typeof(RectTransform));
            if (type.Assembly == game && depth <= MaxDepth) Wire(c, go, depth);
            return c;
        }

        // Gives each serialized field left empty what a scene would hold: a child with the component, a template
        // for a prefab, a blank asset, an empty string, array or list, a new serializable object.
        static void Wire(object target, GameObject owner, int depth)
        {
            for (var t = target.GetType(); t != null && t.Assembly == game; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
                        || unwired.Contains(t.Name + "." + f.Name)) continue;
                    var v = f.GetValue(target);
                    if (v is Object o ? o != null : v != null) continue;
                    var value = Make(f.FieldType, f.Name, owner, depth, t.Name + "." + f.Name);
                    if (value != null) f.SetValue(target, value);
                }
        }

        static bool IsPart(Type t) => typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject);

        static object Make(Type ft, string name, GameObject owner, int depth, string key)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray)
            {
                var et = ft.GetElementType();
                var arr = Array.CreateInstance(et, IsPart(et) ? 2 : 0);
                for (int i = 0; i < arr.Length; i++) arr.SetValue(Make(et, name + i, owner, depth, key), i);
                return arr;
            }
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (System.Collections.IList)Activator.CreateInstance(ft);
                var et = ft.GetGenericArguments()[0];
                for (int i = 0; IsPart(et) && i < 2; i++) list.Add(Make(et, name + i, owner, depth, key));
                return list;
            }
            bool prefab = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("template", StringComparison.OrdinalIgnoreCase) >= 0;
            if (ft == typeof(GameObject))
                return prefab ? Template(name, NamedComponent(name), depth, key).gameObject : Child(owner, name);
            if (typeof(Component).IsAssignableFrom(ft))
            {
                var ct = Concrete(ft);
                if (ct == null) return null;
                // A panel or singleton is not made twice: the scene points at the one it holds (if any yet).
                if ((UIPanel != null && UIPanel.IsAssignableFrom(ct)) || IsSingleton(ct)) return Object.FindObjectOfType(ct);
                return prefab ? Template(name, ct, depth, key) : Add(Child(owner, name), ct, depth + 1, key);
            }
            if (typeof(Object).IsAssignableFrom(ft))
                return ft.IsAbstract || ft == typeof(Object) ? null : Resources.Load(name, ft);
            if (ft.IsClass && !ft.IsAbstract && (ft.IsSerializable || ft.Namespace == "UnityEngine.Events")
                && ft.Namespace?.StartsWith("System") != true && ft.GetConstructor(Type.EmptyTypes) != null && depth <= MaxDepth + 2)
            {
                var o = Activator.CreateInstance(ft);
                if (ft.Assembly == game) Wire(o, owner, depth + 1);
                return o;
            }
            return null;
        }

        static Type Concrete(Type t)
        {
            if (!t.IsAbstract) return t;
            if (t == typeof(TMP_Text)) return typeof(TextMeshProUGUI);
            if (t == typeof(Graphic) || t == typeof(MaskableGraphic)) return typeof(Image);
            return t.Assembly.GetTypes().FirstOrDefault(s => s.IsSubclassOf(t) && !s.IsAbstract);
        }

        // A game component named after a prefab field (mailItemPrefab -> MailItemPrefab, crewCardPrefab -> CrewCard).
        static Type NamedComponent(string field)
        {
            var upper = char.ToUpperInvariant(field[0]) + field.Substring(1);
            foreach (var n in new[] { upper, upper.Replace("Prefab", "").Replace("Template", "") })
                if (Find(n) is Type t && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract) return t;
            return null;
        }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        // A prefab: an object outside the scene (an asset) that Instantiate copies.
        static Component Template(string name, Type type, int depth, string key)
        {
            var go = (GameObject)Resources.Load(name, typeof(GameObject));
            go.AddComponent<RectTransform>();
            return type == null ? go.transform : Add(go, type, depth + 1, key);
        }
    }

    // The console commands, run on the main thread between frames; each returns how long to run frames before the next.
    public static class Commands
    {
        public static float Run(string line)
        {
            var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return 0;
            switch (parts[0])
            {
                case "screen": Screen(); return 0;
                case "wait": return float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
                case "quit": Application.Quit(); return 0;
                case "click": Get<Button>(parts)?.OnPointerClick(new PointerEventData(EventSystem.current)); return 0;
                case "toggle": { var t = Get<Toggle>(parts); if (t != null) t.isOn = !t.isOn; return 0; }
                case "type":
                {
                    var input = Get<InputField>(parts);
                    if (input == null) return 0;
                    input.ActivateInputField();
                    input.text = parts.Length > 2 ? parts[2] : "";
                    input.DeactivateInputField();
                    return 0;
                }
            }
            Out("commands: screen | click PATH | type PATH TEXT | toggle PATH | wait SECONDS | quit");
            return 0;
        }

        static void Out(string s) => Console.WriteLine("> " + s);

        static IEnumerable<Component> Entered() => Scene.UIPanel == null ? Enumerable.Empty<Component>() :
            Object.FindObjectsOfType(Scene.UIPanel).Cast<Component>().Where(p => (bool)Scene.UIPanel.GetProperty("Entered").GetValue(p));

        // Every object showing in an entered panel (active, not faded out by a CanvasGroup), with its path.
        static IEnumerable<(string path, GameObject go)> Showing() => Entered().SelectMany(Showing);

        static IEnumerable<(string path, GameObject go)> Showing(Component panel)
        {
            foreach (var (path, go) in Tree(panel.transform, panel.name))
            {
                bool hidden = false;
                for (var t = go.transform; t != null && !hidden; t = t == panel.transform ? null : t.parent)
                    hidden = t.GetComponents<CanvasGroup>().Any(g => g.enabled && g.alpha <= 0f);
                if (go.activeInHierarchy && !hidden) yield return (path, go);
            }
        }

        static IEnumerable<(string, GameObject)> Tree(Transform t, string path)
        {
            yield return (path, t.gameObject);
            foreach (Transform c in t)
                foreach (var x in Tree(c, path + "/" + c.name)) yield return x;
        }

        static void Screen()
        {
            foreach (var panel in Entered())
            {
                Out("panel " + panel.name);
                foreach (var (path, go) in Showing(panel))
                    foreach (var c in go.GetComponents<Component>())
                        switch (c)
                        {
                            case TMP_Text t: Out("  text   " + path + " = \"" + t.text + "\""); break;
                            case Text t: Out("  text   " + path + " = \"" + t.text + "\""); break;
                            case Button b: Out("  button " + path + (b.interactable ? "" : " (disabled)")); break;
                            case Toggle t: Out("  toggle " + path + " = " + (t.isOn ? "on" : "off")); break;
                            case Slider s: Out("  slider " + path + " = " + s.value); break;
                            case InputField i: Out("  input  " + path + " = \"" + i.text + "\""); break;
                        }
            }
        }

        // The showing component at PATH (a path printed by screen, or a unique ending of one).
        static T Get<T>(string[] parts) where T : Component
        {
            if (parts.Length < 2) { Out("missing PATH"); return null; }
            var path = parts[1];
            var found = Showing().Where(x => x.go.GetComponent<T>() != null).ToList();
            var exact = found.Where(x => x.path == path).ToList();
            var hits = exact.Count > 0 ? exact : found.Where(x => x.path.EndsWith("/" + path)).ToList();
            if (hits.Count != 1) { Out((hits.Count == 0 ? "no " : "several ") + typeof(T).Name + " at " + path); return null; }
            return hits[0].go.GetComponent<T>();
        }
    }
}
