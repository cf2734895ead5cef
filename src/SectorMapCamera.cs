using System;
using TalreRia;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Single camera to render the entire map.
/// </summary>
[RequireComponent(typeof(Camera))]
public class SectorMapCamera : SingletonMonoBehaviour<SectorMapCamera,DontCreateOnRequest>
{
    public Camera cam { get; private set; }

    public override void Awake()
    {
        base.Awake();
        cam = GetComponent<Camera>();
    }
}
