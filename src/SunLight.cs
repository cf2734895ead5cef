/*
 * The system's sun: its light, and the ambient colours that planets and rings are shaded with.
 */
using UnityEngine;

public class SunLight : SingletonMonoBehaviour<SunLight, DontCreateOnRequest>
{
    protected override bool IsDontDestroyOnLoad() { return false; }

    public Light mLight;
    public Color ambientColor = Color.black;
    public Color planetAmbient = Color.black;

    public override void Awake()
    {
        base.Awake();
        if (mLight == null) mLight = gameObject.FindOrCreate<Light>();
    }

    void Update()
    {
        Shader.SetGlobalColor("_gAmbientColor", ambientColor);
        Shader.SetGlobalColor("_gPlanetAmbient", planetAmbient);
    }
}
