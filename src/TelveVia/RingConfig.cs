/*
 * Builds a planet ring from a serialized descriptor and sets up its material so the shader can
 * colour the ring and project the planet's shadow away from the sun. Apply first destroys any
 * earlier ring child. If a SunLight exists and both texture and prefab are set, it instantiates
 * the prefab under the parent and gives it its own material copy. It then writes colours, sizes,
 * the texture, the light direction and a shadow matrix built with the static helpers. DestroyRing
 * frees that copy along with the ring. RingConfig holds asset references and a Chance value, and
 * exposes the last instance to run Awake through a static field.
 */
using UnityEngine;


namespace TelveVia
{
  [System.Serializable]
  public class RingDescriptor
  {
    /// <summary>
    /// Used both to find an old ring and to name a new one, so Apply replaces a ring instead of
    /// adding a second.
    /// </summary>
    public static string sRootName = "rings";

    public Texture2D texture;
    public float width;
    public float radius;
    public GameObject prefab;

    /// <summary>
    /// With texture cleared, a later Apply still removes an existing ring but builds no new one.
    /// </summary>
    public void Clear()
    {
      texture = null;
    }

    public static Matrix4x4 Rotation(Quaternion q)
    {
      // A pure rotation: zero translation and unit scale.
      Matrix4x4 rot = Matrix4x4.TRS(Vector3.zero, q, Vector3.one);
      return rot;
    }

    public static Matrix4x4 Translation(Vector3 xyz)
    {
      Matrix4x4 trans = Matrix4x4.identity;
      // Unity matrices act on column vectors, so the translation sits in the fourth column.
      trans.m03 = xyz.x;
      trans.m13 = xyz.y;
      trans.m23 = xyz.z;
      return trans;
    }

    public static Matrix4x4 Scaling(float xyz)
    {
      Matrix4x4 scale = Matrix4x4.identity;
      scale.m00 = xyz;
      scale.m11 = xyz;
      scale.m22 = xyz;
      return scale;
    }

    public static Matrix4x4 Scaling(Vector3 xyz)
    {
      Matrix4x4 scale = Matrix4x4.identity;
      scale.m00 = xyz.x;
      scale.m11 = xyz.y;
      scale.m22 = xyz.z;
      return scale;
    }

    /// <summary>Destroys a ring root with the material copy that Apply gave it.</summary>
    public static void DestroyRing(Transform ringRoot) {
      Renderer oldRend = ringRoot.GetComponent<Renderer>();
      if (oldRend != null && oldRend.sharedMaterial != null) MonoBehaviour.DestroyImmediate(oldRend.sharedMaterial);
      MonoBehaviour.DestroyImmediate(ringRoot.gameObject);
    }

    public void Apply(Transform parent) {
      Transform ringRoot = parent.FindChild(sRootName);
      if (ringRoot != null) {
        DestroyRing(ringRoot);
      }
      if (!SunLight.exists || this.texture == null || this.prefab == null) {
        return;
      }
      var ringGO = GameObject.Instantiate(prefab);
      var meshFilter = ringGO.GetComponent<MeshFilter>();
      var mesh = meshFilter.sharedMesh;
      Bounds bounds = mesh.bounds;
      // Bounds of meshes under 10 units wide are enlarged tenfold on every axis: size (4, 0.1, 4)
      // becomes (40, 1, 40). The mesh is the shared one, so every user of it sees the new bounds.
      if (bounds.size.x < 10)
      {
        Vector3 size = bounds.size;
        size.x *= 10; size.y *= 10; size.z *= 10;
        bounds.size = size;
        mesh.bounds = bounds;
      }
      ringGO.name = sRootName;
      ringRoot = ringGO.transform;
      ringRoot.parent = parent;
      ringRoot.Reset();
      ringRoot.localRotation = Quaternion.Euler(-90, 0, 0);
      
      Renderer rend = ringRoot.GetComponent<Renderer>();
      // The copy keeps per-planet values out of the prefab's shared material; DestroyRing frees it
      // later.
      Material mat = new Material(rend.sharedMaterial);

      rend.sharedMaterial = mat;
      mat.SetColor("shadowUmbraColor", SunLight.instance.ambientColor);
      // The penumbra colour lies 35% of the way from the ambient colour to the light colour.
      mat.SetColor("shadowPenumbraColor", Color.Lerp(SunLight.instance.ambientColor, SunLight.instance.mLight.color, 0.35f));

      mat.SetFloat("ringRadius", radius);
      mat.SetFloat("ringWidth", width);
      
      mat.SetTexture("ringTexture", texture);
      Vector3 planetPos = ringRoot.position;
      Vector3 lightPos = SunLight.instance.transform.position;
      Vector3 lightDir = (lightPos - planetPos).normalized;
      // Only the x scale is used: a parent lossy scale of 100 gives 3, so the shadow matrix scales
      // by 1/3.
      float globalScale = 0.03f * parent.lossyScale.x;
      mat.SetFloat("shadowRatio", 40);
      mat.SetFloat("shadowScale", 0.08f);
      Vector3 planetToLight = (planetPos - lightPos).normalized;
      Quaternion planetToLightRotation = Quaternion.FromToRotation(planetToLight, Vector3.forward);
      float oneOverGlobalScale = 1f/globalScale;
      Vector3 scaleFactor = new Vector3(oneOverGlobalScale, oneOverGlobalScale, oneOverGlobalScale);
      Matrix4x4 shadowTranslation = Translation(-planetPos);
      Matrix4x4 shadowRotation = Rotation(planetToLightRotation);
      Matrix4x4 shadowScale = Scaling(scaleFactor);
      // Reading right to left, it moves the planet to the origin, turns the direction from the sun
      // through the planet onto +Z, then divides by globalScale.
      Matrix4x4 shadowTransform =  shadowScale * shadowRotation * shadowTranslation;

      mat.SetMatrix("shadowMatrix", shadowTransform);
      // Points from the planet toward the light, the opposite of the direction used for the shadow
      // matrix.
      mat.SetVector("starDirection", lightDir);
    }
  } // end RingDescriptor

  public class RingConfig : MonoBehaviour
  {
    /// <summary>
    /// Overwritten by each RingConfig that runs Awake, so it holds the last one.
    /// </summary>
    public static RingConfig instance;

    [AssetBundleReference(typeof(GameObject))]
    public AssetBundleReference ringPrefab;
    [AssetBundleReference(typeof(Texture2D))]
    public AssetBundleReference[] Textures;
    public float Chance = 10.0f;

    void Awake()
    {
      instance = this;
    }
  }
}
