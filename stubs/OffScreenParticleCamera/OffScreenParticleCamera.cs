// Stand-in for the off-screen particle camera effect (see README): a camera component that keeps the settings the game sets; nothing is drawn.
using UnityEngine;

public class OffScreenParticleCamera : MonoBehaviour
{
    public int factor = 2;
}
