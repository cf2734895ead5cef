/*
 * In the editor and at run time, builds a unit-sphere mesh whenever the object has no MeshFilter,
 * with width columns around and height rows between two pole vertices. Start removes any existing
 * MeshFilter, so each load rebuilds the mesh, and Update does the work once because the filter it
 * adds makes later calls return early.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PlanetBakingMeshBaker : MonoBehaviour
{
  public int width = 64;
  public int height = 32;

  void Start()
  {
    MeshFilter f = GetComponent<MeshFilter>();
    if (f)
      DestroyImmediate(f);
  }

  void Update () {

    if (GetComponent<MeshFilter>() != null)
      return;

    var mf = gameObject.AddComponent<MeshFilter>();

    var mesh = new Mesh();


    float radius = 1.0f; // Unit Sphere

    int rings = width;
    int sectors = height;

    #region Vertices
    // One vertex per pole plus height rows of width + 1 columns; with the defaults of 64 and 32
    // that is 65 * 32 + 2 = 2082.
    Vector3[] vertices = new Vector3[(rings + 1) * sectors + 2];
    Vector3[] uv = new Vector3[(rings + 1) * sectors + 2];

    float _pi = Mathf.PI;
    float _2pi = _pi * 2f;

    vertices[0] = Vector3.up * radius;
    for (int j = 0; j < sectors; j++)
    {
      // Rows are spaced over sectors + 1 intervals so that no row lands on a pole; with 32 rows
      // the first lies pi/33 from the top.
      float rad = _pi * (j + 1) / (sectors + 1);
      var xs_rad = Mathf.Sin(rad);
      var yc_rad = Mathf.Cos(rad);

      for (int c = 0; c <= rings; c++)
      {
        // The last column repeats longitude 0, which gives a seam vertex at the same position but
        // with its own texture coordinate of 1.
        var rad2 = _2pi * (float)(c == rings ? 0 : c) / (float)rings;
        var zs_rad2 = Mathf.Sin(rad2);
        var xc_rad2 = Mathf.Cos(rad2);

        var offset = new Vector3(xs_rad * xc_rad2, yc_rad, xs_rad * zs_rad2);

        int index = (c + j * (rings + 1) + 1);
        vertices[index] = offset * radius;
        uv[index] = new Vector3((float)j / (float)sectors, 0, (float)c / (float)rings);
      }
    }

    vertices[vertices.Length - 1] = Vector3.up * -radius;
    #endregion

    #region Normales		
    Vector3[] normales = new Vector3[vertices.Length];
    for (int n = 0; n < vertices.Length; n++)
    {
      normales[n] = vertices[n].normalized;
    }
    #endregion

    #region UVs
    Vector2[] uvs = new Vector2[vertices.Length];
    uvs[0] = Vector2.up;
    uvs[uvs.Length - 1] = Vector2.zero;
    for (int j = 0; j < sectors; j++)
    {
      for (int v = 0; v <= rings; v++)
      {
        // U runs from 0 to 1 around each row, and V falls from 1 at the north pole to 0 at the
        // south, matching the two pole entries above.
        uvs[(v + j * (rings + 1) + 1)] = new Vector2((float)v / (float)rings, 1.0f - (float)(j + 1) / ((float)sectors + 1));
      }
    }
    #endregion

    #region Triangles
    int nbVerticesTotal = vertices.Length;
    int nbFaces = nbVerticesTotal * 2;
    int nbTrianglesIndices = nbFaces * 3;
    int[] triangles = new int[nbTrianglesIndices];

    int t = 0;
    // The top fan joins pole vertex 0 to each neighbouring pair in the first row.
    for (int i = 0; i < rings; i++)
    {
      triangles[t++] = i + 2;
      triangles[t++] = i + 1;
      triangles[t++] = 0;
    }

    for (int j = 0; j < sectors - 1; j++)
    {
      for (int i = 0; i < rings; i++)
      {
        int current = i + j * (rings + 1) + 1;
        int next = current + rings + 1;
        triangles[t++] = current;
        triangles[t++] = current + 1;
        triangles[t++] = next + 1;
        triangles[t++] = current;
        triangles[t++] = next + 1;
        triangles[t++] = next;
      }
    }

    // The bottom fan joins the last vertex, the south pole, to the final row, walking that row
    // backwards from its end.
    for (int i = 0; i < rings; i++)
    {
      triangles[t++] = vertices.Length - 1;
      triangles[t++] = vertices.Length - (i + 2) - 1;
      triangles[t++] = vertices.Length - (i + 1) - 1;
    }

    #endregion

    #region Colours
    Color[] colors = new Color[vertices.Length];
    for (int i = 0; i < vertices.Length; i++)
    {
      var n = vertices[i];
      // Each position coordinate is mapped from -1..1 to 0..1 and stored as a colour.
      n.x = n.x * .5f + .5f;
      n.y = n.y * .5f + .5f;
      n.z = n.z * .5f + .5f;
      colors[i] = new Color(n.x, n.y, n.z);
    }
    #endregion

    mesh.vertices = uv;
    mesh.normals = normales;
    mesh.uv = uvs;
    mesh.triangles = triangles;

    mesh.colors = colors;
    mesh.RecalculateBounds();
    mesh.Optimize();
    mf.sharedMesh = mesh;

  }
}
