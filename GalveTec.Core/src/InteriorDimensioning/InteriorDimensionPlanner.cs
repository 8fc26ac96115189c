using System;
using System.Collections.Generic;
using System.Linq;
using GalveTec.Contracts.Geometry;

namespace GalveTec.Core.InteriorDimensioning;

/// <summary>
/// Turns a room's measured walls into dimension rows, as pure decisions: which wall faces
/// to measure, where each dimension line goes, and in which order. No Revit API appears here, so the
/// placement rules can be unit-tested.
///
/// Two families of dimension are produced:
/// <list type="bullet">
///   <item><b>Room dimensions</b> - one total row per axis of each room, between the nearest wall
///   faces either side of it, and an opening detail row along each side wall that has detail
///   points.</item>
///   <item><b>Dimension chains</b> - one row per wall run crossed by a stabbing line: the wall faces
///   measured band by band, with the detail points in the gaps between bands on a row of their
///   own.</item>
/// </list>
///
/// All positions are in millimetres.
/// </summary>
public static class InteriorDimensionPlanner
{
    // How close two detail points or two wall bands may lie before they are taken as one.
    public const double MergeMm = 50;

    // How far past a wall's or a span's ends something still counts as reaching it.
    private const double CoverMarginMm = 50;

    // Tolerance when looking for the nearest wall face on either side of a point.
    private const double EpsilonMm = 1;

    // How far into the room a wall may sit from a measured side and still count as one of its
    // side walls.
    private const double SideBandIntoRoomMm = 600;

    // How far behind a measured side a wall may sit and still count as one of its side walls.
    private const double SideBandBehindMm = 100;

    // How far inside a room's span a stabbing line must fall to count as crossing that room.
    private const double StabMarginMm = 100;

    /// <summary>Measures one level's rooms against its walls.</summary>
    public static InteriorDimensionPlan Plan(
        IReadOnlyList<InteriorRoom> rooms, IReadOnlyList<InteriorWall> walls,
        InteriorDimensionSettings settings) => Plan(rooms, walls, [], settings);

    /// <summary>
    /// Measures one level's rooms against its walls and its interior detail points: a row along a
    /// wall takes the detail points of that wall between its ends.
    /// </summary>
    public static InteriorDimensionPlan Plan(
        IReadOnlyList<InteriorRoom> rooms, IReadOnlyList<InteriorWall> walls,
        IReadOnlyList<InteriorDetailPoint> points, InteriorDimensionSettings settings)
    {
        var dimensions = new List<InteriorDimension>();
        var skipped = new List<InteriorSkip>();
        var chainRooms = new List<ChainRoom>();

        bool wantsRooms =
            settings.Mode is InteriorDimensionMode.RoomsOnly or InteriorDimensionMode.Both;
        bool wantsChains =
            settings.Mode is InteriorDimensionMode.ChainsOnly or InteriorDimensionMode.Both;

        // Rooms are taken north to south, then west to east, with the key breaking ties, so the
        // output order does not depend on the input order.
        foreach (var room in rooms.OrderByDescending(r => r.Location.Y).ThenBy(r => r.Location.X)
                     .ThenBy(r => r.Key, StringComparer.Ordinal))
        {
            var at = room.Location;

            // The nearest wall face on each side of the room's location. Without a face on every
            // side there is nothing to measure, so the room is skipped rather than measured at a
            // guess.
            var fromSouth = Nearest(walls, measuresAlongX: false, at.X, at.Y, towardHigh: false);
            var fromNorth = Nearest(walls, measuresAlongX: false, at.X, at.Y, towardHigh: true);
            var fromWest = Nearest(walls, measuresAlongX: true, at.Y, at.X, towardHigh: false);
            var fromEast = Nearest(walls, measuresAlongX: true, at.Y, at.X, towardHigh: true);
            // A room missing a face on any side yields no rows, not even on the sides that do have
            // a face, and it is also left out of the chains.
            if (fromSouth is null || fromNorth is null || fromWest is null || fromEast is null)
            {
                skipped.Add(new InteriorSkip(room.Name, InteriorSkipReason.NoWallFound));
                continue;
            }

            if (wantsRooms)
            {
                AddRoomRows(dimensions, walls, points, settings, room,
                    InteriorDimensionKind.RoomWidth, measuresAlongX: true, at.X, fromSouth, fromNorth,
                    (fromWest, fromEast));
                AddRoomRows(dimensions, walls, points, settings, room,
                    InteriorDimensionKind.RoomDepth, measuresAlongX: false, at.Y, fromWest, fromEast,
                    (fromSouth, fromNorth));
            }

            if (wantsChains)
            {
                chainRooms.Add(new ChainRoom(room, fromSouth, fromNorth, fromWest, fromEast));
            }
        }

        // The chains last, once every room has been measured.
        if (wantsChains)
        {
            // Chains need every room's four faces, collected in the loop above.
            AddChains(dimensions, rooms, walls, points, settings, chainRooms);
        }

        return new InteriorDimensionPlan(dimensions, skipped);
    }

