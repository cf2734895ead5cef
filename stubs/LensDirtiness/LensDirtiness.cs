// Stand-in for the Lens Dirtiness image effect (see README): a camera component that keeps the settings the game sets; nothing is drawn.
using UnityEngine;

public class LensDirtiness : MonoBehaviour
{
    public int Iterations = 4;
    public float Dirtiness = 1f;
    public float BloomIntensity = 1f;
    public float threshold = 0.5f;
}
