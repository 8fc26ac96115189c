using System;
using System.Collections.Generic;
using System.Linq;
using GalveTec.Contracts.Geometry;

namespace GalveTec.Core.Parcel;

/// <summary>
/// Several parcels, one new one shaped by their outside boundary.
///
/// Everything is done in the metric frame of the shared case, and a vertex
/// only counts as touched when it lies on a segment of the other polygon by
/// a margin inside the shared point tolerance - so a point that merely grazes
/// a line, or two corners that are 40 cm apart and two different parcels,
/// stays where it is.
/// </summary>
public static class ParcelMerger
{
    // The shared point tolerance: generous against rounded northings,
    // negligible against any parcel.
    private const double SnapToleranceMm = 50;

    private const double OnEdgeToleranceMm = 50;

    public static ParcelMergeResult Merge(IReadOnlyList<ParcelPlan> parcels)
    {
        if (parcels.Count < 2)
            return ParcelMergeResult.Failed(ParcelMergeError.TooFewParcels,
                $"{parcels.Count} parsel.");

        // Parcels in different Transverse Mercator zones have coordinates that cannot be compared.
        // Any mismatch therefore stops the merge before any geometry is done.
        var zone = parcels[0].CentralMeridian;
        if (parcels.Any(p => p.CentralMeridian != zone))
            return ParcelMergeResult.Failed(
                ParcelMergeError.DifferentZones,
                string.Join(", ", parcels.Select(p => $"TM{p.CentralMeridian}").Distinct()));

        // Outlines are stored in millimetres relative to the survey origin. Absolute turns them
        // into metres in the shared frame, so all rings can be compared with each other.
        var rings = parcels.Select(Absolute).ToList();
        var snapper = new PointSnapper(SnapToleranceMm / 1000.0);
        // Snapping happens before splitting, so corners within 50 mm become the same instance.
        // SplitAtTouchingVertices, and later the PointIndex dictionary, then compare exact values.
        rings = rings.Select(ring => ring.Select(snapper.Snap).ToList()).ToList();

        // The shared side is often passed over at one point on one drawing
        // and at three points on another. Making both sides run through the
        // same vertices is what turns two polygons that almost touch into
        // two that genuinely share an edge.
        rings = SplitAtTouchingVertices(rings);

        // The index reuses the same snapper. A vertex inserted by splitting therefore maps onto a
        // point that is already known, within 50 mm, rather than getting a new id.
        var index = new PointIndex(snapper);
        var ringIds = rings.Select(ring => ring.Select(index.IdOf).ToList()).ToList();

        var components = AdjacencyGroups(ringIds);
        // Parcels that do not all share sides are never merged. The caller instead gets the
        // closest gap between every pair of groups, smallest first.
        if (components.Count > 1)
        {
            return ParcelMergeResult.Failed(
                ParcelMergeError.NotAdjacent,
                $"{components.Count} ayrı grup.") with
            {
                Gaps = GapsBetween(components, rings, parcels),
            };
        }

        if (!TryMergeGroup(ringIds, index, out var outline, out var removed))
            return ParcelMergeResult.Failed(ParcelMergeError.BoundariesDoNotMatch);

        return BuildPlan(parcels, outline, zone, removed);
    }

    /// <summary>
    /// How far apart the groups of parcels that do not touch are, pair by
    /// pair: their two outlines closest together.
    /// </summary>
    private static List<ParcelGap> GapsBetween(
        List<List<int>> components,
        List<List<Point2D>> rings,
        IReadOnlyList<ParcelPlan> parcels)
    {
        string Label(List<int> members) => string.Join(" + ",
            members.Select(i => parcels[i].Attributes.AdaParsel is { } a && a.Length > 0 ? a : "?"));

        var gaps = new List<ParcelGap>();
        for (var a = 0; a < components.Count; a++)
            for (var b = a + 1; b < components.Count; b++)
            {
                // The closest approach between two groups is the minimum over every pair of their
                // member rings.
                var metres = components[a]
                    .SelectMany(i => components[b].Select(j => Distance(rings[i], rings[j])))
                    .Min();
                gaps.Add(new ParcelGap(Label(components[a]), Label(components[b]), metres));
            }

        return gaps
            .OrderBy(g => g.DistanceM)
            .ToList();
    }