    /// <summary>
    /// Adds a room's rows along one axis: the total between its two sides, and an opening detail
    /// row for each side whose side walls carry detail points. The total steps one row further
    /// into the room past a detail row on its own side.
    /// </summary>
    /// <returns>Whether the total was placed near the high side, which happens only when that side
    /// alone has detail.</returns>
    private static bool AddRoomRows(
        List<InteriorDimension> dimensions, IReadOnlyList<InteriorWall> walls,
        IReadOnlyList<InteriorDetailPoint> points,
        InteriorDimensionSettings settings, InteriorRoom room, InteriorDimensionKind totalKind,
        bool measuresAlongX, double throughMm, FaceHit lowSide, FaceHit highSide,
        (FaceHit Low, FaceHit High) fallback)
    {
        // The wall faces either side of a line through the room, with the room's other pair of
        // faces in reserve where no wall crosses the line.
        (FaceHit Low, FaceHit High) EndsAt(double lineMm) =>
            (Nearest(walls, measuresAlongX, lineMm, throughMm, towardHigh: false) ?? fallback.Low,
             Nearest(walls, measuresAlongX, lineMm, throughMm, towardHigh: true) ?? fallback.High);

        double totalSpan = highSide.PositionMm - lowSide.PositionMm;
        // The offset is clamped to 0..half the span, so the two side lines never cross. For
        // example, a 3000 span with offset 400 puts the lines 400 in from each side; a 600 span
        // caps the offset at 300, and both lines meet in the middle.
        double offset = Math.Min(Math.Max(0, settings.OffsetMm), totalSpan / 2);
        double spacing = Math.Max(0, settings.RowSpacingMm);
        double lowLine = lowSide.PositionMm + offset;
        double highLine = highSide.PositionMm - offset;

        var lowDetail = settings.IncludeOpeningDetail
            ? DetailAlong(walls, points, measuresAlongX, lowSide, towardHigh: false, EndsAt(lowLine))
            : new List<FaceHit>();
        var highDetail = settings.IncludeOpeningDetail
            ? DetailAlong(walls, points, measuresAlongX, highSide, towardHigh: true, EndsAt(highLine))
            : new List<FaceHit>();

        // The total moves to the high side only when the high side alone has detail. With detail
        // on both sides, or on neither, it stays on the low side.
        bool nearHigh = highDetail.Count > 0 && lowDetail.Count == 0;

        // The step is capped at the room between a side line and the middle, so the total row
        // never passes the centre. With span 3000, offset 400 and spacing 300 the step is min(300,
        // 1100) = 300. With span 1000 and offset 400 it is min(300, 100) = 100.
        double step = Math.Min(spacing, Math.Max(0, totalSpan / 2 - offset));
        double totalLine = nearHigh
            ? highLine - (highDetail.Count > 0 ? step : 0)
            : lowLine + (lowDetail.Count > 0 ? step : 0);
        // The total is measured between the faces that actually cross its own line, which may
        // differ from the room's sides where walls jog.
        var ends = EndsAt(totalLine);

        dimensions.Add(new InteriorDimension(totalKind, room.Key, room.Name, measuresAlongX,
            totalLine, [ends.Low, ends.High]));

        if (lowDetail.Count > 0)
        {
            dimensions.Add(new InteriorDimension(InteriorDimensionKind.OpeningDetail,
                room.Key, room.Name, measuresAlongX, lowLine, lowDetail));
        }
        if (highDetail.Count > 0)
        {
            dimensions.Add(new InteriorDimension(InteriorDimensionKind.OpeningDetail,
                room.Key, room.Name, measuresAlongX, highLine, highDetail));
        }

        return nearHigh;
    }

