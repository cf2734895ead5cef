// Stand-in for Unity's UnityEngine.GameObject (see README): components, activity, hierarchy search.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformInternal;
        bool activeSelfValue = true;
        // Prefab-like objects (from Resources or asset bundles, or copies being built) are not in the scene:
        // their components get no messages until a copy of them enters the scene.
        internal bool isAsset;
        // Made by the asset system (a loaded prefab), or a copy of one: components added to it go to Placeholder.Loaded.
        internal bool loaded;
        // Kept across a Single scene load (Object.DontDestroyOnLoad).
        internal bool kept;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            transformInternal = new Transform();
            transformInternal.Attach(this);
            this.components.Add(transformInternal);
            if (!asset) EngineLoop.Register(this);
        }

        // An asset placeholder, e.g. a prefab loaded by name.
        internal static GameObject CreateAsset(string name) => new GameObject(name, true);

        public Transform transform => transformInternal;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is accepted here, while Unity reports an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag, while Unity throws for a tag that is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string t) => tag == t;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeSelfValue && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool inScene => !transform.root.gameObject.isAsset;
        internal bool isLive => inScene && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (value == activeSelfValue || destroyed) return;
            bool before = isLive;
            activeSelfValue = value;
            if (isLive != before) HierarchyActivityChanged(before);
        }

        // Calls Awake/OnEnable or OnDisable down the hierarchy after its live state flipped.
        internal void HierarchyActivityChanged(bool wasLive)
        {
            if (wasLive) EngineLoop.DeactivateTree(this);
            else EngineLoop.ActivateTree(this);
        }

        internal void EnterScene()
        {
            isAsset = false;
            foreach (var t in transform.SelfAndDescendants()) EngineLoop.Register(t.gameObject);
            if (isLive) EngineLoop.ActivateTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == transformInternal.GetType()) return transformInternal;
                var replacement = (Transform)Activator.CreateInstance(type, true);
                transformInternal.ReplaceWith(replacement);
                components[0] = replacement;
                transformInternal = replacement;
                return replacement;
            }
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var required in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (required != null && GetComponent(required) == null) AddComponent(required);
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            if (transform.SelfAndAncestors().Any(t => t.gameObject.loaded)) Placeholder.Loaded?.Invoke(c);
            if (isLive) EngineLoop.ComponentAdded(c);
            return c;
        }

        internal void RemoveComponent(Component c)
        {
            if (c.destroyed) return;
            EngineLoop.ComponentRemoving(c);
            components.Remove(c);
            c.destroyed = true;
        }

        internal void DestroyTree()
        {
            if (destroyed) return;
            if (isLive) EngineLoop.DeactivateTree(this);
            foreach (var t in transform.SelfAndDescendants().Reverse().ToArray())
            {
                var go = t.gameObject;
                foreach (var c in go.components.ToArray())
                    if (!(c is Transform)) { EngineLoop.ComponentRemoving(c); go.components.Remove(c); c.destroyed = true; }
            }
            transform.Detach();
            foreach (var t in transform.SelfAndDescendants().ToArray()) { t.gameObject.destroyed = true; t.destroyed = true; EngineLoop.Unregister(t.gameObject); }
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public Component GetComponent(string type) => components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) =>
            InTree(includeInactive).SelectMany(g => g.GetComponents(type)).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => InTree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

        public T GetComponentInParent<T>() => GetComponentsInParent<T>(false).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive) =>
            transform.SelfAndAncestors().Select(t => t.gameObject).Where(g => includeInactive || g.activeInHierarchy)
                .SelectMany(g => g.GetComponents<T>()).ToArray();

        IEnumerable<GameObject> InTree(bool includeInactive) =>
            transform.SelfAndDescendants().Select(t => t.gameObject).Where(g => includeInactive || g.activeInHierarchy);

        // Finds an active object by name, or by path ("a/b", "/root/child") through the hierarchy.
        public static GameObject Find(string name)
        {
            bool rooted = name.StartsWith("/");
            var parts = name.Trim('/').Split('/');
            foreach (var go in EngineLoop.SceneObjects())
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                var t = go.transform;
                int i = parts.Length - 1;
                while (i > 0 && t.parent != null && t.parent.name == parts[i - 1]) { t = t.parent; i--; }
                if (i == 0 && (!rooted || t.parent == null)) return go;
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array here, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            EngineLoop.SceneObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

        // Copies the hierarchy under src as assets (no messages yet), recording old -> new for objects and components.
        internal static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var copy = new GameObject(src.name, true) { layer = src.layer, tag = src.tag, activeSelfValue = src.activeSelfValue, loaded = src.loaded };
            map[src] = copy;
            if (src.transform.GetType() != typeof(Transform)) copy.AddComponent(src.transform.GetType());
            copy.transform.CopyLocalFrom(src.transform);
            map[src.transform] = copy.transform;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.Attach(copy);
                if (c is Behaviour b) ((Behaviour)cc).SetEnabledQuiet(b.enabled);
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in src.transform)
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }
    }
}
