// Stand-in for Unity's UnityEngine.UI.VertexHelper and IMeshModifier (see README): the vertex list a Graphic builds and modifiers rewrite.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        readonly List<UIVertex> verts = new List<UIVertex>();

        public int currentVertCount => verts.Count;
        public void AddVert(UIVertex v) => verts.Add(v);
        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = verts[i];
        public void SetUIVertex(UIVertex vertex, int i) => verts[i] = vertex;
    }

    public interface IMeshModifier
    {
        void ModifyMesh(Mesh mesh);
        void ModifyMesh(VertexHelper verts);
    }
}
