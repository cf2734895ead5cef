/*
 * Stands in for the world camera while a full-screen UI covers the world: the world camera stops
 * and this one only clears to the world's background colour.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class PauseCamera : MonoBehaviour
{
    public void UICoversWorld(Camera worldCam, bool covered)
    {
        Camera cam = GetComponent<Camera>();
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.backgroundColor = worldCam.backgroundColor;
        cam.cullingMask = 0;
        cam.enabled = covered;
    }
}
