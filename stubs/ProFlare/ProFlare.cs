// Stand-in for the ProFlare lens flare plug-in (see README): flare components that keep the settings the game sets; nothing is drawn.
using UnityEngine;

public class ProFlare : MonoBehaviour
{
    public float GlobalScale = 100f;
}

public class ProFlareBatch : MonoBehaviour
{
    // Rebuilds the batched flare mesh in the plug-in; here there is no mesh to build.
    public void ForceRefresh() { }
}