    /// <summary>
    /// The detail points on the side walls of one measured side, strictly between the two ends,
    /// in order along the wall, with points closer together than <see cref="MergeMm"/> taken as
    /// one. The row runs from one end through the points to the other end; without any point
    /// the row is empty.
    /// </summary>
    private static List<FaceHit> DetailAlong(
        IReadOnlyList<InteriorWall> walls, IReadOnlyList<InteriorDetailPoint> points,
        bool measuresAlongX, FaceHit side, bool towardHigh, (FaceHit Low, FaceHit High) ends)
    {
        var from = ends.Low.PositionMm;
        var to = ends.High.PositionMm;

        // The walls along the measured direction that overlap the span and sit close to the side,
        // into the room or a little behind it.
        var sideWalls = walls
            .Where(w => w.Axis == (measuresAlongX ? WallAxis.Horizontal : WallAxis.Vertical)
                && w.ToMm > from + CoverMarginMm && w.FromMm < to - CoverMarginMm)
            .Where(w =>
            {
                // d is how far the wall's face lies into the room from the side; a negative d
                // means it lies behind it. For example, on a high side at 5000, a wall whose low
                // face is at 4600 gives d = 400, within the 600 band. A low face at 5150 gives
                // -150, past the 100 allowed behind.
                var d = towardHigh ? side.PositionMm - w.FaceLowMm : w.FaceHighMm - side.PositionMm;
                return d <= SideBandIntoRoomMm && d >= -SideBandBehindMm;
            })
            .Select(w => w.Key).ToHashSet(StringComparer.Ordinal);

        var sidePoints = points
            .Where(pt => sideWalls.Contains(pt.WallKey) && pt.PositionMm > from + CoverMarginMm
                && pt.PositionMm < to - CoverMarginMm)
            .OrderBy(pt => pt.PositionMm).ThenBy(pt => pt.Kind == default ? 0 : 1);

        var detail = new List<FaceHit>();
        foreach (var pt in sidePoints)
        {
            // Each point is compared with the last kept point, not the last seen one. Points at
            // 1000, 1030 and 1100 keep 1000 and 1100: 1030 lies 30 from 1000, and 1100 lies 100
            // from it.
            if (detail.Count == 0 || pt.PositionMm - detail[^1].PositionMm > MergeMm)
            {
                detail.Add(new FaceHit(pt.WallKey, false, pt.PositionMm, pt.Key));
            }
        }

        if (detail.Count == 0)
        {
            return new List<FaceHit>();
        }

        // The row's end faces frame the points, so a non-empty row always holds at least three
        // hits.
        return [ends.Low, .. detail, ends.High];
    }

