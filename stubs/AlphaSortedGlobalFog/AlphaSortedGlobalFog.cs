// Stand-in for the alpha-sorted global fog image effect (see README): a camera component that keeps the settings the game sets; nothing is drawn.
using UnityEngine;

public class AlphaSortedGlobalFog : MonoBehaviour
{
    public float startDistance;
    public float globalDensity = 1f;
    public Color clearColor = Color.black;
}