    /// <summary>
    /// Closest approach of two closed outlines: over every segment of
    /// either, the nearest point on the other.
    ///
    /// Every pairing contributes a candidate, but taken together they cover
    /// all of them - a minimum lies either on a segment of one paired with a
    /// segment of the other, or it is the point-to-segment distance of an
    /// endpoint of one from the other, and both kinds are here.
    /// </summary>
    private static double Distance(List<Point2D> a, List<Point2D> b)
    {
        var best = double.MaxValue;
        for (var i = 0; i < a.Count; i++)
            for (var j = 0; j < b.Count; j++)
            {
                best = Math.Min(best, PointToSegment(a[i], b[j], b[(j + 1) % b.Count]));
                best = Math.Min(best, PointToSegment(b[j], a[i], a[(i + 1) % a.Count]));
            }
        return best;
    }

    private static double PointToSegment(Point2D p, Point2D start, Point2D end)
    {
        var dx = end.X - start.X;
        var dy = end.Y - start.Y;
        var length2 = dx * dx + dy * dy;

        // A segment of zero length falls back to t = 0, the distance to its start, which avoids
        // dividing by zero.
        var t = length2 <= 0 ? 0 : Math.Clamp(
            ((p.X - start.X) * dx + (p.Y - start.Y) * dy) / length2, 0, 1);

        return Distance(p, new Point2D(start.X + t * dx, start.Y + t * dy));
    }

    /// <summary>
    /// Union-find over "these two parcels have a side in common", which is
    /// exactly an edge that appears in one ring read forwards and in another
    /// read backwards. This finds the subsets that touch each other.
    /// </summary>
    private static List<List<int>> AdjacencyGroups(List<List<int>> ringIds)
    {
        var sharedEdges = new Dictionary<(int A, int B), List<int>>();
        for (var ring = 0; ring < ringIds.Count; ring++)
        {
            var ids = ringIds[ring];
            for (var i = 0; i < ids.Count; i++)
            {
                var edge = (ids[i], ids[(i + 1) % ids.Count]);
                // A side that collapsed to one id after snapping has no direction. It is skipped
                // both here and in TryMergeGroup.
                if (edge.Item1 == edge.Item2) continue;
                if (!sharedEdges.TryGetValue(edge, out var owners))
                    sharedEdges[edge] = owners = [];
                owners.Add(ring);
            }
        }

        var parent = Enumerable.Range(0, ringIds.Count).ToArray();
        // Two rings are joined only when one walks a side forwards and another walks it backwards.
        // A side walked the same way by both counts as an overlap, not a shared side.
        foreach (var ((start, end), owners) in sharedEdges)
            if (sharedEdges.TryGetValue((end, start), out var reversed))
                foreach (var a in owners)
                    foreach (var b in reversed)
                        if (a != b)
                            parent[Find(parent, a)] = Find(parent, b);

        return Enumerable.Range(0, ringIds.Count)
            .GroupBy(i => Find(parent, i))
            .Select(group => group.ToList())
            .ToList();
    }

    private static int Find(int[] parent, int x)
        => parent[x] == x ? x : parent[x] = Find(parent, parent[x]);

