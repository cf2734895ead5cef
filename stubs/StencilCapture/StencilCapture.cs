// Stand-in for the stencil capture image effect (see README): a camera component the game turns on and off; nothing is drawn.
using UnityEngine;

public class StencilCapture : MonoBehaviour { }