    /// <summary>
    /// The wall face crossing a line nearest a point on it: toward the high side the lowest low
    /// face at or past the point, toward the low side the highest high face at or before it.
    /// </summary>
    /// <returns>null where no wall crosses the line there.</returns>
    private static FaceHit? Nearest(IReadOnlyList<InteriorWall> walls, bool measuresAlongX,
        double lineMm, double fromMm, bool towardHigh)
    {
        // A wall crosses the line when the line lies within its extent widened by CoverMarginMm at
        // both ends, so walls stopping just short still bound the room.
        var line = walls.Where(w =>
            w.Axis == (measuresAlongX ? WallAxis.Vertical : WallAxis.Horizontal)
            && lineMm >= w.FromMm - CoverMarginMm && lineMm <= w.ToMm + CoverMarginMm);

        if (towardHigh)
        {
            // EpsilonMm lets a face up to 1 mm on the wrong side of the point still count as the
            // nearest.
            var wall = line.Where(w => w.FaceLowMm >= fromMm - EpsilonMm).MinBy(w => w.FaceLowMm);
            return wall is null ? null : new FaceHit(wall.Key, false, wall.FaceLowMm, null);
        }
        else
        {
            var wall = line.Where(w => w.FaceHighMm <= fromMm + EpsilonMm).MaxBy(w => w.FaceHighMm);
            return wall is null ? null : new FaceHit(wall.Key, true, wall.FaceHighMm, null);
        }
    }

    /// <summary>
    /// Adds the chains across a level's measured walls: for each plane, stabbing lines across the
    /// rooms, and for each wall run a line crosses, one chain row of its wall faces. Where detail
    /// points sit in the gaps between bands, the chain moves one row over and a detail row takes
    /// its place on the wall line. With detail wanted, detail that no chain covered is dimensioned
    /// per room afterwards.
    /// </summary>
    private static void AddChains(
        List<InteriorDimension> dimensions, IReadOnlyList<InteriorRoom> rooms,
        IReadOnlyList<InteriorWall> walls, IReadOnlyList<InteriorDetailPoint> points,
        InteriorDimensionSettings settings, List<ChainRoom> chainRooms)
    {
        var both = settings.Mode == InteriorDimensionMode.Both;
        // In Both mode the room rows already carry the opening detail, so chains leave out detail.
        var wantsDetail = settings.IncludeOpeningDetail && !both;

        var shapes = new List<ChainLine>();
        foreach (var alongX in new[] { true, false })
        {
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (var (lineMm, spacing, anchor) in StabbingLines(chainRooms, alongX, settings, both))
            {
                foreach (var run in Runs(rooms, walls, alongX, lineMm))
                {
                    // Where no room lies between the run's outer bands on this line, the chain is
                    // named after the room that placed the line.
                    var shape = new ChainLine(
                        RoomOn(chainRooms, alongX, lineMm, run) ?? anchor.Room, alongX, lineMm,
                        both, spacing, wantsDetail, run);

                    // Two lines crossing the same run name the same chain; it is kept once.
                    if (seen.Add(shape.Key))
                    {
                        shapes.Add(shape);
                    }
                }
            }
        }

        var covered = new HashSet<string>(StringComparer.Ordinal);
        foreach (var shape in shapes)
        {
            var chain = new List<FaceHit>();
            var detail = new List<FaceHit>();
            bool withMoreDetail = false;

            for (int i = 0; i < shape.Bands.Count; i++)
            {
                var low = new FaceHit(shape.Bands[i].LowKey, false, shape.Bands[i].LowMm, null);
                var high = new FaceHit(shape.Bands[i].HighKey, true, shape.Bands[i].HighMm, null);

                chain.AddRange([low, high]);
                detail.AddRange([low, high]);

                if (!shape.WithDetail)
                {
                    continue;
                }

                // The detail points in the gap between this band and the next one.
                if (i != shape.Bands.Count - 1)
                {
                    var nextLow = new FaceHit(shape.Bands[i + 1].LowKey, false,
                        shape.Bands[i + 1].LowMm, null);
                    foreach (var hit in GapDetail(walls, points, shape, high, nextLow))
                    {
                        detail.Add(hit);
                        // Points placed here are recorded, so AddUncovered does not dimension them
                        // a second time.
                        covered.Add(hit.PointKey!);
                        withMoreDetail = true;
                    }
                }
            }

            // With detail the chain steps one row away from the wall line, away from the high
            // side when the lines were placed near it, and the detail row takes the wall line.
            var chainLineMm = withMoreDetail
                ? shape.WallLineMm + (shape.NearHigh ? -shape.SpacingMm : shape.SpacingMm)
                : shape.WallLineMm;

            dimensions.Add(new InteriorDimension(InteriorDimensionKind.Chain,
                shape.Room.Key, shape.Room.Name, shape.MeasuresAlongX, chainLineMm, chain));
            if (withMoreDetail)
            {
                dimensions.Add(new InteriorDimension(InteriorDimensionKind.ChainDetail,
                    shape.Room.Key, shape.Room.Name, shape.MeasuresAlongX, shape.WallLineMm, detail));
            }
        }

        if (!wantsDetail)
        {
            return;
        }

        foreach (var chainRoom in chainRooms)
        {
            AddUncovered(dimensions, walls, points, settings, covered, chainRoom.Room, measuresAlongX: true,
                chainRoom.Room.Location.X, chainRoom.Down, chainRoom.Up, (chainRoom.Left, chainRoom.Right));
            AddUncovered(dimensions, walls, points, settings, covered, chainRoom.Room, measuresAlongX: false,
                chainRoom.Room.Location.Y, chainRoom.Left, chainRoom.Right, (chainRoom.Down, chainRoom.Up));
        }
    }