    /// <summary>
    /// The outline of the group: every directed edge of every ring is
    /// counted, an edge that also appears the other way round is a side two
    /// parcels share and cancels out, and what is left is chained into one
    /// closed loop from which vertices on a straight line are dropped.
    /// </summary>
    private static bool TryMergeGroup(
        List<List<int>> ringIds,
        PointIndex index,
        out List<Point2D> outline,
        out int removed)
    {
        outline = [];

        // Every directed edge of every ring, once per ring that uses it.
        var edgeCount = new Dictionary<(int A, int B), int>();
        removed = 0;

        foreach (var ring in ringIds)
            for (var i = 0; i < ring.Count; i++)
            {
                var edge = (ring[i], ring[(i + 1) % ring.Count]);
                if (edge.Item1 == edge.Item2) continue;
                edgeCount[edge] = edgeCount.GetValueOrDefault(edge) + 1;
            }

        var boundary = new Dictionary<int, List<int>>();
        foreach (var ((start, end), count) in edgeCount)
        {
            var opposite = edgeCount.GetValueOrDefault((end, start));
            var unmatched = count - opposite;

            if (unmatched <= 0)
            {
                // A side two of the parcels share: it cancels out. Each such
                // pair is counted once, from the direction whose start has
                // the lower id.
                if (start < end) removed += Math.Min(count, opposite);
                continue;
            }

            if (!boundary.TryGetValue(start, out var targets))
                boundary[start] = targets = [];
            for (var i = 0; i < unmatched; i++)
                targets.Add(end);
        }

        if (!TryChain(boundary, out var loop, out var detail))
            return false;

        outline = DropCollinear(loop.Select(index.PointOf).ToList());

        // Fewer than three vertices cannot enclose an area, so the result counts as a failure.
        return outline.Count >= 3;
    }

    private static List<Point2D> Absolute(ParcelPlan plan)
        => plan.Outline
            .Select(p => new Point2D(
                plan.SurveyEastingM + p.X / 1000.0,
                plan.SurveyNorthingM + p.Y / 1000.0))
            .ToList();

    private static List<List<Point2D>> SplitAtTouchingVertices(List<List<Point2D>> rings)
    {
        var allPoints = rings.SelectMany(r => r).ToList();
        var tolerance = OnEdgeToleranceMm / 1000.0;

        return rings.Select(ring =>
        {
            var result = new List<Point2D>(ring.Count);
            for (var i = 0; i < ring.Count; i++)
            {
                var start = ring[i];
                var end = ring[(i + 1) % ring.Count];
                result.Add(start);

                // Points of any ring that lie on this edge, ordered along it.
                var onEdge = allPoints
                    .Where(p => IsStrictlyOnSegment(p, start, end, tolerance))
                    .Distinct()
                    .OrderBy(p => Distance(start, p))
                    .ToList();
                result.AddRange(onEdge);
            }
            return result;
        }).ToList();
    }

    private static bool IsStrictlyOnSegment(Point2D point, Point2D start, Point2D end, double tolerance)
    {
        // Points within tolerance of either end are rejected. A neighbouring corner is already the
        // endpoint, so it is never inserted a second time as an interior split point.
        if (Distance(point, start) < tolerance || Distance(point, end) < tolerance)
            return false;

        var dx = end.X - start.X;
        var dy = end.Y - start.Y;
        var length2 = dx * dx + dy * dy;
        if (length2 <= 0) return false;

        var t = ((point.X - start.X) * dx + (point.Y - start.Y) * dy) / length2;
        // A strict 0 < t < 1 means only the interior of the segment counts. Together with the
        // endpoint check above, this keeps a ring's own vertices from being inserted into its own
        // edges.
        if (t <= 0 || t >= 1) return false;

        var nearestX = start.X + t * dx;
        var nearestY = start.Y + t * dy;
        var distance = Math.Sqrt((point.X - nearestX) * (point.X - nearestX)
            + (point.Y - nearestY) * (point.Y - nearestY));

        return distance < tolerance;
    }

