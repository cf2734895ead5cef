// Stand-in for Unity's renderers, meshes, materials and shaders (see README): they keep what is set.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        bool instanced;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }

        public Material sharedMaterial { get => shared.Length > 0 ? shared[0] : null; set { sharedMaterials = new[] { value }; } }
        public Material[] sharedMaterials { get => (Material[])shared.Clone(); set { shared = (Material[])(value ?? new Material[0]).Clone(); instanced = false; } }

        /// <summary>Like Unity, the first read copies the shared materials into this renderer's own.</summary>
        public Material material { get => materials.FirstOrDefault(); set { sharedMaterial = value; instanced = true; } }
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    shared = shared.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
                    instanced = true;
                }
                return (Material[])shared.Clone();
            }
            set { sharedMaterials = value; instanced = true; }
        }

        /// <summary>World box of the mesh (MeshFilter) through the transform; a point at the position otherwise.</summary>
        public virtual Bounds bounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null || mesh.vertexCount == 0) return new Bounds(transform.position, Vector3.zero);
                Bounds lb = mesh.bounds;
                var b = new Bounds(transform.TransformPoint(lb.min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? lb.max.x : lb.min.x, (i & 2) != 0 ? lb.max.y : lb.min.y, (i & 4) != 0 ? lb.max.z : lb.min.z)));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        Mesh shared;
        bool instanced;

        public Mesh sharedMesh { get => shared; set { shared = value; instanced = false; } }
        /// <summary>Like Unity, the first read copies the shared mesh into this filter's own.</summary>
        public Mesh mesh
        {
            get
            {
                if (!instanced && shared != null) { shared = shared.Copy(); instanced = true; }
                if (shared == null) { shared = new Mesh(); instanced = true; }
                return shared;
            }
            set { shared = value; instanced = true; }
        }
    }

    /// <summary>Keeps its vertex arrays and triangles.</summary>
    public sealed class Mesh : Object
    {
        Vector3[] vertexArray = new Vector3[0];
        int[] triangleArray = new int[0];

        public Mesh() { name = ""; }

        public Vector3[] vertices { get => (Vector3[])vertexArray.Clone(); set => vertexArray = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        /// <summary>
        /// Indices are not checked against vertexCount, whereas Unity refuses triangles that
        /// reference out-of-range vertices and logs an error; bounds are recomputed here as in
        /// Unity.
        /// </summary>
        public int[] triangles { get => (int[])triangleArray.Clone(); set { triangleArray = (int[])value.Clone(); RecalculateBounds(); } }
        /// <summary>
        /// These three return the stored array itself and accept any length, while Unity returns a
        /// copy and rejects an array whose length differs from vertexCount.
        /// </summary>
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public int vertexCount => vertexArray.Length;
        public Bounds bounds { get; set; }

        public void Clear()
        {
            vertexArray = new Vector3[0]; triangleArray = new int[0];
            normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; bounds = default;
        }

        public void RecalculateBounds()
        {
            if (vertexArray.Length == 0) { bounds = default; return; }
            var b = new Bounds(vertexArray[0], Vector3.zero);
            foreach (Vector3 v in vertexArray) b.Encapsulate(v);
            bounds = b;
        }

        /// <summary>Area-weighted face normals summed at each vertex.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[vertexArray.Length];
            for (int i = 0; i + 2 < triangleArray.Length; i += 3)
            {
                int a = triangleArray[i], b = triangleArray[i + 1], c = triangleArray[i + 2];
                Vector3 face = Vector3.Cross(vertexArray[b] - vertexArray[a], vertexArray[c] - vertexArray[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }

        /// <summary>
        /// Unity reorders vertex and index data for the GPU; here nothing changes.
        /// </summary>
        public void Optimize() { }

        /// <summary>Appends each mesh's vertices (moved by its matrix when useMatrices) and triangles into
        /// this one; there is a single triangle list, so sub-meshes are always merged.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var uvs = new List<Vector2>(); var cols = new List<Color>(); var tris = new List<int>();
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null) continue;
                int offset = verts.Count, count = m.vertexCount;
                Matrix4x4 mat = useMatrices ? ci.transform : Matrix4x4.identity;
                verts.AddRange(m.vertexArray.Select(v => mat.MultiplyPoint3x4(v)));
                norms.AddRange(m.normals.Length == count ? m.normals.Select(v => mat.MultiplyVector(v).normalized) : new Vector3[count]);
                uvs.AddRange(m.uv.Length == count ? m.uv : new Vector2[count]);
                cols.AddRange(m.colors.Length == count ? m.colors : Enumerable.Repeat(Color.white, count));
                tris.AddRange(m.triangleArray.Select(t => t + offset));
            }
            Clear();
            vertexArray = verts.ToArray(); normals = norms.ToArray(); uv = uvs.ToArray(); colors = cols.ToArray(); triangleArray = tris.ToArray();
            RecalculateBounds();
        }

        internal Mesh Copy() => new Mesh
        {
            name = name + " Instance", vertexArray = vertexArray, triangleArray = triangleArray,
            normals = (Vector3[])normals.Clone(), uv = (Vector2[])uv.Clone(), colors = (Color[])colors.Clone(), bounds = bounds,
        };
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    /// <summary>Batching is a drawing matter: nothing to do here.</summary>
    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject staticBatchRoot) { }
    }

    /// <summary>A shader is only its name here; any name is found.</summary>
    public sealed class ShaderVariantCollection : Object
    {
        public void WarmUp() { }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Color> globalColors = new Dictionary<string, Color>();

        Shader(string name) { this.name = name; }

        /// <summary>
        /// Every non-empty name gives a new Shader object, while Unity returns null for an unknown
        /// name and the same loaded shader for a known one.
        /// </summary>
        public static Shader Find(string name) => string.IsNullOrEmpty(name) ? null : new Shader(name);

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }

        internal static string NameOfID(int id) { lock (ids) return ids.FirstOrDefault(p => p.Value == id).Key ?? "#" + id; }

        public static void SetGlobalColor(string name, Color value) => globalColors[name] = value;
    }

    /// <summary>Keeps every property set on it, by name (ids map to names through Shader.PropertyToID).</summary>
    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();

        Material() { name = ""; }  // a blank asset (asset bundles, Resources)
        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name; renderQueue = source.renderQueue;
            props = new Dictionary<string, object>(source.props);
            keywords = new HashSet<string>(source.keywords);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        /// <summary>
        /// The pass count is fixed at one and SetPass always succeeds, whereas in Unity both depend
        /// on the shader.
        /// </summary>
        public int passCount => 1;
        public bool SetPass(int pass) => true;

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        /// <summary>
        /// This is true only for properties set on this material, whereas Unity's HasProperty asks
        /// the shader, so a property the shader declares but nobody has set gives false here.
        /// </summary>
        public bool HasProperty(string name) => props.ContainsKey(name);
        public bool HasProperty(int id) => HasProperty(Shader.NameOfID(id));

        T Get<T>(string name, T fallback) => props.TryGetValue(name, out object v) && v is T t ? t : fallback;

        public void SetFloat(string name, float value) => props[name] = value;
        public void SetFloat(int id, float value) => SetFloat(Shader.NameOfID(id), value);
        public float GetFloat(string name) => Get(name, 0f);
        public float GetFloat(int id) => GetFloat(Shader.NameOfID(id));
        public void SetColor(string name, Color value) => props[name] = value;
        public void SetColor(int id, Color value) => SetColor(Shader.NameOfID(id), value);
        public Color GetColor(string name) => Get(name, Color.white);
        public Color GetColor(int id) => GetColor(Shader.NameOfID(id));
        public void SetVector(string name, Vector4 value) => props[name] = value;
        public void SetVector(int id, Vector4 value) => SetVector(Shader.NameOfID(id), value);
        public Vector4 GetVector(string name) => Get(name, Vector4.zero);
        public void SetMatrix(string name, Matrix4x4 value) => props[name] = value;
        public void SetTexture(string name, Texture value) => props[name] = value;
        public void SetTexture(int id, Texture value) => SetTexture(Shader.NameOfID(id), value);
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void SetTextureOffset(string name, Vector2 value) => props[name + "_ST.offset"] = value;
        public void SetTextureScale(string name, Vector2 value) => props[name + "_ST.scale"] = value;

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }
}
