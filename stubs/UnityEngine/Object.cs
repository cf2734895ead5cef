// Stands in for Unity's UnityEngine.Object (placeholder until the engine stand-in lands).
namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
    }
}