    /// <summary>
    /// Joins the boundary edges head to tail into one closed curve without
    /// inventing any. Edges left over once the curve closes mean the parcels
    /// do not form one block, and the chain fails.
    /// </summary>
    private static bool TryChain(
        Dictionary<int, List<int>> boundary,
        out List<int> loop,
        out string? detail)
    {
        loop = [];
        detail = null;

        var edgeTotal = boundary.Values.Sum(t => t.Count);
        if (edgeTotal == 0)
        {
            detail = "Dış sınır kalmadı; parseller tamamen üst üste olabilir.";
            return false;
        }

        // Starting anywhere would already be enough, since joining head to
        // tail from a vertex either returns to it or leaves a stray edge -
        // but from the lowest point id the same inputs always give the same
        // outline, and so the same file.
        var start = boundary.Keys.Min();
        var current = start;
        // The loop is allowed one step more than there are edges. A walk that has not come back to
        // start by then is circling on a sub-loop that does not pass through it.
        for (var steps = 0; steps <= edgeTotal; steps++)
        {
            if (!boundary.TryGetValue(current, out var targets) || targets.Count == 0)
            {
                detail = "Sınır kapanmadı; parseller bitişik olmayabilir.";
                return false;
            }

            // In a well-formed block an edge shared between two parcels is
            // matched by the reverse edge in the other, so whatever remains
            // is the outer curve. Taking the first target is deterministic
            // enough; the count check below catches anything ambiguous.
            var next = targets[0];
            targets.RemoveAt(0);

            if (next == start)
            {
                // The loop holds each vertex once. The vertices are added as "next" and start is
                // put at the front only when the loop closes, so a square with 4 boundary edges
                // gives 4 ids here.
                loop.Insert(0, start);
            }
            else
            {
                loop.Add(next);
                current = next;
                continue;
            }

            // Coming back to start only proves that one loop closed. Comparing the edges used
            // against edgeTotal catches a second, separate loop, for instance a hole or a group
            // that only touches at a corner, which would otherwise be dropped without a word.
            if (loop.Count != edgeTotal)
            {
                detail = $"Birleşim tek parça değil ({edgeTotal - loop.Count} kenar dışarıda kaldı).";
                return false;
            }
            return true;
        }

        detail = "Sınır kendi üzerine kapandı.";
        return false;
    }

    private static ParcelMergeResult BuildPlan(
        IReadOnlyList<ParcelPlan> parcels,
        List<Point2D> outline,
        int zone,
        int removed)
    {
        // Turned so that the signed area comes out positive.
        var ordered = new List<Point2D>(outline);
        var area = SignedArea(ordered);
        // The outline is turned counter-clockwise if needed. After that the area is positive, and
        // the centroid's division by 6·area keeps the correct sign.
        if (area < 0)
        {
            ordered.Reverse();
            area = -area;
        }

        var centre = Centroid(ordered, area);

        // The merged outline is stored like its inputs, in millimetres relative to its own
        // centroid, which becomes the new survey origin.
        var relative = ordered
            .Select(p => new Point2D((p.X - centre.X) * 1000.0, (p.Y - centre.Y) * 1000.0))
            .ToList();

        var merged = new ParcelPlan(
            relative,
            centre.X,
            centre.Y,
            zone,
            TurkishTransverseMercator.EpsgFor(zone),
            area,
            MergeAttributes(parcels));

        return new ParcelMergeResult(merged, ParcelMergeError.None, null, removed);
    }

