/*
 * Tests InteriorDimensionPlanner.Plan, which takes rooms (key, name, label point, outline), walls
 * (key, axis, extent along the axis, two face coordinates across it) and optional detail points.
 * It returns dimensions, each with a kind, a line position, faces and a room key, plus a list of
 * skipped rooms with a reason. Describe reduces each dimension to kind@line:faces, so one string
 * can be compared per dimension.
 */
using GalveTec.Contracts.Geometry;
using GalveTec.Core.InteriorDimensioning;

namespace GalveTec.Tests;

public sealed class InteriorDimensionTests
{
    // Walls 200 mm thick around a 4000 × 3000 room at the origin.
    private static readonly InteriorWall South = new("S", WallAxis.Horizontal, -200, 4200, -200, 0);
    private static readonly InteriorWall North = new("N", WallAxis.Horizontal, -200, 4200, 3000, 3200);
    private static readonly InteriorWall West = new("W", WallAxis.Vertical, -200, 3200, -200, 0);
    private static readonly InteriorWall East = new("E", WallAxis.Vertical, -200, 3200, 4000, 4200);

    /// <summary>
    /// Builds a rectangle from x0 to x1 and from y 0 to 3000, with its label point at mid-x and y
    /// 1500.
    /// </summary>
    private static InteriorRoom Room(string key, double x0, double x1) =>
        new(key, key, new Point2D((x0 + x1) / 2, 1500),
            [new Point2D(x0, 0), new Point2D(x1, 0), new Point2D(x1, 3000), new Point2D(x0, 3000)]);

    private static string Describe(InteriorDimension d) =>
        $"{d.Kind}@{d.LineMm}:" + string.Join(",", d.Faces.Select(f => f.PositionMm));

    [Fact]
    public void Plan_RoomRowsMeasureBetweenNearestFaces_OffsetIntoTheRoom()
    {
        var settings = new InteriorDimensionSettings { Mode = InteriorDimensionMode.RoomsOnly, IncludeOpeningDetail = false };

        // The width is measured between the West inner face at 0 and the East inner face at 4000,
        // and the depth between 0 and 3000; both lines sit 600 in from the room edge.
        var plan = InteriorDimensionPlanner.Plan([Room("r", 0, 4000)], [South, North, West, East], settings);

        Assert.Equal(["RoomWidth@600:0,4000", "RoomDepth@600:0,3000"], plan.Dimensions.Select(Describe));
        Assert.Empty(plan.Skipped);
    }

    [Fact]
    public void Plan_DoorOnSideWallAddsDetailRowAndStepsTheTotalFurtherIn()
    {
        var settings = new InteriorDimensionSettings { Mode = InteriorDimensionMode.RoomsOnly };
        var door = new InteriorDetailPoint("d1", "S", 1500, DetailPointKind.Opening);

        // A door on wall S at 1500 adds a detail row at 600 with faces 0, 1500 and 4000, and the
        // width row moves in by 300 to 900. Depth is unaffected.
        var plan = InteriorDimensionPlanner.Plan([Room("r", 0, 4000)], [South, North, West, East], [door], settings);

        Assert.Equal(["RoomWidth@900:0,4000", "OpeningDetail@600:0,1500,4000", "RoomDepth@600:0,3000"],
            plan.Dimensions.Select(Describe));
        Assert.Equal("d1", plan.Dimensions[1].Faces[1].PointKey);
    }

    [Fact]
    public void Plan_RoomMissingAWallOnOneSideIsSkippedWhole()
    {
        // With the East wall missing, the room is skipped whole, so not even the depth between
        // South and North is dimensioned.
        var plan = InteriorDimensionPlanner.Plan([Room("r", 0, 4000)], [South, North, West], new InteriorDimensionSettings());

        Assert.Empty(plan.Dimensions);
        Assert.Equal(InteriorSkipReason.NoWallFound, Assert.Single(plan.Skipped).Reason);
    }

    [Fact]
    public void Plan_ChainsRunAcrossRoomsThroughBands_AndTwoLinesOverOneRunGiveOneChain()
    {
        // Rooms A (0 to 4000) and B (4200 to 8000) are split by wall M; South and North are
        // stretched to 8200 so that they span both rooms.
        var walls = new[]
        {
            West, new InteriorWall("M", WallAxis.Vertical, -200, 3200, 4000, 4200), new InteriorWall("E", WallAxis.Vertical, -200, 3200, 8000, 8200),
            South with { ToMm = 8200 }, North with { ToMm = 8200 },
        };
        var settings = new InteriorDimensionSettings { Mode = InteriorDimensionMode.ChainsOnly, IncludeOpeningDetail = false };

        var plan = InteriorDimensionPlanner.Plan([Room("A", 0, 4000), Room("B", 4200, 8000)], walls, settings);

        // The horizontal chain includes both faces of every wall it crosses, so its total is 8200
        // - (-200) = 8400. Only one vertical chain appears, at x 4800, which is 600 inside room B.
        Assert.Equal(["Chain@600:-200,0,4000,4200,8000,8200", "Chain@4800:-200,0,3000,3200"], plan.Dimensions.Select(Describe));
        Assert.Equal(["A", "B"], plan.Dimensions.Select(d => d.RoomKey));
        Assert.Equal(8400, plan.Dimensions[0].TotalMm);
    }
}
