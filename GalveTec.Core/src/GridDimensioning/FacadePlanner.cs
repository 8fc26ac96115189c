namespace GalveTec.Core.GridDimensioning;

/// <summary>
/// A plan wall's extent along the elevation direction plus its depth along
/// the viewing direction.
/// </summary>
public sealed record FacadeWall(string Key, double FromMm, double ToMm, double DepthMm);

/// <summary>
/// An exposed piece of a wall along the elevation direction, at the wall's depth.
/// </summary>
public sealed record FacadeSegment(string Key, double FromMm, double ToMm, double DepthMm);

/// <summary>
/// One corner end along the elevation direction; <see cref="IsUpperEnd"/> marks
/// the upper end of a merged segment run.
/// </summary>
public sealed record FacadeCorner(double AlongMm, bool IsUpperEnd);

/// <summary>
/// Exposed-face extraction and corner detection for one elevation side.
/// </summary>
/// <remarks>
/// <para>1. Exposed segments per wall: its extent minus every wall lying more
/// than <see cref="DepthToleranceMm"/> in front of it on the outward side;
/// pieces shorter than <see cref="MinimumSegmentMm"/> are dropped.</para>
/// <para>2. Corners: ends of the exposed segments after same-depth segments
/// within <see cref="JoinGapMm"/> of each other are merged.</para>
/// </remarks>
public static class FacadePlanner
{
    /// <summary>Depth difference up to which walls count as one plane.</summary>
    public const double DepthToleranceMm = 100;

    /// <summary>Exposed pieces shorter than this along the wall are dropped.</summary>
    public const double MinimumSegmentMm = 300;

    /// <summary>
    /// Same-depth segments whose gap along the elevation is up to this value
    /// are merged; corner ends closer than this collapse into one.
    /// </summary>
    public const double JoinGapMm = 400;

    /// <summary>
    /// Returns exposed segments from all walls, sorted by start position along the elevation.
    /// </summary>
    public static List<FacadeSegment> Exposed(
        IReadOnlyList<FacadeWall> walls,
        bool outwardIsHigh)
    {
        var results = new List<FacadeSegment>();
        foreach (var wall in walls)
        {
            var pieces = new List<(double From, double To)> { (wall.FromMm, wall.ToMm) };
            foreach (var other in walls)
            {
                // A positive value means the other wall lies that far toward the outward side, the
                // side from which the facade is viewed.
                var covered = outwardIsHigh
                    ? other.DepthMm - wall.DepthMm
                    : wall.DepthMm - other.DepthMm;
                // Walls within the depth tolerance count as one plane and never hide each other.
                if (ReferenceEquals(other, wall) || covered <= DepthToleranceMm)
                    continue;
                pieces = Subtract(pieces, other.FromMm, other.ToMm);
                // Stops early once the wall is hidden completely.
                if (pieces.Count == 0)
                    break;
            }

            results.AddRange(
                from piece in pieces
                where piece.To - piece.From >= MinimumSegmentMm
                select new FacadeSegment(wall.Key, piece.From, piece.To, wall.DepthMm));
        }

        return results.OrderBy(s => s.FromMm).ToList();
    }

    /// <summary>Along-positions of the corner ends of the exposed segments.</summary>
    public static List<double> Corners(
        IReadOnlyList<FacadeSegment> segments,
        bool outwardIsHigh) =>
        CornerEnds(segments, outwardIsHigh).Select(corner => corner.AlongMm).ToList();

    /// <summary>
    /// Corner ends of the exposed segments. Same-depth segments separated by
    /// no more than the join gap are merged first; ends closer together than
    /// the join gap then collapse into one, keeping the end of the most
    /// outward face.
    /// </summary>
    public static List<FacadeCorner> CornerEnds(
        IReadOnlyList<FacadeSegment> segments,
        bool outwardIsHigh)
    {
        var merged = new List<(double From, double To, double Depth)>();
        // Processing segments in depth order lets each merge absorb neighbours that earlier merges
        // brought within reach.
        foreach (var segment in segments.OrderBy(s => s.DepthMm).ThenBy(s => s.FromMm))
        {
            (double From, double To, double Depth) current = (segment.FromMm, segment.ToMm, segment.DepthMm);
            int index;
            // A merged range can grow into others, so the search repeats until nothing more
            // overlaps or lies within the join gap.
            while ((index = merged.FindIndex(r =>
                       Math.Abs(r.Depth - current.Depth) <= DepthToleranceMm &&
                       current.From <= r.To + JoinGapMm &&
                       r.From <= current.To + JoinGapMm)) >= 0)
            {
                var other = merged[index];
                current = (
                    Math.Min(other.From, current.From),
                    Math.Max(other.To, current.To),
                    current.Depth);
                merged.RemoveAt(index);
            }

            merged.Add(current);
        }

        var ends = merged
            .SelectMany<(double From, double To, double Depth), (double Along, double FaceDepth, bool Upper)>(
                r => new[] { (r.From, r.Depth, false), (r.To, r.Depth, true) })
            .OrderBy(e => e.Along)
            .ToList();
        var runs = new List<(double Along, double FaceDepth, bool Upper)>();
        foreach (var end in ends)
        {
            // An end within the join gap of the previous kept end is folded into it, so a chain of
            // close ends collapses into one corner.
            if (runs.Count > 0 && end.Along - runs[^1].Along <= JoinGapMm)
            {
                // The end of the more outward face replaces the kept one; on a depth tie the
                // earlier end stays.
                if (outwardIsHigh ? end.FaceDepth > runs[^1].FaceDepth : end.FaceDepth < runs[^1].FaceDepth)
                    runs[^1] = end;
                continue;
            }

            runs.Add(end);
        }

        return runs.Select(corner => new FacadeCorner(corner.Along, corner.Upper)).ToList();
    }

    /// <summary>
    /// Face position at which an end is capped. Ends within 20 mm of the outer
    /// face on their side snap to the outermost face; attachment ends and ends
    /// set in from there snap to the nearest face.
    /// </summary>
    public static double CapFace(
        IReadOnlyList<double> facesMm,
        double endMm,
        bool endIsUpper,
        bool isAttachment)
    {
        // An upper end counts as on the outer plane when it is within 20 mm of the lowest face,
        // and a lower end when it is within 20 mm of the highest.
        var onOuterPlane = endIsUpper
            ? endMm <= facesMm.Min() + 20
            : endMm >= facesMm.Max() - 20;
        if (isAttachment || !onOuterPlane)
            return facesMm.MinBy(f => Math.Abs(f - endMm));
        return endIsUpper ? facesMm.Max() : facesMm.Min();
    }

    /// <summary>
    /// Removes the range from cutFrom to cutTo from each interval, splitting an interval in two
    /// when the cut falls inside it.
    /// </summary>
    private static List<(double From, double To)> Subtract(
        List<(double From, double To)> intervals,
        double cutFrom,
        double cutTo)
    {
        var results = new List<(double From, double To)>();
        foreach (var interval in intervals)
        {
            var from = interval.From;
            var to = interval.To;
            // Touching at a single point is not overlap, so the interval is kept whole.
            if (cutTo <= from || cutFrom >= to)
            {
                results.Add((from, to));
                continue;
            }

            if (cutFrom > from)
                results.Add((from, cutFrom));
            if (cutTo < to)
                results.Add((cutTo, to));
        }

        return results;
    }
}
