using UnityEngine;

namespace TelveVia
{
	// A planet's asteroid belt: Apply builds one mesh of small quads scattered on a ring around the
	// planet, placed from the seed, textured with diffuse.
	[System.Serializable]
	public class AsteroidDescriptor
	{
		public static string sRootName = "asteroids";

		public Texture2D diffuse;
		public int seed;
		public int count = 64;
		public float radius = 2f;
		public float width = 0.3f;
		public float size = 0.03f;

		public void Clear()
		{
			diffuse = null;
		}

		public void Apply(Transform parent)
		{
			GameObject go = new GameObject(sRootName);
			go.transform.parent = parent;
			go.transform.Reset();

			System.Random rng = new System.Random(seed);
			Vector3[] verts = new Vector3[count * 4];
			Vector2[] uv = new Vector2[count * 4];
			int[] tris = new int[count * 6];
			for (int i = 0; i < count; i++)
			{
				float a = (float)rng.NextDouble() * Mathf.PI * 2f;
				float r = radius + ((float)rng.NextDouble() - 0.5f) * width;
				float s = size * (0.5f + (float)rng.NextDouble());
				Vector3 c = new Vector3(Mathf.Cos(a) * r, ((float)rng.NextDouble() - 0.5f) * width * 0.2f, Mathf.Sin(a) * r);
				verts[i * 4] = c + new Vector3(-s, 0, -s);
				verts[i * 4 + 1] = c + new Vector3(-s, 0, s);
				verts[i * 4 + 2] = c + new Vector3(s, 0, s);
				verts[i * 4 + 3] = c + new Vector3(s, 0, -s);
				uv[i * 4] = new Vector2(0, 0);
				uv[i * 4 + 1] = new Vector2(0, 1);
				uv[i * 4 + 2] = new Vector2(1, 1);
				uv[i * 4 + 3] = new Vector2(1, 0);
				int[] q = { 0, 1, 2, 0, 2, 3 };
				for (int k = 0; k < 6; k++) tris[i * 6 + k] = i * 4 + q[k];
			}
			Mesh mesh = new Mesh();
			mesh.name = sRootName;
			mesh.vertices = verts;
			mesh.uv = uv;
			mesh.triangles = tris;
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			Material mat = new Material(Shader.Find("Unlit/Transparent"));
			mat.SetTexture("_MainTex", diffuse);
			go.AddComponent<MeshRenderer>().sharedMaterial = mat;
		}
	}
}
