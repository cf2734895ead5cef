// Stand-in for Unity's UnityEngine.Object (see README): base of engine objects, destruction and copying.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int sNextId;
        readonly int instanceId = ++sNextId;
        string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public int GetInstanceID() => instanceId;

        public override string ToString() => IsAlive(this) ? name + " (" + GetType().FullName + ")" : "null";
        public override bool Equals(object o) => ReferenceEquals(this, o) || (o == null && !IsAlive(this));
        public override int GetHashCode() => instanceId;

        internal static bool IsAlive(Object o) => (object)o != null && !o.destroyed;

        public static implicit operator bool(Object o) => IsAlive(o);
        public static bool operator ==(Object a, Object b)
        {
            bool aliveA = IsAlive(a), aliveB = IsAlive(b);
            if (!aliveA || !aliveB) return !aliveA && !aliveB;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        // Destroy happens at the end of the current frame (or after t seconds); the object is ==null from then on.
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsAlive(obj)) EngineLoop.ScheduleDestroy(obj, t);
        }
        public static void DestroyObject(Object obj) => Destroy(obj, 0f);
        public static void DestroyObject(Object obj, float t) => Destroy(obj, t);
        public static void DestroyImmediate(Object obj) => DestroyNow(obj);
        /// <summary>
        /// The flag is ignored here; Unity refuses to destroy an asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => DestroyNow(obj);

        internal static void DestroyNow(Object obj)
        {
            if (!IsAlive(obj)) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else obj.destroyed = true;
        }

        // The object (with all under it, while it is a root) outlives a Single scene load.
        public static void DontDestroyOnLoad(Object target)
        {
            // A child object is marked without a warning here, unlike Unity, which warns that this
            // only works for root GameObjects or components on them.
            if (target is GameObject go) go.kept = true;
            else if (target is Component c) c.gameObject.kept = true;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => FindAll(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindAll(typeof(T)).Cast<T>().ToArray();
        // An array of the asked type, as Unity's (so `as Animation[]` holds).
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = FindAll(type).ToArray();
            var array = Array.CreateInstance(type, found.Length);
            found.CopyTo(array, 0);
            return (Object[])array;
        }

        // Active scene objects only, as Unity does.
        static IEnumerable<Object> FindAll(Type type)
        {
            foreach (var go in EngineLoop.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.components.ToArray())
                    if (type.IsInstanceOfType(c)) yield return c;
            }
        }

        public static Object Instantiate(Object original) => Clone(original, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null);

        static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                new Cloner(new Dictionary<object, object>()).CopyFields(original, copy);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var srcGo = original is Component comp ? comp.gameObject : (GameObject)original;
            var map = new Dictionary<object, object>();
            var root = GameObject.CopyTree(srcGo, map);
            var cloner = new Cloner(map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c) cloner.CopyFields(c, pair.Value);
            root.name = srcGo.name + "(Clone)";
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            root.EnterScene();
            return (Object)map[original];
        }

        // Copies field values the way Unity's serialised copy does: engine objects inside the copied
        // hierarchy are remapped to their copies, lists and arrays and [Serializable] classes are copied,
        // delegates keep what the new instance's constructor made, other objects are shared unless the
        // constructor made its own.
        internal sealed class Cloner
        {
            readonly Dictionary<object, object> map;
            public Cloner(Dictionary<object, object> map) { this.map = map; }

            static bool IsEngineCore(Type t) =>
                t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(GameObject) || t == typeof(ScriptableObject);

            public void CopyFields(object from, object to, int depth = 0)
            {
                for (var t = from.GetType(); t != null && !IsEngineCore(t) && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object fresh = f.GetValue(to);
                        f.SetValue(to, CopyValue(f.GetValue(from), fresh, depth));
                    }
            }

            object CopyValue(object v, object fresh, int depth)
            {
                if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
                if (v is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
                if (v.GetType().IsValueType) return v;
                // Past depth 7, a nested class, array, list or other object is not copied, and the
                // field keeps what the new instance's constructor made; Unity's own serialisation
                // depth limit is ten levels.
                if (v is Delegate || depth > 7) return fresh;
                if (v is Array arr)
                {
                    var copy = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                    for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), null, depth + 1), i);
                    return copy;
                }
                var type = v.GetType();
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (var e in (IList)v) list.Add(CopyValue(e, null, depth + 1));
                    return list;
                }
                if (type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    var copy = Activator.CreateInstance(type, true);
                    CopyFields(v, copy, depth + 1);
                    return copy;
                }
                return fresh ?? v;
            }
        }
    }
}
