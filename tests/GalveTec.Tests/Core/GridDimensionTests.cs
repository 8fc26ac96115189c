/*
 * Exercises GridDimensionPlanner and FacadePlanner with small hand-built grids and walls. The two
 * helpers give fixed grid ends: vertical grids run from y 0 to 10000 at a given x, and horizontal
 * grids run from x -1000 to 9000 at a given y. Plan tests pass grids, settings and optional
 * building bounds to Plan, then read back the dimension groups, the skipped orientations or an
 * error. The facade test feeds the segments returned by Exposed straight into CornerEnds, so the
 * second call depends on the first.
 */
using GalveTec.Contracts.Geometry;
using GalveTec.Core.GridDimensioning;
using GalveTec.Core.GridNaming;

namespace GalveTec.Tests;

public sealed class GridDimensionTests
{
    private static GridInput Vertical(string key, double x) =>
        new(key, key, new Line2D(new Point2D(x, 0), new Point2D(x, 10000)));

    private static GridInput Horizontal(string key, double y) =>
        new(key, key, new Line2D(new Point2D(-1000, y), new Point2D(9000, y)));

    [Fact]
    public void Plan_StacksDetailChainAndTotalRowsOutwardFromTheGridEnds()
    {
        // The grids arrive out of order and come back sorted by x (1 at 0, 2 at 5000, 3 at 8000),
        // which gives intervals 5000 and 3000 and a total of 8000; Group = Vertical drops the
        // horizontal grid "A".
        var grids = new[] { Vertical("3", 8000), Vertical("1", 0), Vertical("2", 5000), Horizontal("A", 0) };
        var settings = new GridDimensionSettings { Group = DimensionGroupFilter.Vertical, Side = DimensionSide.LowSide };

        var plan = GridDimensionPlanner.Plan(grids, settings);

        var group = Assert.Single(plan.Groups);
        Assert.Equal(["1", "2", "3"], group.GridKeys);
        Assert.Equal([5000d, 3000d], group.IntervalsMm);
        Assert.Equal(8000, group.TotalMm);
        // Grid ends reach down to y = 0; rows step out by 1500, then 800 each.
        Assert.Equal(-1500, group.DetailAxisMm);
        // The chain row sits at -1500 - 800 = -2300 and the total row at -3100; both span from the
        // first grid to the last, x 0 to 8000.
        Assert.Equal(new Line2D(new Point2D(0, -2300), new Point2D(8000, -2300)), group.ChainLine);
        Assert.Equal(new Line2D(new Point2D(0, -3100), new Point2D(8000, -3100)), group.TotalLine);
    }

    [Fact]
    public void Plan_WithTwoGridsDropsTheTotalThatWouldRepeatTheChain_UnlessBuildingBoundsGiven()
    {
        var grids = new[] { Vertical("1", 0), Vertical("2", 5000) };
        // With the detail row off and only two grids, the single chain interval already equals the
        // total.
        var settings = new GridDimensionSettings { Group = DimensionGroupFilter.Vertical, Side = DimensionSide.HighSide, IncludeDetail = false };

        var bare = Assert.Single(GridDimensionPlanner.Plan(grids, settings).Groups);
        // The bounds (-300, -300, 5300, 10300) widen the total to 5300 - (-300) = 5600 instead of
        // the 5000 between the grids.
        var bounded = Assert.Single(GridDimensionPlanner.Plan(grids, settings, new BuildingBounds2D(-300, -300, 5300, 10300)).Groups);

        Assert.NotNull(bare.ChainLine);
        Assert.Null(bare.TotalLine);
        Assert.Equal(5600, bounded.TotalMm);
        // 12600 equals the bounds top 10300 plus 1500 plus 800, so on the high side this row is
        // placed from the bounds rather than from the grid ends at 10000.
        Assert.Equal(new Line2D(new Point2D(-300, 12600), new Point2D(5300, 12600)), bounded.TotalLine);
    }

    [Fact]
    public void Plan_SkipsAnOrientationWithOneGrid_AndBothSidesGivesLowThenHigh()
    {
        var grids = new[] { Vertical("1", 0), Vertical("2", 5000), Horizontal("A", 0) };

        // Default settings plan both orientations and both sides; the horizontal orientation has
        // one grid, so it is skipped, and the vertical group appears once per side.
        var plan = GridDimensionPlanner.Plan(grids, new GridDimensionSettings());

        Assert.Equal([GridOrientation.Horizontal], plan.SkippedGroups);
        Assert.Equal([DimensionSide.LowSide, DimensionSide.HighSide], plan.Groups.Select(g => g.Side));
    }

    /// <summary>
    /// An offset of 0 is reported as InvalidOffset before the grid count is checked; valid settings
    /// with a single grid give NoGrids instead. Both cases leave Groups empty.
    /// </summary>
    [Theory]
    [InlineData(0, 800, GridDimensionError.InvalidOffset)]
    [InlineData(1500, 800, GridDimensionError.NoGrids)]
    public void Plan_Refuses(double offset, double spacing, GridDimensionError error)
    {
        var settings = new GridDimensionSettings { OffsetMm = offset, RowSpacingMm = spacing };

        var plan = GridDimensionPlanner.Plan([Vertical("1", 0)], settings);

        Assert.Equal(error, plan.Error);
        Assert.Empty(plan.Groups);
    }

    [Fact]
    public void Facade_HidesWallsBehindNearerOnes_AndMergesCornersWithinJoinGap()
    {
        // Viewed from the high side: wall "front" (depth 1000) hides the middle of "back" (depth 0);
        // "edge" sits in the same plane as "front" within the depth tolerance.
        var walls = new[]
        {
            new FacadeWall("back", 0, 10000, 0),
            new FacadeWall("front", 3000, 6000, 1000),
            new FacadeWall("edge", 6200, 6400, 1050),
        };

        // Seen from the high side, "back" is covered from 3000 onward; the expected segments list
        // nothing between 6000 and 6400, and "edge" never appears as a segment of its own.
        var exposed = FacadePlanner.Exposed(walls, outwardIsHigh: true);
        var corners = FacadePlanner.CornerEnds(exposed, outwardIsHigh: true);

        Assert.Equal(["back 0-3000", "front 3000-6000", "back 6400-10000"], exposed.Select(s => $"{s.Key} {s.FromMm}-{s.ToMm}"));
        // Lower ends fall at 0 and 3000 and upper ends at 6000 and 10000; no corner is produced at
        // 6400.
        Assert.Equal([0d, 3000, 6000, 10000], corners.Select(c => c.AlongMm));
        Assert.Equal([false, false, true, true], corners.Select(c => c.IsUpperEnd));
    }

    /// <summary>
    /// With faces 1000, 1200 and 1400 and a lower end at 1390, the plain case snaps outward to
    /// 1000, while attachment picks 1400, which is 10 away against 190 and 390.
    /// </summary>
    [Theory]
    [InlineData(1390, false, 1000)]
    [InlineData(1390, true, 1400)]
    public void Facade_CapFace_LowerEndOnOuterPlaneSnapsOutward_AttachmentToNearest(double end, bool attachment, double expected) =>
        Assert.Equal(expected, FacadePlanner.CapFace([1000, 1200, 1400], end, endIsUpper: false, attachment));
}
