// Stand-in for the flooding module's mesh generator: triangulates the domain enclosed by the mesh definition's
// arcs with NetTopologySuite's conforming Delaunay triangulation.
namespace LANNOLOR.Welrilio.Flooding
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using LANNOLOR.Flooding.Interface.DataModule;
    using LANNOLOR.Welrilio.Flooding.Interface.Services;
    using NetTopologySuite.Densify;
    using NetTopologySuite.Geometries;
    using NetTopologySuite.Operation.Polygonize;
    using NetTopologySuite.Triangulate;

    public class MeshGenerator : IMeshGenerator
    {
        /// <summary>Number of triangles aimed at.</summary>
        public int TargetElementCount { get; set; } = 600;

        public IMeshTopoData GenerateMesh(IMeshDefinition meshDefinition)
        {
            var factory = GeometryFactory.Default;
            var arcs = meshDefinition.Arcs.Values
                .Select(a => (Geometry)factory.CreateLineString(new[] { a.First }.Concat(a.Verticies).Concat(new[] { a.Last }).ToArray()))
                .ToList();
            if (arcs.Count == 0)
                return null;

            // The domain: the areas enclosed by the (noded) arcs.
            var polygonizer = new Polygonizer();
            polygonizer.Add(factory.BuildGeometry(arcs).Union());
            var domain = factory.BuildGeometry(polygonizer.GetPolygons()).Union();
            if (domain.IsEmpty || domain.Area <= 0)
                return null;

            // Boundary points every h, inner points on a lattice of spacing h.
            var h = Math.Sqrt(domain.Area / (0.433 * TargetElementCount));
            var boundary = Densifier.Densify(domain.Boundary, h);
            var sites = new List<Coordinate>(boundary.Coordinates);
            var envelope = domain.EnvelopeInternal;
            for (var y = envelope.MinY + h / 2; y < envelope.MaxY; y += h * 0.866)
            {
                var offset = ((int)((y - envelope.MinY) / (h * 0.866)) % 2) * h / 2;
                for (var x = envelope.MinX + offset; x < envelope.MaxX; x += h)
                {
                    var point = factory.CreatePoint(new Coordinate(x, y));
                    if (domain.Contains(point) && domain.Boundary.Distance(point) > h / 2)
                        sites.Add(point.Coordinate);
                }
            }

            var builder = new ConformingDelaunayTriangulationBuilder { Tolerance = h / 1000 };
            builder.SetSites(factory.CreateMultiPointFromCoords(sites.ToArray()));
            builder.Constraints = boundary;
            var triangles = builder.GetTriangles(factory).Geometries
                .Where(t => domain.Contains(t.InteriorPoint))
                .Select(t => t.Coordinates.Take(3).ToArray())
                .ToList();
            return triangles.Count == 0 ? null : new MeshTopoData(triangles);
        }
    }

    public class MeshNode : IMeshNode
    {
        public double X { get; internal set; }

        public double Y { get; internal set; }
    }

    public class MeshFace : IMeshFace
    {
        public IMeshNode Start { get; internal set; }

        public IMeshNode End { get; internal set; }
    }

    /// <summary>A triangle mesh: nodes, element edges, and the node rings of the domain boundary.</summary>
    public class MeshTopoData : IMeshTopoData
    {
        private readonly List<int[]> _elements = new List<int[]>();
        private readonly HashSet<int> _peripheryIds = new HashSet<int>();

        public MeshTopoData(IEnumerable<Coordinate[]> triangles)
        {
            var ids = new Dictionary<Coordinate, int>();
            foreach (var triangle in triangles)
            {
                _elements.Add(triangle.Select(c =>
                {
                    if (!ids.TryGetValue(c, out var id))
                    {
                        ids[c] = id = ids.Count + 1;
                        Nodes[id] = new MeshNode { X = c.X, Y = c.Y };
                    }

                    return id;
                }).ToArray());
            }

            // Edges of one element are on the boundary, edges of two are inner.
            var edges = _elements.SelectMany(e => new[] { Tuple.Create(e[0], e[1]), Tuple.Create(e[1], e[2]), Tuple.Create(e[2], e[0]) })
                .GroupBy(e => Tuple.Create(Math.Min(e.Item1, e.Item2), Math.Max(e.Item1, e.Item2)))
                .ToList();
            foreach (var edge in edges)
                MeshElemFaces.Add(new MeshFace { Start = Nodes[edge.Key.Item1], End = Nodes[edge.Key.Item2] });

            var next = new Dictionary<int, List<int>>();
            foreach (var edge in edges.Where(e => e.Count() == 1).Select(e => e.Key))
            {
                Link(next, edge.Item1, edge.Item2);
                Link(next, edge.Item2, edge.Item1);
            }

            _peripheryIds.UnionWith(next.Keys);
            var unvisited = new HashSet<int>(next.Keys);
            while (unvisited.Count > 0)
            {
                var ring = new List<IMeshNode>();
                for (var id = unvisited.First(); id != 0 && unvisited.Remove(id); id = next[id].FirstOrDefault(unvisited.Contains))
                    ring.Add(Nodes[id]);
                MeshDomainPeripheryNodes.Add(ring);
            }
        }

        public bool IsEmpty => Nodes.Count == 0;

        public Dictionary<int, IMeshNode> Nodes { get; } = new Dictionary<int, IMeshNode>();

        public IList<IMeshFace> MeshElemFaces { get; } = new List<IMeshFace>();

        public List<List<IMeshNode>> MeshDomainPeripheryNodes { get; } = new List<List<IMeshNode>>();

        /// <summary>Moves every inner node to the mean of its neighbours, the given number of times.</summary>
        public void Smooth(int iterations)
        {
            var neighbours = new Dictionary<int, HashSet<int>>();
            foreach (var element in _elements)
            {
                foreach (var id in element)
                {
                    if (!neighbours.TryGetValue(id, out var set))
                        neighbours[id] = set = new HashSet<int>();
                    set.UnionWith(element.Where(n => n != id));
                }
            }

            for (var i = 0; i < iterations; i++)
            {
                foreach (var pair in neighbours.Where(p => !_peripheryIds.Contains(p.Key)))
                {
                    var node = (MeshNode)Nodes[pair.Key];
                    node.X = pair.Value.Average(n => Nodes[n].X);
                    node.Y = pair.Value.Average(n => Nodes[n].Y);
                }
            }
        }

        /// <summary>The node at (or within a millimetre of) the position, or null.</summary>
        public IMeshNode GetMeshNodeByPos(double x, double y) =>
            Nodes.Values.Select(n => new { Node = n, Distance = Math.Abs(n.X - x) + Math.Abs(n.Y - y) })
                .Where(n => n.Distance < 1e-3)
                .OrderBy(n => n.Distance)
                .Select(n => n.Node)
                .FirstOrDefault();

        private static void Link(Dictionary<int, List<int>> next, int from, int to)
        {
            if (!next.TryGetValue(from, out var list))
                next[from] = list = new List<int>();
            list.Add(to);
        }
    }
}
