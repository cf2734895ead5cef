// Stand-in for the Delaunay/Voronoi geometry library (see README): a plain construction of the Voronoi diagram's edges within the given bounds.
using System;
using System.Collections.Generic;
using UnityEngine;
using Delaunay.Geo;

namespace Delaunay.Geo
{
    public class LineSegment
    {
        public Vector2? p0;
        public Vector2? p1;

        public LineSegment(Vector2? p0, Vector2? p1) { this.p0 = p0; this.p1 = p1; }
    }
}

namespace Delaunay
{
    public class Voronoi
    {
        readonly List<(int a, int b, LineSegment segment)> edges = new List<(int, int, LineSegment)>();
        readonly List<Vector2> sites;

        // The edge of two sites is the part of their perpendicular bisector that is no nearer any other site
        // and lies within the bounds. Each edge is one LineSegment object, shared by both sites' boundaries.
        public Voronoi(List<Vector2> points, List<uint> colors, Rect plotBounds)
        {
            sites = new List<Vector2>(points);
            for (int i = 0; i < sites.Count; i++)
                for (int j = i + 1; j < sites.Count; j++)
                {
                    var segment = Edge(i, j, plotBounds);
                    if (segment != null)
                        edges.Add((i, j, segment));
                }
        }

        // The clipped edges around the site at this point (none if no site is there).
        public List<LineSegment> VoronoiBoundaryForSite(Vector2 coord)
        {
            var result = new List<LineSegment>();
            foreach (var e in edges)
                if (sites[e.a] == coord || sites[e.b] == coord)
                    result.Add(e.segment);
            return result;
        }

        LineSegment Edge(int i, int j, Rect bounds)
        {
            double ax = sites[i].x, ay = sites[i].y, bx = sites[j].x, by = sites[j].y;
            if (ax == bx && ay == by)
                return null;
            // Points of the bisector: m + t*d.
            double mx = (ax + bx) / 2, my = (ay + by) / 2, dx = -(by - ay), dy = bx - ax;
            double tMin = double.NegativeInfinity, tMax = double.PositiveInfinity;

            // Keep the t with t*k <= c; returns false when nothing is left.
            bool Keep(double k, double c)
            {
                if (Math.Abs(k) < 1e-12)
                    return c >= -1e-9;
                if (k > 0) tMax = Math.Min(tMax, c / k); else tMin = Math.Max(tMin, c / k);
                return tMin < tMax;
            }

            // Within the bounds.
            if (!Keep(dx, bounds.xMax - mx) || !Keep(-dx, mx - bounds.xMin) || !Keep(dy, bounds.yMax - my) || !Keep(-dy, my - bounds.yMin))
                return null;
            // No nearer to any other site k than to site i: 2 p.(pk - pi) <= |pk|^2 - |pi|^2.
            for (int k = 0; k < sites.Count; k++)
            {
                if (k == i || k == j)
                    continue;
                double kx = sites[k].x - ax, ky = sites[k].y - ay;
                double c = (sites[k].x * (double)sites[k].x + sites[k].y * (double)sites[k].y - ax * ax - ay * ay) / 2 - (mx * kx + my * ky);
                if (!Keep(dx * kx + dy * ky, c))
                    return null;
            }
            var p0 = new Vector2((float)(mx + tMin * dx), (float)(my + tMin * dy));
            var p1 = new Vector2((float)(mx + tMax * dx), (float)(my + tMax * dy));
            return p0 == p1 ? null : new LineSegment(p0, p1);
        }
    }
}
