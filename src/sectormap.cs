/*
 * Builds a Voronoi partition of the nav map's star systems and groups the cells into faction
 * territories with shared border edges. Generate runs Voronoi over every system position inside a
 * padded bounding box. Each system with a faction gets a SubFaction holding its cell edges, and
 * each faction gets a center averaged from its systems. Each distinct edge is collected as a
 * Border naming the systems on either side. The results live in static fields, so each call
 * replaces the previous map, and SubSector and SubFaction turn a cell into a triangle-fan mesh.
 */
using UnityEngine;
using System.Collections.Generic;
using Delaunay;
using Delaunay.Geo;

public class SectorMap : MonoBehaviour {
    public class SubSector {
        public NavMap.System owner;
        public Vector2 mapLoc;
        public List<LineSegment> segments;

        /// <summary>
        /// Collects the distinct edge endpoints, orders them around mapLoc, and fans triangles from
        /// a center vertex at mapLoc. With four points this gives five vertices and triangles
        /// (0,1,2), (0,2,3), (0,3,4) and (0,4,1), the last wrapping to vertex 1 to close the fan.
        /// The center is black and the rim white, and UVs are raw map coordinates.
        /// </summary>
        public Mesh ComputeMesh() {
            List<Vector2> points = new List<Vector2>();
            for (int i=0; i<segments.Count; ++i) {
                // Neighbouring edges share endpoints, so duplicates are skipped to give one vertex
                // per corner.
                if (!points.Contains(segments[i].p0.Value))
                    points.Add(segments[i].p0.Value);
                if (!points.Contains(segments[i].p1.Value))
                    points.Add(segments[i].p1.Value);
            }
            points.Sort(xn);
            Vector3[] verts = new Vector3[points.Count+1];
            Vector2[] uvs = new Vector2[points.Count+1];
            Color[] colors = new Color[points.Count+1];
            Vector3[] normals = new Vector3[points.Count+1];
            verts[0] = mapLoc.xy0();
            uvs[0] = mapLoc;
            colors[0] = Color.black;
            normals[0] = Vector3.forward;
            for (int i=0; i<points.Count; ++i) {
                verts[i+1] = points[i].xy0();
                uvs[i+1] = points[i];
                colors[i+1] = Color.white;
                normals[i+1] = Vector3.forward;
            }
            Mesh m = new Mesh();
            m.vertices = verts;
            m.uv = uvs;
            m.colors = colors;
            m.normals = normals;
            // There is one triangle per rim point, so with no segments the mesh has no triangles.
            int tris = verts.Length-1;
            int[] triangles = new int[tris*3];
            int p=0;
            for (int i=0; i<tris; ++i) {
                triangles[i*3 +0] = 0;
                triangles[i*3 +1] = p+1;
                triangles[i*3 +2] = p+2;
                if (i==tris-1) {
                    triangles[i*3+2] = 1;
                }
                p++;
            }
            m.triangles = triangles;
            return m;
        }

        /// <summary>
        /// Comparison for List.Sort: equal points tie, otherwise angular order around mapLoc.
        /// </summary>
        int xn(Vector2 x, Vector2 y) {
            if (x==y) return 0;
            return Vector2Less(x,y,mapLoc) ? -1 : 1;
        }
    }

    public class Border {
        public LineSegment segment;
        public NavMap.System nodeA;
        public NavMap.System nodeB;
    }

    public class Faction {
        public string faction;
        public Vector2 mapCenter = Vector2.zero;
        public Vector3 canvasCenter = Vector2.zero;
        public List<SubFaction> nodes = new List<SubFaction>();
    }

    public class SubFaction {
        public NavMap.System owner;
        public Vector2 mapLoc;
        public List<LineSegment> segments;

