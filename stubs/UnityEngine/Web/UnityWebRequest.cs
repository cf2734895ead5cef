// Stand-in for Unity's UnityEngine.Networking namespace (see README): src/ only imports it; its requests go through WWW.
namespace UnityEngine.Networking
{
    public class UnityWebRequest { }
}