    /// <summary>
    /// The detail points in the gap between two bands of a chain: read along the walls crossing
    /// the middle of the gap, the nearer crossing wall to the chain's line first, without the two
    /// band faces themselves.
    /// </summary>
    private static IEnumerable<FaceHit> GapDetail(
        IReadOnlyList<InteriorWall> walls, IReadOnlyList<InteriorDetailPoint> points,
        ChainLine line, FaceHit from, FaceHit to)
    {
        var middle = (from.PositionMm + to.PositionMm) / 2;

        // The crossing walls are searched with the chain's other axis, along the gap's midpoint,
        // outward from the chain's line.
        var middleLow = Nearest(walls, !line.MeasuresAlongX, middle, line.WallLineMm, towardHigh: false);
        var middleHigh = Nearest(walls, !line.MeasuresAlongX, middle, line.WallLineMm, towardHigh: true);

        foreach (var (crossing, towardHigh) in
            (new[] { (Hit: middleLow, TowardHigh: false), (Hit: middleHigh, TowardHigh: true) })
            .Where(s => s.Hit is not null)
            .OrderBy(s => Math.Abs(s.Hit!.PositionMm - line.WallLineMm)))
        {
            var found = DetailAlong(walls, points, line.MeasuresAlongX, crossing!, towardHigh,
                (from, to));
            if (found.Count > 0)
            {
                // The two ends are the band faces already added to the detail row, so only the
                // points between them are returned.
                return found.Skip(1).SkipLast(1);
            }
        }

        return [];
    }

    /// <summary>
    /// One opening detail row for each side of a room along one axis, offset into the room,
    /// where its side walls hold detail points that no chain or earlier row has covered.
    /// </summary>
    private static void AddUncovered(
        List<InteriorDimension> dimensions, IReadOnlyList<InteriorWall> walls,
        IReadOnlyList<InteriorDetailPoint> points, InteriorDimensionSettings settings, HashSet<string> covered,
        InteriorRoom room, bool measuresAlongX, double throughMm,
        FaceHit lowSide, FaceHit highSide, (FaceHit Low, FaceHit High) fallback)
    {
        var totalSpan = highSide.PositionMm - lowSide.PositionMm;
        var offset = Math.Min(Math.Max(0, settings.OffsetMm), totalSpan / 2);

        foreach (var (wall, towardHigh) in new[] { (lowSide, false), (highSide, true) })
        {
            var mid = towardHigh ? wall.PositionMm - offset : wall.PositionMm + offset;

            var ends = (Nearest(walls, measuresAlongX, mid, throughMm, towardHigh: false)
                        ?? fallback.Low, Nearest(walls, measuresAlongX, mid, throughMm, towardHigh: true) ?? fallback.High);

            var found = DetailAlong(walls, points, measuresAlongX, wall, towardHigh, ends);

            var pooled = found.Select(f => f.PointKey!).OfType<string>().ToList();
            // A side is skipped only when every one of its points is already covered; a row with
            // any new point is placed in full, so it repeats covered points.
            if (pooled.Count == 0 || pooled.All(covered.Contains))
            {
                continue;
            }

            // The points are marked covered before later sides and rooms run, so a point shared
            // with a later room's side does not trigger another row.
            covered.UnionWith(pooled);
            dimensions.Add(new InteriorDimension(InteriorDimensionKind.OpeningDetail, room.Key,
                room.Name, measuresAlongX, mid, found));
        }
    }