        public Mesh ComputeMesh() {
            List<Vector2> points = new List<Vector2>();
            for (int i=0; i<segments.Count; ++i) {
                if (!points.Contains(segments[i].p0.Value))
                    points.Add(segments[i].p0.Value);
                if (!points.Contains(segments[i].p1.Value))
                    points.Add(segments[i].p1.Value);
            }
            points.Sort(xo);
            Vector3[] verts = new Vector3[points.Count+1];
            Vector2[] uvs = new Vector2[points.Count+1];
            Color[] colors = new Color[points.Count+1];
            Vector3[] normals = new Vector3[points.Count+1];
            verts[0] = mapLoc.xy0();
            uvs[0] = mapLoc;
            colors[0] = Color.black;
            normals[0] = Vector3.forward;
            for (int i=0; i<points.Count; ++i) {
                verts[i+1] = points[i].xy0();
                uvs[i+1] = points[i];
                colors[i+1] = Color.white;
                normals[i+1] = Vector3.forward;
            }
            Mesh m = new Mesh();
            m.vertices = verts;
            m.uv = uvs;
            m.colors = colors;
            m.normals = normals;
            int tris = verts.Length-1;
            int[] triangles = new int[tris*3];
            int p=0;
            for (int i=0; i<tris; ++i) {
                triangles[i*3 +0] = 0;
                triangles[i*3 +1] = p+1;
                triangles[i*3 +2] = p+2;
                if (i==tris-1) {
                    triangles[i*3+2] = 1;
                }
                p++;
            }
            m.triangles = triangles;
            return m;
        }

        int xo(Vector2 x, Vector2 y) {
            if (x==y) return 0;
            return Vector2Less(x,y,mapLoc) ? -1 : 1;
        }
    }

    /// <summary>
    /// Orders points clockwise around center with y up, starting from the upward direction. Points
    /// at or right of center come first, the cross product decides within a side, and on a shared
    /// ray the farther point comes first. Around the origin, (0,1) precedes (1,0), which precedes
    /// (0,-1).
    /// </summary>
    static private bool Vector2Less(Vector2 a, Vector2 b, Vector2 center) { 
        if (a.x - center.x >= 0 && b.x - center.x < 0)
            return true;
        if (a.x - center.x < 0 && b.x - center.x >= 0)
            return false;
        // Both points lie straight above or below center: if either is at or above it the higher
        // one comes first, otherwise the lower one does.
        if (a.x - center.x == 0 && b.x - center.x == 0) {
            if (a.y - center.y >= 0 || b.y - center.y >= 0)
                return a.y > b.y;
            return b.y > a.y;
        }
     
        // compute the cross product of vectors (center -> a) x (center -> b)
        double det = (a.x - center.x) * (b.y - center.y) - (b.x - center.x) * (a.y - center.y);
        if (det < 0)
            return true;
        if (det > 0)
            return false;
     
        // points a and b are on the same line from the center
        // check which point is closer to the center
        double d1 = (a.x - center.x) * (a.x - center.x) + (a.y - center.y) * (a.y - center.y);
        double d2 = (b.x - center.x) * (b.x - center.x) + (b.y - center.y) * (b.y - center.y);
        return d1 > d2; 
    }

    /// <summary>
    /// Filled by Generate and shared by every SectorMap user, because these fields are static.
    /// </summary>
    static public Dictionary<string,Faction> factionTerritory = null;
    static public Voronoi voronoi = null;
    static public List<Border> factionBorders = new List<Border>();

