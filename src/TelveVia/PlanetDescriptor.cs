/*
 * Holds the look of one procedural planet and turns it into a material. Apply() first destroys
 * everything generated earlier. It then builds a new material, whose shader depends on whether a
 * baked texture is set and on the current shader quality, and assigns it to the high, med and low
 * meshes under meshRoot. Apply(Material) then pushes the data in as shader properties, hands cloud
 * and atmosphere settings to child Clouds and Atmosphere components, and rebuilds the asteroid and
 * ring children. Textures and materials created here are tracked in one list and destroyed on the
 * next Apply or when the component is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TelveVia
{
  [ExecuteInEditMode]
  public class PlanetDescriptor : MonoBehaviour
  {
    /// <summary>
    /// Must have children named high, med and low that carry renderers; ApplyMaterialToMeshes gives
    /// up otherwise.
    /// </summary>
    public LODGroup meshRoot;
    public Shader highShader;
    public Shader mediumShader;
    public Shader bakedShader;

    Material myMat;
    /// <summary>
    /// When set, the planet uses bakedShader and this texture instead of the layered surface
    /// inputs.
    /// </summary>
    public Texture2D bakedTex;

    [System.Serializable]
    public class Data
    {
      public Texture2D SurfaceTop;
      public Texture2D SurfaceFront;
      public Texture2D SurfaceSide;
      public Texture2D CloudTex1;
      public Texture2D CloudTex2;
      public Texture2D TechTex;
      [Range(0f, 1f)]
      public float WaterHeight;
      [Range(0f, 1f)]
      public float TechHeight;
      public float TechTiling = 3f;
      public float AtmosphereHeight;
      public float CloudSpeed;
      public float CloudTiling = 1f;
      public float CloudDensity;

      public float PlanetRotationSpeed = 0.2f;

      public TextureOrGrad SurfaceGradient;
      public Color NightLightColor;
      public Color OverlayColor;
      public float DayLightEmissive;

      public Vector2 TopOffset = Vector2.one;
      public Vector2 FrontOffset = Vector2.one;
      public Vector2 SideOffset = Vector2.one;

      public Vector3 SurfaceScales = Vector3.one;

      public Color WaterDiffuse;
      public Color WaterSpecular;
      public Color ShorelineColor;
      public float WaterEmissive;

      public Color AtmosphereNear;
      public Color AtmosphereFar;

      public Color CloudColor = Color.white;

      public Gradient Lighting;
      public Gradient DensityColor;
      public Gradient TwilightColor;

      public AsteroidDescriptor AsteroidDesc;
      public RingDescriptor RingDesc;
    }

    public Data data = new Data();


    /// <summary>
    /// Owns every texture and material this component creates, so that Cleanup can destroy them.
    /// </summary>
    List<Object> generatedObjects = new List<Object>();

    void OnDestroy()
    {
      Cleanup();
    }

    void Cleanup()
    {
      for (int i = 0; i < generatedObjects.Count; ++i)
      {
        if (generatedObjects[i] != null)
          DestroyImmediate(generatedObjects[i]);
      }
      generatedObjects.Clear();
    }

    public void Apply(Material m)
    {
      if (bakedTex == null)
      {
        if (data.SurfaceGradient.texture == null)
        {
          // The generated gradient texture is added to generatedObjects so that the next Cleanup
          // destroys it.
          var tex = GradientUtl.GradientToTexture(data.SurfaceGradient.gradient, 128);
          generatedObjects.Add(tex);
          m.SetTexture("_gradient", tex);
        }
        else
        {
          m.SetTexture("_gradient", data.SurfaceGradient.texture);
        }
        m.SetTexture("_top_normheight", data.SurfaceTop);
        m.SetTexture("_front_normheight", data.SurfaceFront);
        m.SetTexture("_side_normheight", data.SurfaceSide);

        m.SetTextureOffset("_top_normheight", data.TopOffset);
        m.SetTextureScale("_top_normheight", data.SurfaceScales.xx());
        m.SetTextureOffset("_front_normheight", data.FrontOffset);
        m.SetTextureScale("_front_normheight", data.SurfaceScales.yy());
        m.SetTextureOffset("_side_normheight", data.SideOffset);
        m.SetTextureScale("_side_normheight", data.SurfaceScales.zz());

        m.SetFloat("_water_height", data.WaterHeight);

        m.SetTexture("_overlay_tex", data.TechTex);
        m.SetTextureScale("_overlay_tex", new Vector2(data.TechTiling, data.TechTiling));

        float maxHeight = 0.0f;
        if (data.TechHeight > 0.0f)
        {
          // TechHeight is a fraction of the range above the water line: water 0.3 and tech 0.5
          // give 0.3 + 0.5 * 0.7 = 0.65, and a TechHeight of 0 leaves the result at 0.
          maxHeight = data.WaterHeight + data.TechHeight * (1.0f - data.WaterHeight);
        }

        m.SetFloat("_overlay_max_height", maxHeight);
      }
      else
      {
        m.SetTexture("_diffuse_tex", bakedTex);
        // True for the listed formats, which all carry an alpha channel; _emissive_mult is 1 for
        // these and 0 for any other format.
        bool hdr = bakedTex.format == TextureFormat.ARGB32 ||
                  bakedTex.format == TextureFormat.ARGB4444 ||
                  bakedTex.format == TextureFormat.ATC_RGBA8 ||
                  bakedTex.format == TextureFormat.ETC2_RGBA8 ||
                  bakedTex.format == TextureFormat.BGRA32 ||
                  bakedTex.format == TextureFormat.DXT5 ||
                  bakedTex.format == TextureFormat.PVRTC_RGBA2 ||
                  bakedTex.format == TextureFormat.PVRTC_RGBA4 ||
                  bakedTex.format == TextureFormat.RGBA4444;
        m.SetFloat("_emissive_mult", hdr ? 1.0f : 0.0f);
      }

      // The far atmosphere colour keeps the saturation and brightness of AtmosphereFar but takes
      // its hue from the nebula fog colour, so NebulaDescriptor.instance must exist before Apply
      // runs.
      NebulaDescriptor nebula = NebulaDescriptor.instance;
      HSBColor fogHSB = new HSBColor(nebula.data.fogColor);
      HSBColor cloudHSB = new HSBColor(data.AtmosphereFar);
      cloudHSB.h = fogHSB.h;
      Color fogColor = cloudHSB.ToColor();

      m.SetColor("_night_light_color", data.NightLightColor);
      m.SetFloat("_day_light_emis", data.DayLightEmissive);

      m.SetColor("_water_color", data.WaterDiffuse);
      m.SetColor("_water_spec", data.WaterSpecular);
      m.SetFloat("_water_emissive", data.WaterEmissive);
      m.SetColor("_shoreline_color", data.ShorelineColor);

      m.SetColor("_atmosphere_near", data.AtmosphereNear);
      m.SetColor("_atmosphere_far", fogColor);

      m.SetColor("_overlay_tint", data.OverlayColor);

      Clouds c = GetComponentInChildren<Clouds>();
      if (c != null)
      {
        // Cloud speed adds 30 times the planet rotation speed, so with CloudSpeed 1 and rotation
        // 0.2 the clouds get 7.
        c.Setup(
          data.AtmosphereHeight, data.CloudDensity,
          data.CloudTex1, data.CloudTex2,
          data.CloudSpeed + data.PlanetRotationSpeed * 30f,
          data.CloudColor,
          data.DensityColor,
          data.TwilightColor,
          data.CloudTiling);
      }

      Atmosphere a = GetComponentInChildren<Atmosphere>();
      if (a != null)
      {
        a.Setup(data.AtmosphereHeight, data.DensityColor, data.Lighting, data.TwilightColor);
      }

      ApplyChildren(transform, data.AsteroidDesc, data.RingDesc);
    }

    /// <summary>
    /// Removes any existing asteroid and ring roots, found by name among the owner's children,
    /// before rebuilding, so repeated calls don't stack copies. Each one is rebuilt only if its
    /// descriptor has a diffuse texture or texture.
    /// </summary>
    public static void ApplyChildren(Transform owner, AsteroidDescriptor aDesc, RingDescriptor rDesc)
    {
      Transform pa = owner.FindChild(AsteroidDescriptor.sRootName);
      Transform pr = owner.FindChild(RingDescriptor.sRootName);

      if (pa != null)
        DestroyImmediate(pa.gameObject);

      if (pr != null)
        RingDescriptor.DestroyRing(pr);

      if (aDesc != null && aDesc.diffuse != null)
        aDesc.Apply(owner);
      if (rDesc != null && rDesc.texture != null)
        rDesc.Apply(owner);
    }

    /// <summary>
    /// All three levels share one material through sharedMaterial; if any child is missing, it logs
    /// and leaves every renderer unchanged.
    /// </summary>
    public static void ApplyMaterialToMeshes(GameObject root, Material m)
    {
      Transform high = root.transform.FindChild("high");
      Transform medium = root.transform.FindChild("med");
      Transform low = root.transform.FindChild("low");

      if (high == null || medium == null || low == null)
      {
        Debug.Log("Error: Planet missing LOD mesh");
        return;
      }

      high.GetComponent<Renderer>().sharedMaterial = m;
      medium.GetComponent<Renderer>().sharedMaterial = m;
      low.GetComponent<Renderer>().sharedMaterial = m;
    }

    /// <summary>
    /// Replaces the previous material. A baked texture selects bakedShader; otherwise medium shader
    /// quality selects mediumShader, and any other quality selects highShader.
    /// </summary>
    Material GetMaterial()
    {
      if (myMat != null)
      {
        DestroyObject(myMat);
        generatedObjects.Remove(myMat);
      } 

      if (bakedTex != null)
      {
        myMat = new Material(bakedShader);
      }
      else
      {
        myMat = new Material(QualityManager.instance.shaderQuality == QualityManager.ShaderLevel.kMedium ? mediumShader : highShader);
      }
      generatedObjects.Add(myMat);

      ApplyMaterialToMeshes(meshRoot.gameObject, myMat);

      return myMat;
    }

    /// <summary>
    /// Applies only in play mode; in edit mode, Apply has to be called explicitly.
    /// </summary>
    void Start()
    {
      if (Application.isPlaying)
        Apply();
    }

    public void Apply()
    {
      // Cleanup must come before GetMaterial, because the new material is added to
      // generatedObjects and would otherwise be destroyed.
      Cleanup();

      Material m = GetMaterial();
      Apply(m);
    }

	  // Update is called once per frame
	  void Update ()
    {
      // Spins the mesh root about the planet's own position on world up, at PlanetRotationSpeed
      // degrees per second; the default of 0.2 takes 1800 seconds per turn.
      meshRoot.transform.RotateAround(transform.position, Vector3.up, Time.deltaTime * data.PlanetRotationSpeed);
	  }
  }
}
