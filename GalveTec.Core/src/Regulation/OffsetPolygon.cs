using GalveTec.Contracts.Geometry;

namespace GalveTec.Core.Regulation;

/// <summary>
/// A space's boundary moved outward by each edge's <see cref="RoomEdge.OffsetMm"/>, with miter
/// joints between the offset edges, and the areas of the offset and the original outline.
/// </summary>
public static class OffsetPolygon
{
    private const double Epsilon = 1e-6;

    /// <summary>Gross area (m²): the area of the offset polygon.</summary>
    public static double GrossAreaM2(IReadOnlyList<RoomEdge> loop)
    {
        // Fewer than three edges give 0 instead of the exception Normalise would throw. Dividing
        // by 1,000,000 turns mm² into m²: a 5000 × 4000 mm outline is 20 m².
        return loop.Count < 3 ? 0 : Math.Abs(SignedArea(Offset(loop))) / 1_000_000;
    }

    /// <summary>Net area (m²): the area of the edges' start points.</summary>
    public static double NetAreaM2(IReadOnlyList<RoomEdge> loop)
    {
        // Only the start points are used, so each edge's end is taken to be the next edge's start.
        // Abs makes the result independent of the winding direction.
        return loop.Count < 3 ? 0 : Math.Abs(SignedArea(loop.Select(e => e.Start).ToList())) / 1_000_000;
    }

    /// <summary>
    /// The offset polygon (mm), counter-clockwise. For each vertex, the intersection of the
    /// incoming and outgoing offset lines. Parallel neighbours with equal offsets contribute the
    /// outgoing line's start, otherwise both endpoints; a miter farther from the corner than the
    /// bound is replaced by both endpoints as well.
    /// </summary>
    public static IReadOnlyList<Point2D> Offset(IReadOnlyList<RoomEdge> loop)
    {
        List<RoomEdge> edges = Normalise(loop);
        int n = edges.Count;
        // Room for n points plus a few extra, because parallel or over-long corners add two points
        // instead of one.
        var result = new List<Point2D>(n + 4);
        // The largest offset sets how far a miter may sit from its corner before it is replaced.
        double maxOverhang = edges.Max(e => Math.Abs(e.OffsetMm));
        for (int i = 0; i < n; i++)
        {
            RoomEdge previous = edges[(i - 1 + n) % n];
            RoomEdge current = edges[i];
            (Point2D pa, Point2D pb) = OffsetLine(previous);
            (Point2D ca, Point2D cb) = OffsetLine(current);

            Point2D previousDir = Direction(pa, pb);
            Point2D currentDir = Direction(ca, cb);
            // A cross product near zero means the two offset edges run in the same or opposite
            // directions, where no single intersection point exists.
            bool parallel = Math.Abs(previousDir.X * currentDir.Y - previousDir.Y * currentDir.X) < 1e-9;
            if (parallel)
            {
                // With equal offsets the two lines meet end to start, so one point is enough; with
                // unequal offsets a step joins them.
                if (Math.Abs(previous.OffsetMm - current.OffsetMm) < Epsilon)
                {
                    result.Add(ca);
                }
                else
                {
                    result.Add(pb);
                    result.Add(ca);
                }
                continue;
            }

            Point2D miter = Intersect(pa, previousDir, ca, currentDir);
            // Example: with a largest offset of 200 mm the bound is 601 mm. The Max with 1 keeps a
            // small bound when all offsets are zero.
            double bound = 3 * Math.Max(maxOverhang, 1) + 1;
            // A sharp corner sends the miter far out, and cutting it there keeps the gross area
            // from spiking.
            if (Distance(miter, current.Start) > bound)
            {
                result.Add(pb);
                result.Add(ca);
            }
            else
            {
                result.Add(miter);
            }
        }
        return result;
    }

    /// <summary>Degenerate edges drop out; a clockwise loop is reversed with its offsets (the interior stays the interior).</summary>
    private static List<RoomEdge> Normalise(IReadOnlyList<RoomEdge> loop)
    {
        List<RoomEdge> edges = loop.Where(e => Distance(e.Start, e.End) > Epsilon).ToList();
        if (edges.Count < 3)
        {
            throw new ArgumentException("Poligon için en az üç kenar gerekir.", nameof(loop));
        }
        // A positive signed area means counter-clockwise. A zero area is also kept as it is.
        if (SignedArea(edges.Select(e => e.Start).ToList()) >= 0)
        {
            return edges;
        }
        edges.Reverse();
        // Start and end are swapped as well as the order, so each edge keeps its own offset and
        // now runs counter-clockwise.
        return edges.Select(e => new RoomEdge(e.End, e.Start, e.OffsetMm)).ToList();
    }

    /// <summary>The edge moved away from the interior (outward normal = counter-clockwise direction rotated by −90°).</summary>
    private static (Point2D A, Point2D B) OffsetLine(RoomEdge edge)
    {
        Point2D d = Direction(edge.Start, edge.End);
        // A (x, y) direction turned by −90° gives (y, −x), which points outward on a
        // counter-clockwise loop; a negative offset moves the edge inward.
        double nx = d.Y * edge.OffsetMm;
        double ny = -d.X * edge.OffsetMm;
        return (new Point2D(edge.Start.X + nx, edge.Start.Y + ny),
            new Point2D(edge.End.X + nx, edge.End.Y + ny));
    }

    private static Point2D Direction(Point2D a, Point2D b)
    {
        double length = Distance(a, b);
        // A zero-length edge gets a zero direction, so it has no offset and passes the parallel
        // test.
        return length < Epsilon ? new Point2D(0, 0) : new Point2D((b.X - a.X) / length, (b.Y - a.Y) / length);
    }

    /// <summary>Line/line intersection of two directed lines (the caller excludes the parallel case).</summary>
    private static Point2D Intersect(Point2D p, Point2D d1, Point2D q, Point2D d2)
    {
        double denominator = d1.X * d2.Y - d1.Y * d2.X;
        double t = ((q.X - p.X) * d2.Y - (q.Y - p.Y) * d2.X) / denominator;
        return new Point2D(p.X + d1.X * t, p.Y + d1.Y * t);
    }

    private static double Distance(Point2D a, Point2D b)
    {
        return Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
    }

    private static double SignedArea(IReadOnlyList<Point2D> points)
    {
        double sum = 0;
        for (int i = 0; i < points.Count; i++)
        {
            Point2D a = points[i];
            Point2D b = points[(i + 1) % points.Count];
            // The shoelace sum counts each vertex pair once, and halving it gives the area,
            // positive for a counter-clockwise order.
            sum += a.X * b.Y - b.X * a.Y;
        }
        return sum / 2;
    }
}
