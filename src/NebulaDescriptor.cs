/*
 * Builds the space background from a Data description. If exactly six cube textures are set, it
 * makes a six-sided skybox material. Otherwise it spawns one prefab child per nebula entry and one
 * dust child per dust entry, each with its own material copy. It then starts coroutines that wait
 * for a SpaceCamera and push the fog and background colour to it. Every material and generated
 * texture it creates is recorded in generatedData and destroyed at the next Apply or in OnDestroy.
 * Awake publishes the static instance, which GasGiantDescriptor reads for the fog colour. Start
 * runs Apply only in play mode.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

#pragma warning disable 0414
[ExecuteInEditMode]
public class NebulaDescriptor : MonoBehaviour
{
    /// <summary>
    /// Set by each Awake, so the most recently awakened descriptor wins; the field is not cleared
    /// on destroy.
    /// </summary>
    public static NebulaDescriptor instance;

    [Serializable]
    public class Entry
    {
        public Texture2D texture;
        public TextureOrGrad secondaryGrad;
        public Vector2 brightness;
        public float speed;
        public float distortion;
        public Vector4 offsetScale;
        public Vector3 rotation;

        public void Clear() { texture = null; }
    }
    [Serializable]
    public class DustEntry
    {
        public Texture2D texture;
        public float brightness;
        public float alpha;
        public float invert = 1f;
        public Vector4 offsetScale;
        public Vector3 rotation;
        public void Clear() { texture = null; }
    }
    [Serializable]
    public class Data
    {
        public TextureOrGrad main;
        public Color fogColor;
        [Range(0, 1)]
        public float fogAlpha;
        public Color dustColor;
        public Color mistColor;
        [Range(0,1)]
        public float mistAlpha = 0.28f;
        public Color backgroundColor = Color.black;
        [Range(60, 300)]
        public float fogStartDistance = 80f;

        public Entry[] entries = new Entry[0];
        public DustEntry[] dusts = new DustEntry[0];

        public void Clear()
        {
            // Only entries is checked: when it is non-null, dusts and every array element are
            // dereferenced without checks. A second Clear returns here because the arrays were
            // nulled.
            if (entries == null) return;
            for (int i = 0; i < entries.Length; ++i)
            {
                entries[i].Clear();
            }
            for (int i = 0; i < dusts.Length; ++i)
            {
                dusts[i].Clear();
            }
            entries = null;
            dusts = null;
        }
    }

    public Texture2D[] cubeTextures;
    public GameObject prefab;

    public Data data = new Data();


    /// <summary>
    /// Objects this component created and owns; ClearGeneratedData destroys them.
    /// </summary>
    private List<UnityEngine.Object> generatedData = new List<UnityEngine.Object>();

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        ClearGeneratedData();
        if ( data != null )
        {
            data.Clear();
            data = null;
        }
        cubeTextures = null;
    }

    private void ClearGeneratedData()
    {
        for (int i = 0; i < generatedData.Count; ++i)
        {
            if ( generatedData[i] != null )
            {
                // DestroyImmediate is used because Destroy is not allowed in edit mode, where this
                // ExecuteInEditMode component also runs.
                DestroyImmediate(generatedData[i] );
            }
        }
        generatedData.Clear();
    }

    void Start()
    {
        // In edit mode nothing is built on start; Apply has to be called directly.
        if (Application.isPlaying) Apply();
    }

    IEnumerator SetCameraToSkybox()
    {
        // Yields one frame at a time until a SpaceCamera exists, so the skybox or fog is applied
        // even if the camera is created later.
        while (!SpaceCamera.exists)
        {
            yield return null;
        }
        SpaceCamera.instance.cam.clearFlags = CameraClearFlags.Skybox;
    }

    IEnumerator SetFog()
    {
        while (!SpaceCamera.exists)
        {
            yield return null;
        }

        AlphaSortedGlobalFog fog = SpaceCamera.instance.GetComponent<AlphaSortedGlobalFog>();
        if (fog != null)
        {
            fog.startDistance = data.fogStartDistance;
            fog.globalDensity = Mathf.Lerp(GeneratorRange.Nebula.fogDensityMinMax.x, GeneratorRange.Nebula.fogDensityMinMax.y, data.fogAlpha);
            fog.clearColor = data.fogColor;
        }
        SpaceCamera.instance.cam.backgroundColor = data.backgroundColor;
    }

	public void Apply()
    {
        // Destroying the previous run's objects first keeps repeated Apply calls from piling up
        // materials and textures.
        ClearGeneratedData();

		// Removes the nebula and dust objects spawned by a previous Apply.
		transform.ClearChildren();

        Texture2D mainTexture = null;
        if (data == null)
        {
            Debug.LogError("data is null!");
            return;
        }
        else
        {
            mainTexture = data.main.Get();
            // A null texture on the TextureOrGrad is taken to mean Get produced a new texture,
            // which this component then owns and must destroy.
            if (data.main.texture == null)
            {
                generatedData.Add(mainTexture);
            }
        }
		Color mistColor = data.mistColor;
		// The mist alpha replaces the colour's own alpha before the value is published as a global
		// shader colour.
		mistColor.a = data.mistAlpha;
		Shader.SetGlobalColor("_gMistColor", mistColor);


		transform.ClearChildren();

		// The textures are assigned in order left, right, down, up, front, back. When this branch
		// is taken, the entries and dusts are ignored entirely.
		if (cubeTextures != null && cubeTextures.Length == 6)
        {
            var skybox = new Material(Shader.Find("Skybox/6 Sided"));
            skybox.SetTexture("_LeftTex", cubeTextures[0]);
            skybox.SetTexture("_RightTex", cubeTextures[1]);
            skybox.SetTexture("_DownTex", cubeTextures[2]);
            skybox.SetTexture("_UpTex", cubeTextures[3]);
            skybox.SetTexture("_FrontTex", cubeTextures[4]);
            skybox.SetTexture("_BackTex", cubeTextures[5]);
            RenderSettings.skybox = skybox;
            generatedData.Add(skybox);

            StartCoroutine(SetCameraToSkybox());
            StartCoroutine(SetFog());
        }
        else if (data.dusts != null && data.entries != null)
        {
            for (int i = 0; i < data.entries.Length; ++i)
            {
                var obj = (GameObject)Instantiate(prefab);
                obj.layer = 16;
                var rend = obj.GetComponent<Renderer>();

                obj.transform.parent = transform;
                obj.transform.localPosition = Vector3.zero;

                // Copying the prefab's shared material keeps per-entry values from changing the
                // shared asset for every instance.
                var mat = new Material(rend.sharedMaterial);
                mat.SetTexture("_nebulatexture", data.entries[i].texture);
                generatedData.Add(mat);

                rend.sharedMaterial = mat;
                rend.sharedMaterial.SetFloat("_alphaR", data.entries[i].brightness.x);
                rend.sharedMaterial.SetFloat("_alphaG", data.entries[i].brightness.y);
                rend.sharedMaterial.SetFloat("_speed", data.entries[i].speed);
                rend.sharedMaterial.SetFloat("_distortion", data.entries[i].distortion);
				// Every nebula entry gets the same main gradient on its red channel; only the
				// green gradient differs per entry.
				rend.sharedMaterial.SetTexture("_gradientR", mainTexture);

                var grad = data.entries[i].secondaryGrad;
                var gradTexture = grad.Get();
                rend.sharedMaterial.SetTexture("_gradientG", gradTexture);
                // This follows the same ownership rule as the main gradient: only textures
                // produced from a gradient are destroyed later.
                if (grad.texture == null)
                {
                    generatedData.Add(gradTexture);
                }

                rend.sharedMaterial.SetVector("_offsetG",
                    new Vector4(data.entries[i].offsetScale.x,
                    data.entries[i].offsetScale.y, 
                    data.entries[i].offsetScale.z,
                    data.entries[i].offsetScale.w));
                obj.transform.eulerAngles = data.entries[i].rotation;
            }

            for (int i = 0; i < data.dusts.Length; ++i)
            {
                // Loaded from Resources on each iteration and named with its index, for example
                // Dust0 and then Dust1.
                var obj = Instantiate(Resources.Load("Space/dust/Dust")) as GameObject;
                obj.name = "Dust" + i.ToString();
                var rend = (Renderer)obj.GetComponent<Renderer>();
                obj.transform.parent = transform;
                obj.transform.localPosition = Vector3.zero;

                var mat = new Material(rend.sharedMaterial);
                generatedData.Add(mat);
                mat.SetTexture("_texture", data.dusts[i].texture);

                rend.sharedMaterial = mat;
                rend.sharedMaterial.SetFloat("_brightness", data.dusts[i].brightness);
                rend.sharedMaterial.SetFloat("_alpha", data.dusts[i].alpha);
                rend.sharedMaterial.SetFloat("_invert", data.dusts[i].invert);
                rend.sharedMaterial.SetColor("_color", data.dustColor);

                rend.sharedMaterial.SetVector("_offset", 
                    new Vector4( data.dusts[i].offsetScale.x, data.dusts[i].offsetScale.y,
                            data.dusts[i].offsetScale.z, data.dusts[i].offsetScale.w));
                obj.transform.eulerAngles = data.dusts[i].rotation;
            }

            // Fog is applied in both branches, but here without switching the camera to skybox
            // clearing.
            StartCoroutine(SetFog());
        }
	}
}
