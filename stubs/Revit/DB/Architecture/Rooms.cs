// Stand-in for the Revit API (Autodesk.Revit.DB SpatialElement, Area, AreaScheme, AreaTag, BoundarySegment,
// AreaVolumeSettings and Autodesk.Revit.DB.Architecture Room, RoomTag): plain in-memory model, not Revit.
//
// Rooms are placed at a point on a level. Their boundary is worked out like Revit does: the location curves of the
// room-bounding walls on the level (walls whose height spans the room's base) are cut into a planar arrangement, and
// the smallest closed region around the room point is the room; free-standing wall rings inside it are holes.
// Each loop edge is then moved off the wall's location line to the face asked for by SpatialElementBoundaryLocation
// (Finish: the wall face on the room side; Center: the wall centre; CoreBoundary / CoreCenter: the core face / core
// centre), and consecutive edges are re-intersected. The outer loop runs counter-clockwise, holes clockwise.
// Area = outer loop area minus holes, from the boundary at the project's boundary location (AreaVolumeSettings).
// Areas are the same with the area boundary lines (ModelCurve, OST_AreaSchemeLines) of their area scheme and level.
// An unplaced room (no point), one that is not enclosed, or a redundant one (a region already holding an earlier element
// of its kind: same level, areas the same scheme) has Area 0 and no boundary.
// JSON: SpatialElement "point" (absent: unplaced); Room "baseOffset", "limitOffset"; Area "areaScheme";
// AreaScheme "gross"; AreaVolumeSettings "roomBoundaryLocation"; tags "tagged", "head", "hasLeader".
using System.Text.Json;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
    public enum SpatialElementBoundaryLocation { Finish = 0, Center = 1, CoreBoundary = 2, CoreCenter = 3 }
    public enum SpatialElementType { Room = 0, Area = 1, Space = 2 }

    public class SpatialElementBoundaryOptions
    {
        public SpatialElementBoundaryLocation SpatialElementBoundaryLocation { get; set; } = SpatialElementBoundaryLocation.Finish;
    }

    public class BoundarySegment
    {
        readonly Curve _curve;
        internal BoundarySegment(Curve curve, ElementId elementId) { _curve = curve; ElementId = elementId; }

        public Curve GetCurve() => _curve.Clone();
        public ElementId ElementId { get; }
    }

    public class AreaVolumeSettings : Element
    {
        SpatialElementBoundaryLocation _roomBoundary = SpatialElementBoundaryLocation.Finish;

        internal AreaVolumeSettings(Document document) : base(document) { NameValue = "Area and Volume Computations"; }

        public static AreaVolumeSettings GetAreaVolumeSettings(Document document) =>
            document.AllElements.OfType<AreaVolumeSettings>().FirstOrDefault() ?? document.AddWhileLoading(new AreaVolumeSettings(document));

        public SpatialElementBoundaryLocation GetSpatialElementBoundaryLocation(SpatialElementType spatialElementType) =>
            spatialElementType == SpatialElementType.Room ? _roomBoundary : SpatialElementBoundaryLocation.Finish;

        internal override bool VisibleIn(View view) => false;

        internal override void WriteJson(Utf8JsonWriter writer)
        {
            base.WriteJson(writer);
            writer.WriteString("roomBoundaryLocation", _roomBoundary.ToString());
        }

        internal override void ReadJson(JsonElement json)
        {
            base.ReadJson(json);
            _roomBoundary = GeometryJson.Enum(json, "roomBoundaryLocation", SpatialElementBoundaryLocation.Finish);
        }
    }

    public class SpatialElement : Element, ITransformable
    {
        XYZ? _point;

        private protected SpatialElement(Document document) : base(document)
        {
            AddParameter(BuiltInParameter.ROOM_AREA, StorageType.Double, () => Area, null);
            AddParameter(BuiltInParameter.ROOM_PERIMETER, StorageType.Double, () => Perimeter, null);
            AddParameter(BuiltInParameter.ROOM_LEVEL_ID, StorageType.ElementId, () => LevelIdValue, null);
        }

        // Revit shows a spatial element's name with its number; setting it sets the name parameter.
        public override string Name
        {
            get => $"{get_Parameter(BuiltInParameter.ROOM_NAME)?.AsString()} {Number}".Trim();
            set
            {
                if (string.IsNullOrEmpty(value)) throw new Exceptions.ArgumentException("The name is empty.");
                get_Parameter(BuiltInParameter.ROOM_NAME)!.Set(value);
            }
        }

        public string Number
        {
            get => get_Parameter(BuiltInParameter.ROOM_NUMBER)?.AsString() ?? "";
            set => get_Parameter(BuiltInParameter.ROOM_NUMBER)?.Set(value);
        }

        public Level? Level => Document.GetElement(LevelIdValue) as Level;
        internal XYZ? Point => _point;

        public override Location? Location => _point is null ? null : new LocationPoint(() => _point, p =>
        {
            Document.CheckModifiable();
            _point = p;
            Document.Changed(Id);
        });

        public double Area => Boundary(DefaultBoundaryLocation) is { } loops ? RegionMath.Area(loops) : 0;
        internal double Perimeter => Boundary(DefaultBoundaryLocation)?.Sum(l => l.Sum(s => s.GetCurve().Length)) ?? 0;

        private protected virtual SpatialElementBoundaryLocation DefaultBoundaryLocation => SpatialElementBoundaryLocation.Finish;

        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options) =>
            Boundary(options.SpatialElementBoundaryLocation)?.Select(l => (IList<BoundarySegment>)l).ToList() ?? [];

        internal List<List<BoundarySegment>>? Boundary(SpatialElementBoundaryLocation location) =>
            _point is null ? null : RegionMath.Boundary(Document, Sources(), new UV(_point.X, _point.Y), location, Earlier());

        // Points of the elements of this kind placed before this one on the same boundaries: as in Revit, a region holds
        // one of them and any later one is redundant (no boundary, Area 0).
        IEnumerable<UV> Earlier() => Document.AllElements.OfType<SpatialElement>()
            .Where(e => e.GetType() == GetType() && e.Id.Value < Id.Value && e.LevelIdValue == LevelIdValue && e._point is not null && SharesBoundaries(e))
            .Select(e => new UV(e._point!.X, e._point.Y));

        private protected virtual bool SharesBoundaries(SpatialElement other) => true;

        // The curves that bound this element, with their owners.
        private protected virtual IEnumerable<RegionMath.Source> Sources() => [];

        internal void Place(XYZ? point) => _point = point;

        public void TransformBy(Transform transform) { if (_point is not null) _point = transform.OfPoint(_point); }

        internal override void WriteJson(Utf8JsonWriter writer)
        {
            base.WriteJson(writer);
            if (_point is not null) GeometryJson.WriteXyz(writer, "point", _point);
        }

        internal override void ReadJson(JsonElement json)
        {
            base.ReadJson(json);
            _point = GeometryJson.ReadXyz(json, "point");
        }

        // Next free number among the elements of this kind ("1", "2", ...).
        internal static string NextNumber<T>(Document document) where T : SpatialElement
        {
            var numbers = document.AllElements.OfType<T>().Select(e => int.TryParse(e.Number, out var n) ? n : 0);
            return (numbers.DefaultIfEmpty(0).Max() + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class AreaScheme : Element
    {
        bool _gross;

        internal AreaScheme(Document document) : base(document) { CategoryId = new ElementId(BuiltInCategory.OST_AreaSchemes); }

        protected internal override bool NamesMustBeUnique => true;
        public bool IsGrossBuildingArea => _gross;

        internal override bool VisibleIn(View view) => false;

        internal override void WriteJson(Utf8JsonWriter writer)
        {
            base.WriteJson(writer);
            if (_gross) writer.WriteBoolean("gross", true);
        }

        internal override void ReadJson(JsonElement json)
        {
            base.ReadJson(json);
            _gross = GeometryJson.Bool(json, "gross");
        }
    }

    public class Area : SpatialElement
    {
        internal Area(Document document) : base(document) { CategoryId = new ElementId(BuiltInCategory.OST_Areas); }

        internal ElementId AreaSchemeIdValue { get; set; } = ElementId.InvalidElementId;
        public AreaScheme AreaScheme => (AreaScheme)Document.GetElement(AreaSchemeIdValue)!;

        private protected override IEnumerable<RegionMath.Source> Sources()
        {
            var elevation = Level?.Elevation ?? Point?.Z ?? 0;
            return Document.AllElements.OfType<CurveElement>()
                .Where(c => c.AreaSchemeId == AreaSchemeIdValue
                            && (c.LevelIdValue == LevelIdValue || c.SketchPlane?.GetPlane() is { } p && Math.Abs(p.Origin.Z - elevation) < 0.001))
                .Select(c => new RegionMath.Source(c.Id, c.GeometryCurve, _ => 0));
        }

        private protected override bool SharesBoundaries(SpatialElement other) => ((Area)other).AreaSchemeIdValue == AreaSchemeIdValue;

        internal override bool DependsOn(ElementId id) => base.DependsOn(id) || AreaSchemeIdValue == id;

        internal override bool VisibleIn(View view) =>
            view is ViewPlan plan && plan.AreaSchemeIdValue == AreaSchemeIdValue && plan.LevelIdValue == LevelIdValue;

        internal override void WriteJson(Utf8JsonWriter writer)
        {
            base.WriteJson(writer);
            writer.WriteNumber("areaScheme", AreaSchemeIdValue.Value);
        }

        internal override void ReadJson(JsonElement json)
        {
            base.ReadJson(json);
            AreaSchemeIdValue = Json.Id(json, "areaScheme", ElementId.InvalidElementId);
        }
    }

    // Tags: a head position, a leader flag and the tagged element.
    public class AreaTag : Element, ITransformable
    {
        XYZ _head = XYZ.Zero;
        bool _hasLeader;

        internal AreaTag(Document document) : base(document) { CategoryId = new ElementId(BuiltInCategory.OST_AreaTags); }

        internal ElementId TaggedId { get; set; } = ElementId.InvalidElementId;
        public bool HasLeader { get => _hasLeader; set { Document.CheckModifiable(); _hasLeader = value; Document.Changed(Id); } }
        public XYZ TagHeadPosition { get => _head; set { Document.CheckModifiable(); _head = value; Document.Changed(Id); } }
        public override Location Location => new LocationPoint(() => _head, p => TagHeadPosition = p);
        public void TransformBy(Transform transform) => _head = transform.OfPoint(_head);
        internal void Init(XYZ head) => _head = head;
        internal override bool DependsOn(ElementId id) => base.DependsOn(id) || TaggedId == id;
        /// <summary>
        /// A fixed 2 by 1 box around the head, whatever the view or the tag's text; in Revit a
        /// tag's box follows its tag family's graphics in the view.
        /// </summary>
        public override BoundingBoxXYZ? get_BoundingBox(View? view) => new(_head - new XYZ(1, 0.5, 0), _head + new XYZ(1, 0.5, 0));

        internal override void WriteJson(Utf8JsonWriter writer)
        {
            base.WriteJson(writer);
            writer.WriteNumber("tagged", TaggedId.Value);
            GeometryJson.WriteXyz(writer, "head", _head);
            if (_hasLeader) writer.WriteBoolean("hasLeader", true);
        }

        internal override void ReadJson(JsonElement json)
        {
            base.ReadJson(json);
            TaggedId = Json.Id(json, "tagged", ElementId.InvalidElementId);
            _head = GeometryJson.ReadXyz(json, "head", XYZ.Zero)!;
            _hasLeader = GeometryJson.Bool(json, "hasLeader");
        }
    }

    public partial class Document
    {
        /// <summary>
        /// Without a phase, rooms of every phase are candidates and the smallest enclosing one
        /// wins; in Revit, GetRoomAtPoint without a phase looks only at rooms of the project's
        /// final phase.
        /// </summary>
        public Room? GetRoomAtPoint(XYZ point) => GetRoomAtPoint(point, null);

        // The room whose region and height range contain the point (the smallest one if several do).
        public Room? GetRoomAtPoint(XYZ point, Phase? phase) =>
            AllElements.OfType<Room>()
                .Where(r => phase is null || r.PhaseId == ElementId.InvalidElementId || r.PhaseId == phase.Id)
                .Where(r => r.IsPointInRoom(point))
                .OrderBy(r => r.Area)
                .FirstOrDefault();

        // Arrangements of boundary curves, cached by their content (see RegionMath).
        internal Dictionary<string, RegionMath.Arrangement> RegionCache { get; } = [];
    }

    // Planar arrangement of boundary curves and the region around a point.
    internal static class RegionMath
    {
        // A bounding curve and the distance (along the room side normal) of the boundary from it for each
        // boundary location; `roomOnExterior` tells which side of the source the room lies on.
        internal sealed record Source(ElementId Id, Curve Curve, Func<(SpatialElementBoundaryLocation Location, bool RoomOnExterior), double> Offset)
        {
            public XYZ? Exterior { get; init; }
        }

        const double Tolerance = 1e-6;

        internal sealed class Cycle
        {
            public required List<(int From, int To, int Source)> Edges { get; init; }
            public required List<UV> Polygon { get; init; }
            public double Area { get; init; }
            public int Component { get; set; }
        }

        internal sealed class Arrangement
        {
            public required List<UV> Vertices { get; init; }
            public required List<Cycle> Cycles { get; init; }

            // Outer cycle (counter-clockwise) and the holes of the smallest region containing the point.
            public (Cycle Outer, List<Cycle> Holes)? RegionAt(UV point)
            {
                var outer = Cycles.Where(c => c.Area > Tolerance && GeometryMath.Contains(c.Polygon, point, false))
                    .OrderBy(c => c.Area).FirstOrDefault();
                if (outer is null) return null;
                var holes = new List<Cycle>();
                foreach (var hole in Cycles.Where(c => c.Area < -Tolerance && c.Component != outer.Component))
                {
                    var probe = hole.Polygon[0];
                    var parent = Cycles.Where(c => c.Area > Tolerance && c.Component != hole.Component && GeometryMath.Contains(c.Polygon, probe, false))
                        .OrderBy(c => c.Area).FirstOrDefault();
                    if (parent == outer) holes.Add(hole);
                }
                return (outer, holes);
            }
        }

        internal static Arrangement Build(IReadOnlyList<(UV A, UV B, int Source)> pieces)
        {
            var vertices = new List<UV>();
            int VertexOf(UV p)
            {
                for (var i = 0; i < vertices.Count; i++)
                    if (vertices[i].DistanceTo(p) < Tolerance * 10) return i;
                vertices.Add(p);
                return vertices.Count - 1;
            }

            foreach (var (a, b, _) in pieces) { VertexOf(a); VertexOf(b); }
            for (var i = 0; i < pieces.Count; i++)
                for (var j = i + 1; j < pieces.Count; j++)
                    if (Intersection(pieces[i].A, pieces[i].B, pieces[j].A, pieces[j].B) is { } x) VertexOf(x);

            // Split every piece at the vertices lying on it; one edge per vertex pair.
            var edges = new Dictionary<(int, int), int>();
            foreach (var (a, b, source) in pieces)
            {
                var ab = b - a;
                var length2 = ab.DotProduct(ab);
                var on = Enumerable.Range(0, vertices.Count)
                    .Where(v => GeometryMath.DistanceToSegment(vertices[v], a, b) < Tolerance * 10)
                    .OrderBy(v => (vertices[v] - a).DotProduct(ab) / length2).ToList();
                for (var k = 0; k + 1 < on.Count; k++)
                {
                    var key = on[k] < on[k + 1] ? (on[k], on[k + 1]) : (on[k + 1], on[k]);
                    if (key.Item1 != key.Item2) edges.TryAdd(key, source);
                }
            }

            // Drop dangling edges: they bound no region.
            var neighbours = Enumerable.Range(0, vertices.Count).Select(_ => new HashSet<int>()).ToList();
            foreach (var (u, v) in edges.Keys) { neighbours[u].Add(v); neighbours[v].Add(u); }
            var pruned = true;
            while (pruned)
            {
                pruned = false;
                for (var v = 0; v < vertices.Count; v++)
                {
                    if (neighbours[v].Count != 1) continue;
                    var u = neighbours[v].First();
                    neighbours[v].Clear();
                    neighbours[u].Remove(v);
                    pruned = true;
                }
            }

            // Components (union-find) and the outgoing edges of each vertex in counter-clockwise order.
            var parent = Enumerable.Range(0, vertices.Count).ToArray();
            int Find(int x) => parent[x] == x ? x : parent[x] = Find(parent[x]);
            var sorted = new List<int>[vertices.Count];
            for (var v = 0; v < vertices.Count; v++)
            {
                foreach (var u in neighbours[v]) parent[Find(u)] = Find(v);
                sorted[v] = neighbours[v].OrderBy(u => Math.Atan2(vertices[u].V - vertices[v].V, vertices[u].U - vertices[v].U)).ToList();
            }

            // Trace faces with the face on the left: after u -> v take the edge just clockwise of v -> u.
            var visited = new HashSet<(int, int)>();
            var cycles = new List<Cycle>();
            for (var start = 0; start < vertices.Count; start++)
            {
                foreach (var first in sorted[start])
                {
                    if (visited.Contains((start, first))) continue;
                    var cycle = new List<(int, int, int)>();
                    int u = start, v = first;
                    while (visited.Add((u, v)))
                    {
                        cycle.Add((u, v, edges[u < v ? (u, v) : (v, u)]));
                        var around = sorted[v];
                        var next = around[(around.IndexOf(u) - 1 + around.Count) % around.Count];
                        (u, v) = (v, next);
                    }
                    var polygon = cycle.Select(e => vertices[e.Item1]).ToList();
                    cycles.Add(new Cycle { Edges = cycle, Polygon = polygon, Area = GeometryMath.SignedArea(polygon), Component = Find(start) });
                }
            }
            return new Arrangement { Vertices = vertices, Cycles = cycles };
        }

        // Intersection point of two segments (also where one ends on the other); null if none or parallel.
        static UV? Intersection(UV a, UV b, UV c, UV d)
        {
            var r = b - a;
            var s = d - c;
            var denominator = r.U * s.V - r.V * s.U;
            if (Math.Abs(denominator) < 1e-12) return null;
            var ac = c - a;
            var t = (ac.U * s.V - ac.V * s.U) / denominator;
            var w = (ac.U * r.V - ac.V * r.U) / denominator;
            const double slack = 1e-9;
            return t >= -slack && t <= 1 + slack && w >= -slack && w <= 1 + slack ? a + r * t : null;
        }

        // Boundary loops of the region around `point` formed by the sources, at a boundary location.
        internal static List<List<BoundarySegment>>? Boundary(Document document, IEnumerable<Source> sourceList,
            UV point, SpatialElementBoundaryLocation location, IEnumerable<UV>? taken = null)
        {
            var sources = sourceList.ToList();
            var pieces = new List<(UV, UV, int)>();
            for (var i = 0; i < sources.Count; i++)
            {
                var points = sources[i].Curve.Tessellate();
                for (var k = 0; k + 1 < points.Count; k++)
                    pieces.Add((new UV(points[k].X, points[k].Y), new UV(points[k + 1].X, points[k + 1].Y), i));
            }
            var key = string.Join(";", pieces.Select(p => FormattableString.Invariant($"{p.Item1.U:R},{p.Item1.V:R},{p.Item2.U:R},{p.Item2.V:R},{sources[p.Item3].Id}")));
            if (!document.RegionCache.TryGetValue(key, out var arrangement))
            {
                if (document.RegionCache.Count > 256) document.RegionCache.Clear();
                document.RegionCache[key] = arrangement = Build(pieces);
            }
            if (arrangement.RegionAt(point) is not { } region) return null;
            if (taken?.Any(p => arrangement.RegionAt(p)?.Outer == region.Outer) == true) return null;
            var (outer, holes) = region;
            var z = sources.Count > 0 ? sources[0].Curve.GetEndPoint(0).Z : 0;
            var loops = new List<List<BoundarySegment>> { Loop(arrangement, outer, sources, location, z) };
            loops.AddRange(holes.Select(h => Loop(arrangement, h, sources, location, z)));
            return loops.Where(l => l.Count > 0).ToList();
        }

        // One loop: merge edges of the same source, move each off its source to the boundary location, re-intersect.
        static List<BoundarySegment> Loop(Arrangement arrangement, Cycle cycle, List<Source> sources, SpatialElementBoundaryLocation location, double z)
        {
            // Runs of consecutive edges with the same source, starting at a source change.
            var edges = cycle.Edges;
            var shift = edges.FindIndex(e => e.Source != edges[(edges.IndexOf(e) - 1 + edges.Count) % edges.Count].Source);
            if (shift > 0) edges = [.. edges.Skip(shift), .. edges.Take(shift)];
            var runs = new List<(UV From, UV To, UV Mid, int Source)>();
            foreach (var edge in edges)
            {
                var from = arrangement.Vertices[edge.From];
                var to = arrangement.Vertices[edge.To];
                if (runs.Count > 0 && runs[^1].Source == edge.Source && (sources[edge.Source].Curve is Arc || Collinear(runs[^1].From, runs[^1].To, to)))
                    runs[^1] = (runs[^1].From, to, runs[^1].Mid, edge.Source);
                else runs.Add((from, to, (from + to) / 2, edge.Source));
            }

            // Offset of each run toward the region (its left side).
            var lines = runs.Select(run =>
            {
                var direction = (run.To - run.From).Normalize();
                var left = new UV(-direction.V, direction.U);
                var source = sources[run.Source];
                var exterior = source.Exterior;
                var roomOnExterior = exterior is not null && left.U * exterior.X + left.V * exterior.Y > 0;
                var offset = source.Offset((location, roomOnExterior));
                return (From: run.From + left * offset, To: run.To + left * offset, Direction: direction, Left: left, Offset: offset, run.Source, Original: run);
            }).ToList();

            var segments = new List<BoundarySegment>();
            var points = new List<UV>();
            var n = lines.Count;
            // Start point of each run: the meeting point with the previous run (a step between parallel runs).
            var starts = new UV[n];
            var steps = new (UV, UV, int)?[n];
            for (var i = 0; i < n; i++)
            {
                var previous = lines[(i - 1 + n) % n];
                var current = lines[i];
                var cross = previous.Direction.U * current.Direction.V - previous.Direction.V * current.Direction.U;
                if (Math.Abs(cross) < 1e-9)
                {
                    starts[i] = current.From;
                    if (previous.To.DistanceTo(current.From) > Tolerance) steps[i] = (previous.To, current.From, current.Source);
                    continue;
                }
                var d = current.From - previous.From;
                var t = (d.U * current.Direction.V - d.V * current.Direction.U) / cross;
                starts[i] = previous.From + previous.Direction * t;
            }
            for (var i = 0; i < n; i++)
            {
                var end = steps[(i + 1) % n] is { } step ? step.Item1 : starts[(i + 1) % n];
                // A step between parallel runs at different offsets comes before the run.
                if (steps[i] is (var a, var b, var s) && a.DistanceTo(b) > Curve.ShortTolerance)
                    segments.Add(new BoundarySegment(Line.CreateBound(At(a, z), At(b, z)), sources[s].Id));
                var from = starts[i];
                if (from.DistanceTo(end) < Curve.ShortTolerance) continue;
                var line = lines[i];
                Curve curve;
                // Segments come from tessellated pieces: along an arc source, an arc through the
                // offset midpoint, or a straight line if Arc.Create fails; along any other curved
                // source, one straight line per tessellation piece. Revit's segments follow the
                // bounding element's own curve.
                if (sources[line.Source].Curve is Arc arc)
                {
                    var mid = line.Original.Mid;
                    var onArc = arc.Project(new XYZ(mid.U, mid.V, arc.Center.Z)).XYZPoint;
                    var radial = new UV(onArc.X - arc.Center.X, onArc.Y - arc.Center.Y).Normalize();
                    var sign = radial.DotProduct(line.Left) >= 0 ? 1 : -1;
                    var offsetMid = new UV(onArc.X, onArc.Y) + radial * (sign * line.Offset);
                    try { curve = Arc.Create(At(from, z), At(end, z), At(offsetMid, z)); }
                    catch (Exceptions.ApplicationException) { curve = Line.CreateBound(At(from, z), At(end, z)); }
                }
                else curve = Line.CreateBound(At(from, z), At(end, z));
                segments.Add(new BoundarySegment(curve, sources[line.Source].Id));
            }
            return segments;
        }

        static bool Collinear(UV a, UV b, UV c) => Math.Abs((b.U - a.U) * (c.V - a.V) - (b.V - a.V) * (c.U - a.U)) < 1e-9 * Math.Max(1, a.DistanceTo(c));

        static XYZ At(UV p, double z) => new(p.U, p.V, z);

        internal static double Area(List<List<BoundarySegment>> loops)
        {
            double Signed(List<BoundarySegment> loop) =>
                GeometryMath.SignedArea(loop.SelectMany(s => { var t = s.GetCurve().Tessellate(); return t.Take(t.Count - 1); })
                    .Select(p => new UV(p.X, p.Y)).ToList());
            if (loops.Count == 0) return 0;
            return Math.Max(0, Math.Abs(Signed(loops[0])) - loops.Skip(1).Sum(l => Math.Abs(Signed(l))));
        }

        // Walls as boundary sources: the distance from the location line to each boundary location on the room's side.
        internal static Source WallSource(Wall wall)
        {
            var info = wall.CurveInfo;
            var (exterior, core, _) = wall.Structure?.Parts() ?? (0, info.Width, 0);
            var k = info.FromExterior;
            var w = info.Width;
            return new Source(wall.Id, info.Curve, q =>
            {
                var s = q.RoomOnExterior ? 1 : -1;
                return q.Location switch
                {
                    SpatialElementBoundaryLocation.Center => s * (k - w / 2),
                    SpatialElementBoundaryLocation.CoreCenter => s * (k - exterior - core / 2),
                    SpatialElementBoundaryLocation.CoreBoundary => q.RoomOnExterior ? k - exterior : exterior + core - k,
                    _ => q.RoomOnExterior ? k : w - k,
                };
            }) { Exterior = info.Exterior };
        }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
        double _baseOffset;
        double _limitOffset = 8.0;

        internal Room(Document document) : base(document)
        {
            CategoryId = new ElementId(BuiltInCategory.OST_Rooms);
            AddParameter(BuiltInParameter.ROOM_UPPER_LEVEL);
            AddParameter(BuiltInParameter.ROOM_VOLUME, StorageType.Double, () => Volume, null);
            AddParameter(BuiltInParameter.ROOM_HEIGHT, StorageType.Double, () => UnboundedHeight, null);
        }

        Level? UpperLimit => Document.GetElement(get_Parameter(BuiltInParameter.ROOM_UPPER_LEVEL)?.AsElementId() ?? ElementId.InvalidElementId) as Level ?? Level;

        double BaseElevation => (Level?.Elevation ?? Point?.Z ?? 0) + _baseOffset;
        double UnboundedHeight => (UpperLimit?.Elevation ?? BaseElevation) + _limitOffset - BaseElevation;
        /// <summary>
        /// Always area times unbounded height here; in Revit, volume is computed only when volume
        /// computation is turned on in the area and volume settings, and bounding floors, ceilings
        /// and roofs cut it.
        /// </summary>
        double Volume => Area * UnboundedHeight;

        internal ElementId PhaseId => get_Parameter(BuiltInParameter.ROOM_PHASE)?.AsElementId() ?? ElementId.InvalidElementId;

        private protected override SpatialElementBoundaryLocation DefaultBoundaryLocation =>
            AreaVolumeSettings.GetAreaVolumeSettings(Document).GetSpatialElementBoundaryLocation(SpatialElementType.Room);

        // Walls on the room's level whose height spans its base (plus 0.01 ft).
        private protected override IEnumerable<RegionMath.Source> Sources()
        {
            // Every wall whose height spans the base counts, whatever its level, with no
            // room-bounding check; in Revit, room separation lines also bound rooms, and a wall
            // with Room Bounding turned off does not.
            var z = BaseElevation + 0.01;
            return Document.AllElements.OfType<Wall>()
                .Where(w => w.Bottom <= z && w.Top > z)
                .Select(RegionMath.WallSource);
        }

        internal bool IsPointInRoom(XYZ point)
        {
            if (Point is null || point.Z < BaseElevation - 1e-6 || point.Z > BaseElevation + UnboundedHeight + 1e-6) return false;
            var loops = Boundary(SpatialElementBoundaryLocation.Finish);
            if (loops is null || loops.Count == 0) return false;
            UV Flat(XYZ p) => new(p.X, p.Y);
            List<UV> Polygon(List<BoundarySegment> loop) =>
                loop.SelectMany(s => { var t = s.GetCurve().Tessellate(); return t.Take(t.Count - 1); }).Select(Flat).ToList();
            return GeometryMath.Contains(Polygon(loops[0]), Flat(point), true)
                   && !loops.Skip(1).Any(h => GeometryMath.Contains(Polygon(h), Flat(point), false));
        }

        internal override bool VisibleIn(View view) =>
            view is ViewPlan { IsTemplate: false } plan && plan.AreaSchemeIdValue == ElementId.InvalidElementId && plan.LevelIdValue == LevelIdValue
            || view.ViewType is ViewType.Section or ViewType.Elevation or ViewType.ThreeD && view.ShowsModel(this);

        public override BoundingBoxXYZ? get_BoundingBox(View? view)
        {
            var loops = Boundary(SpatialElementBoundaryLocation.Finish);
            if (loops is null || loops.Count == 0) return null;
            var points = loops[0].SelectMany(s => s.GetCurve().Tessellate()).ToList();
            return BoundingBoxXYZ.Of(points.Select(p => new XYZ(p.X, p.Y, BaseElevation))
                .Concat(points.Select(p => new XYZ(p.X, p.Y, BaseElevation + UnboundedHeight))));
        }

        internal override void WriteJson(Utf8JsonWriter writer)
        {
            base.WriteJson(writer);
            if (_baseOffset != 0) writer.WriteNumber("baseOffset", _baseOffset);
            writer.WriteNumber("limitOffset", _limitOffset);
        }

        internal override void ReadJson(JsonElement json)
        {
            base.ReadJson(json);
            _baseOffset = GeometryJson.Double(json, "baseOffset");
            _limitOffset = GeometryJson.Double(json, "limitOffset", 8.0);
        }
    }

    public class RoomTag : Element, ITransformable
    {
        XYZ _head = XYZ.Zero;

        internal RoomTag(Document document) : base(document) { CategoryId = new ElementId(BuiltInCategory.OST_RoomTags); }

        internal ElementId TaggedId { get; set; } = ElementId.InvalidElementId;
        public Room? Room => Document.GetElement(TaggedId) as Room;
        /// <summary>
        /// Always false: a tag here only refers to a room in its own document, while in Revit it is
        /// true for a tag of a room in a linked model.
        /// </summary>
        public bool IsTaggingLink => false;
        public override Location Location => new LocationPoint(() => _head, p => { Document.CheckModifiable(); _head = p; Document.Changed(Id); });
        public void TransformBy(Transform transform) => _head = transform.OfPoint(_head);
        internal override bool DependsOn(ElementId id) => base.DependsOn(id) || TaggedId == id;
        /// <summary>
        /// Fixed 2 by 1 box around the head and the view is ignored, unlike Revit, where the tag
        /// family's graphics in that view size the box.
        /// </summary>
        public override BoundingBoxXYZ? get_BoundingBox(View? view) => new(_head - new XYZ(1, 0.5, 0), _head + new XYZ(1, 0.5, 0));

        internal override void WriteJson(Utf8JsonWriter writer)
        {
            base.WriteJson(writer);
            writer.WriteNumber("tagged", TaggedId.Value);
            GeometryJson.WriteXyz(writer, "head", _head);
        }

        internal override void ReadJson(JsonElement json)
        {
            base.ReadJson(json);
            TaggedId = Json.Id(json, "tagged", ElementId.InvalidElementId);
            _head = GeometryJson.ReadXyz(json, "head", XYZ.Zero)!;
        }
    }
}