    /// <summary>
    /// A value all parcels agree on is kept, one they disagree on is left
    /// empty; block, parcel and sheet numbers are listed together instead.
    /// Empty values never decide anything. The declared area is the sum,
    /// as long as every parcel has one.
    /// </summary>
    private static ParcelAttributes MergeAttributes(IReadOnlyList<ParcelPlan> parcels)
    {
        var all = parcels.Select(p => p.Attributes).ToList();

        string Common(Func<ParcelAttributes, string> pick)
        {
            var values = all.Select(pick).Where(v => v.Length > 0).Distinct().ToList();
            return values.Count == 1 ? values[0] : "";
        }

        string Joined(Func<ParcelAttributes, string> pick)
            => string.Join(", ", all.Select(pick).Where(v => v.Length > 0).Distinct());

        var areas = all.Select(a => a.DeclaredAreaM2).ToList();
        // The declared area is the sum only if every parcel declares one. A single missing value
        // makes it null rather than a partial sum.
        double? declared = areas.All(a => a.HasValue) ? areas.Sum(a => a!.Value) : null;

        // Block numbers are kept as a single value when they agree. When they differ they are
        // listed, as parcel and sheet numbers always are.
        var ada = Common(a => a.Ada);

        return new ParcelAttributes(
            Il: Common(a => a.Il),
            Ilce: Common(a => a.Ilce),
            Mahalle: Common(a => a.Mahalle),
            Ada: ada.Length > 0 ? ada : Joined(a => a.Ada),
            Parsel: Joined(a => a.Parsel),
            Nitelik: Common(a => a.Nitelik),
            Mevkii: Common(a => a.Mevkii),
            Pafta: Joined(a => a.Pafta),
            DeclaredAreaM2: declared);
    }

    private static List<Point2D> DropCollinear(List<Point2D> points)
    {
        var kept = new List<Point2D>(points);
        var changed = true;
        // At most three vertices are left, so the outline never drops below a triangle. The scan
        // restarts after each removal because the neighbours of the removed vertex change.
        while (changed && kept.Count > 3)
        {
            changed = false;
            for (var i = 0; i < kept.Count; i++)
            {
                var previous = kept[(i - 1 + kept.Count) % kept.Count];
                var current = kept[i];
                var next = kept[(i + 1) % kept.Count];

                // The 0.01 m tolerance here is much tighter than the 50 mm used when splitting. It
                // only removes vertices that lie on a straight line, which are mostly the split
                // points added earlier, and leaves real slight bends in place.
                if (IsStrictlyOnSegment(current, previous, next, 0.01))
                {
                    kept.RemoveAt(i);
                    changed = true;
                    break;
                }
            }
        }
        return kept;
    }

    private static double Distance(Point2D a, Point2D b)
        => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

    private static double SignedArea(IReadOnlyList<Point2D> points)
    {
        var sum = 0.0;
        for (var i = 0; i < points.Count; i++)
        {
            var a = points[i];
            var b = points[(i + 1) % points.Count];
            sum += a.X * b.Y - b.X * a.Y;
        }
        return sum / 2.0;
    }

    private static Point2D Centroid(IReadOnlyList<Point2D> points, double area)
    {
        var cx = 0.0;
        var cy = 0.0;
        for (var i = 0; i < points.Count; i++)
        {
            var a = points[i];
            var b = points[(i + 1) % points.Count];
            var cross = a.X * b.Y - b.X * a.Y;
            cx += (a.X + b.X) * cross;
            cy += (a.Y + b.Y) * cross;
        }
        return new Point2D(cx / (6 * area), cy / (6 * area));
    }

    private sealed class PointSnapper(double tolerance)
    {
        private readonly List<Point2D> _known = [];

        public Point2D Snap(Point2D point)
        {
            // The first known point within tolerance wins. The result can therefore depend on the
            // input order when points form a chain less than 50 mm apart.
            foreach (var known in _known)
                if (Distance(known, point) <= tolerance)
                    return known;

            _known.Add(point);
            return point;
        }
    }

    private sealed class PointIndex(PointSnapper snapper)
    {
        private readonly List<Point2D> _points = [];
        private readonly Dictionary<Point2D, int> _ids = [];

        public int IdOf(Point2D point)
        {
            var snapped = snapper.Snap(point);
            if (_ids.TryGetValue(snapped, out var id))
                return id;
            id = _points.Count;
            _points.Add(snapped);
            _ids[snapped] = id;
            return id;
        }

        public Point2D PointOf(int id) => _points[id];
    }
}