    /// <summary>
    /// The stabbing lines of one plane: each placed inside the room picked first among those not
    /// yet crossed, offset from its side by the settings, and taking off every room it falls well
    /// inside, until every room is crossed by a line.
    /// </summary>
    private static List<(double LineMm, double SpacingMm, ChainRoom Anchor)> StabbingLines(
        List<ChainRoom> chainRooms, bool alongX, InteriorDimensionSettings settings, bool nearHigh)
    {
        var lines = new List<(double LineMm, double SpacingMm, ChainRoom Anchor)>();
        var open = chainRooms
            .Select(r => (Room: r, Low: (alongX ? r.Down : r.Left).PositionMm,
                High: (alongX ? r.Up : r.Right).PositionMm))
            .ToList();

        while (open.Count > 0)
        {
            // Near the high side, the room with the lowest high face is picked first; otherwise,
            // the room with the highest low face. Each tie falls to the other bound.
            var first = nearHigh
                ? open.OrderBy(o => o.High).ThenByDescending(o => o.Low).First()
                : open.OrderByDescending(o => o.Low).ThenBy(o => o.High).First();

            double span = first.High - first.Low;
            double offset = Math.Min(Math.Max(0, settings.OffsetMm), span / 2);
            double spacing = Math.Min(Math.Max(0, settings.RowSpacingMm), Math.Max(0, span / 2 - offset));
            double inset = offset + (nearHigh ? spacing : 0);
            double lineMm = nearHigh ? first.High - inset : first.Low + inset;

            // For near-high lines the spacing is already inside the inset, so the stored spacing
            // is 0 and the chain is not stepped again from its line.
            lines.Add((lineMm, nearHigh ? 0 : spacing, first.Room));
            // The anchor room is always removed, even when it is narrower than twice StabMarginMm
            // and the line misses its margin, so the loop always ends. Other rooms go only when
            // the line falls at least 100 inside both of their bounds.
            open.RemoveAll(o => ReferenceEquals(o.Room, first.Room)
                || lineMm >= o.Low + StabMarginMm && lineMm <= o.High - StabMarginMm);
        }

        return lines;
    }

