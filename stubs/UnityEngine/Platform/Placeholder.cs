// Stand-in only: blank engine assets for the asset system (Resources and asset bundles), see README.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Placeholder
    {
        static readonly ConcurrentDictionary<string, Type> typesByName = new ConcurrentDictionary<string, Type>();

        // Set by the player (stubs/Host), which knows the game's prefabs from its code: the type an asset of this
        // name stands for when no type has its name, and the wiring of a game component on a loaded prefab (or on
        // a copy of one), called as the component is added, before its Awake.
        internal static Func<string, Type> Named;
        internal static Action<Component> Loaded;
        // Set by the player: the parts of a loaded prefab that holds no game component, by its name.
        internal static Action<GameObject> Made;

        // A blank asset of the asked type named after the path's last part. An asked GameObject (or any
        // Object) carries the game's component of that name where one exists; a type of that name that is not
        // a component (e.g. AssetBundleManifest) is made itself when it fits the asked type.
        public static Object Create(Type type, string path)
        {
            var name = path.Substring(path.LastIndexOf('/') + 1);
            int dot = name.LastIndexOf('.');
            if (dot > 0) name = name.Substring(0, dot);
            var named = FindType(name) ?? Named?.Invoke(name);
            bool general = type == typeof(Object) || type == typeof(GameObject);
            if (named != null && !typeof(Component).IsAssignableFrom(named) && type.IsAssignableFrom(named))
                return New(named, name);
            if (general || typeof(Component).IsAssignableFrom(type))
            {
                var go = GameObject.CreateAsset(name);
                go.loaded = true;
                if (named == null) Made?.Invoke(go);
                if (named != null && typeof(Component).IsAssignableFrom(named) && !typeof(Transform).IsAssignableFrom(named)
                    && (general || type.IsAssignableFrom(named)))
                    go.AddComponent(named);
                if (general) return go;
                return go.GetComponent(type) ?? go.AddComponent(type);
            }
            return New(type, name);
        }

        static Object New(Type type, string name)
        {
            Object o;
            if (typeof(ScriptableObject).IsAssignableFrom(type)) o = ScriptableObject.CreateInstance(type);
            else if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                o = (Object)Activator.CreateInstance(type, true);
            else o = (Object)RuntimeHelpers.GetUninitializedObject(type);
            o.name = name;
            return o;
        }

        // The engine object type of this simple name in the loaded assemblies (the game's first), if any.
        static Type FindType(string name) => typesByName.GetOrAdd(name, n =>
            AppDomain.CurrentDomain.GetAssemblies()
                .OrderBy(a => a == typeof(Object).Assembly ? 1 : 0)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => t.Name == n && typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition));
    }
}
