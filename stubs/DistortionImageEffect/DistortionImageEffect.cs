// Stand-in for the distortion image effect (see README): a camera component the game turns on and off; nothing is drawn.
using UnityEngine;

public class DistortionImageEffect : MonoBehaviour { }