    static public void Generate() {
        factionTerritory = new Dictionary<string, Faction>();
        List<Vector2> points = new List<Vector2>();
        // Sentinel extremes that the first system's coordinates replace.
        Vector2 min = new Vector2(9999999f, 9999999f);
        Vector2 max = new Vector2(-9999999f, -9999999f);
        for (int i=0; i<Account.Instance.character.navMap.systems.Count; ++i) {
            int xx = Account.Instance.character.navMap.systems[i].x;
            int yy = Account.Instance.character.navMap.systems[i].y;
            points.Add(new Vector2(xx,yy));
            min.x = Mathf.Min(min.x, xx);
            min.y = Mathf.Min(min.y, yy);
            max.x = Mathf.Max(max.x, xx);
            max.y = Mathf.Max(max.y, yy);
        }
        // Pads the box by 60 units per side before it bounds the diagram; systems spanning x 0 to
        // 100 give a box from -60 to 160.
        min.x -= 60f;
        min.y -= 60f;
        max.x += 60f;
        max.y += 60f;
        Rect res = new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
        voronoi = new Voronoi(points, null, res);
        
        for (int i=0; i<Account.Instance.character.navMap.systems.Count; ++i) {
            NavMap.System s = Account.Instance.character.navMap.systems[i];
            // Systems without a faction still shape the cells but get no SubFaction, so their
            // edges are never collected as borders.
            if (s.faction != null) {
                if (!factionTerritory.ContainsKey(s.faction)) {
                    factionTerritory[s.faction] = new Faction();
                }
                Faction f = factionTerritory[s.faction];
                SubFaction sf = new SubFaction();
                f.nodes.Add(sf);
                sf.mapLoc = new Vector2(s.x, s.y);
                sf.owner = s;
                sf.segments = voronoi.VoronoiBoundaryForSite(sf.mapLoc);
            }
        }

        foreach (Faction ff in factionTerritory.Values) {
            ff.mapCenter = Vector2.zero;
            for (int i=0; i<ff.nodes.Count; ++i) {
                ff.mapCenter += ff.nodes[i].mapLoc;
            }
            // Plain mean of system positions; each faction is created together with its first
            // node, so the count is never zero.
            ff.mapCenter /= ((float)ff.nodes.Count);
            ff.canvasCenter = ff.mapCenter.xy0();
        }

        factionBorders = new List<Border>();
        foreach (string k in factionTerritory.Keys) {
            Faction f = factionTerritory[k];
            for (int i=0; i<f.nodes.Count; ++i) {
                SubFaction sf = f.nodes[i];
                for (int j=0; j<sf.segments.Count; ++j) {
                    LineSegment s = sf.segments[j];
                    // Linear search for an edge already recorded with the same endpoints, in
                    // either direction.
                    Border foundBorder = null;
                    for (int k2 = 0; k2<factionBorders.Count; ++k2) {
                        Border b = factionBorders[k2];
                        if ((s.p0.Value == b.segment.p0.Value && s.p1.Value  == b.segment.p1.Value) ||
                            (s.p0.Value == b.segment.p1.Value && s.p1.Value  == b.segment.p0.Value)) {
                            foundBorder = b;
                            break;
                        }
                    }
                    // The first cell to list an edge becomes nodeA and a second becomes nodeB;
                    // edges listed by only one faction system keep nodeB null, and edges inside
                    // one faction are recorded too.
                    if (foundBorder == null) {
                        foundBorder = new Border();
                        foundBorder.nodeA = sf.owner;
                        foundBorder.segment = s;
                        factionBorders.Add(foundBorder);
                    } else {
                        foundBorder.nodeB = sf.owner;
                        Vector2 vA = foundBorder.segment.p0.Value;
                        Vector2 vB = foundBorder.segment.p1.Value;
                        Vector2 p = new Vector2(foundBorder.nodeB.x, foundBorder.nodeB.y);
                        // Cross product of (vB - vA) and (p - vA), positive when nodeB lies left
                        // of the vA-to-vB direction in a y-up frame; the nodes swap only when that
                        // holds and vA is above vB.
                        float d = (vB.x-vA.x) * (p.y-vA.y) - (vB.y-vA.y)*(p.x-vA.x);
                        if (d > 0 && vA.y > vB.y) {
                            NavMap.System tmp = foundBorder.nodeB;
                            foundBorder.nodeB = foundBorder.nodeA;
                            foundBorder.nodeA = tmp;
                        }
                    }
                }
            }
        }
    }

}