    /// <summary>
    /// The wall runs a line crosses: the walls crossing it merged into bands where they touch or
    /// overlap, and consecutive bands joined into one run where the gap between them lies inside
    /// a room. Only runs of two bands or more are returned.
    /// </summary>
    private static List<List<WallBand>> Runs(
        IReadOnlyList<InteriorRoom> rooms, IReadOnlyList<InteriorWall> walls, bool measuresAlongX,
        double lineMm)
    {
        var stubs = new List<WallBand>();
        foreach (var w in walls.Where(w => w.Axis == (measuresAlongX ? WallAxis.Vertical : WallAxis.Horizontal)
                     && lineMm >= w.FromMm - CoverMarginMm && lineMm <= w.ToMm + CoverMarginMm)
                     .OrderBy(w => w.FaceLowMm))
        {
            // Faces are taken in ascending order of their low face; a wall starting within MergeMm
            // of the current band's high face joins that band. The band's high key moves to this
            // wall only when it reaches further, so a wall contained in the band leaves the band
            // unchanged.
            if (stubs.Count > 0 && w.FaceLowMm <= stubs[^1].HighMm + MergeMm)
            {
                if (w.FaceHighMm > stubs[^1].HighMm)
                {
                    stubs[^1] = stubs[^1] with { HighKey = w.Key, HighMm = w.FaceHighMm };
                }
            }
            else
            {
                stubs.Add(new WallBand(w.Key, w.FaceLowMm, w.Key, w.FaceHighMm));
            }
        }

        // A gap between two bands that lies inside a room keeps them in one run; any other gap
        // ends the run.
        var runs = new List<List<WallBand>>();
        var run = new List<WallBand>();

        for (int i = 0; i < stubs.Count; i++)
        {
            run.Add(stubs[i]);

            bool closedGap = false;

            if (i + 1 < stubs.Count)
            {
                // The gap is tested at its midpoint: if any room boundary holds that point, the
                // gap is room space and the run continues across it.
                var mid = (stubs[i].HighMm + stubs[i + 1].LowMm) / 2;
                var point = measuresAlongX
                    ? new Point2D(mid, lineMm) : new Point2D(lineMm, mid);
                closedGap = rooms.Any(r => Contains(r.Boundary, point));
            }

            if (!closedGap)
            {
                // A run of one band has no interior span to chain, so it is dropped. A new run
                // starts either way.
                if (run.Count >= 2)
                {
                    runs.Add(run);
                }

                run = new List<WallBand>();
            }
        }

        return runs;
    }

    /// <summary>
    /// The room a run's chain is named after: the first, along the line, of the rooms whose
    /// location lies between the run's outer bands and whose boundary holds the point on the line.
    /// </summary>
    private static InteriorRoom? RoomOn(
        List<ChainRoom> chainRooms, bool alongX, double lineMm, List<WallBand> run)
    {
        return chainRooms
            .Select(r => r.Room)
            .Where(room =>
            {
                var along = alongX ? room.Location.X : room.Location.Y;
                // The location must lie strictly between the first band's high face and the last
                // band's low face, which is inside the run, not on a wall.
                if (along <= run[0].HighMm || along >= run[^1].LowMm)
                {
                    return false;
                }

                return Contains(room.Boundary,
                    alongX ? new Point2D(along, lineMm) : new Point2D(lineMm, along));
            })
            .OrderBy(room => alongX ? room.Location.X : room.Location.Y)
            .FirstOrDefault();
    }

    /// <summary>
    /// Even-odd ray casting: whether the polygon holds the point.
    /// </summary>
    public static bool Contains(IReadOnlyList<Point2D> polygon, Point2D point)
    {
        bool inside = false;
        int i = 0;
        int j = polygon.Count - 1;
        while (i < polygon.Count)
        {
            Point2D current = polygon[i];
            Point2D previous = polygon[j];
            // An edge counts only when it straddles the point's Y, with one end at or below it and
            // the other above. A horizontal edge never passes this test, so the division below
            // never has a zero denominator.
            if ((current.Y > point.Y) != (previous.Y > point.Y)
                && point.X < (previous.X - current.X) * (point.Y - current.Y) / (previous.Y - current.Y) + current.X)
            {
                inside = !inside;
            }
            // j trails i by one vertex, so the first edge runs from the last vertex back to the
            // first and closes the polygon.
            j = i++;
        }

        return inside;
    }

    /// <summary>
    /// A measured room with the nearest wall face on each of its four sides.
    /// </summary>
    private sealed record ChainRoom(InteriorRoom Room, FaceHit Down, FaceHit Up, FaceHit Left, FaceHit Right);

    private sealed record ChainLine(
        InteriorRoom Room, bool MeasuresAlongX, double WallLineMm, bool NearHigh, double SpacingMm,
        bool WithDetail, List<WallBand> Bands)
    {
        // The chain's axis and the walls that bound each of its bands.
        public string Key => (MeasuresAlongX ? "X|" : "Y|")
            + string.Join("|", Bands.Select(b => b.LowKey + "-" + b.HighKey));
    }

    private sealed record WallBand(string LowKey, double LowMm, string HighKey, double HighMm);
}
