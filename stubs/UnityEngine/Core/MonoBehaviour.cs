// Stand-in for Unity's UnityEngine.MonoBehaviour (see README): script base with coroutines; EngineLoop sends its messages.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        // Message state kept by EngineLoop.
        internal bool awoken, onEnableCalled, started;

        /// <summary>
        /// Creating a script with new gives no warning in this stub, unlike Unity, which warns that
        /// scripts must be added with AddComponent.
        /// </summary>
        public MonoBehaviour() { }

        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName)
        {
            var m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return EngineLoop.StartCoroutine(this, (IEnumerator)m.Invoke(this, null), methodName);
        }

        public void StopCoroutine(Coroutine routine) => EngineLoop.StopCoroutines(this, c => c == routine);
        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutines(this, c => c.root == routine);
        public void StopCoroutine(string methodName) => EngineLoop.StopCoroutines(this, c => c.methodName == methodName);
        public void StopAllCoroutines() => EngineLoop.StopCoroutines(this, c => true);

        public static void print(object message) => Debug.Log(message);
    }

    // Stand-in for Unity's UnityEngine.ScriptableObject (see README).
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(System.Type type)
        {
            var o = (ScriptableObject)System.Activator.CreateInstance(type, true);
            o.name = "";
            return o;
        }
    }
}
