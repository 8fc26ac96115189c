/*
 * Tests LevelTable, which is built from level snapshots and holds rows sorted from top to bottom.
 * Each row's HeightMm is the gap to the row above, so the top row's height is 0. Edits to a
 * height, the anchor, insertions and removals move elevations on the side away from the anchor.
 * Plan compares the rows with the original snapshots to list additions, deletions and changes, and
 * Validate returns bilingual messages.
 */
using GalveTec.Core.Levels;

namespace GalveTec.Tests;

public sealed class LevelTableTests
{
    /// <summary>
    /// The snapshots are given out of order so that the sorting is exercised.
    /// </summary>
    private static LevelTable Table() => LevelTable.FromSnapshots(
    [
        new LevelSnapshot("z", "Zemin", 0, 12),
        new LevelSnapshot("b", "Bodrum", -3000, 4),
        new LevelSnapshot("k2", "2. Kat", 6000, 0),
        new LevelSnapshot("k1", "1. Kat", 3000, 7),
    ]);

    private static LevelRow Row(LevelTable table, string name) => table.Rows.Single(r => r.Name == name);

    [Fact]
    public void FromSnapshots_SortsTopDown_WorksOutHeights_AnchorsNearestZero_AndPlansNothing()
    {
        var table = Table();

        Assert.Equal(["2. Kat", "1. Kat", "Zemin", "Bodrum"], table.Rows.Select(r => r.Name));
        // Heights are the gaps to the row above, for example 6000 - 3000 = 3000 for "1. Kat"; the
        // top row has nothing above it and gets 0.
        Assert.Equal([0d, 3000, 3000, 3000], table.Rows.Select(r => r.HeightMm));
        // "Zemin" at 0 is the elevation nearest zero, so it becomes the anchor.
        Assert.Equal("Zemin", table.Anchor?.Name);
        Assert.True(table.Plan().IsEmpty);
        Assert.Empty(table.Validate());
    }

    [Theory]
    [InlineData("Zemin", "2. Kat:6500,1. Kat:3000,Zemin:0,Bodrum:-3000")]
    [InlineData("2. Kat", "2. Kat:6000,1. Kat:2500,Zemin:-500,Bodrum:-3500")]
    public void HeightEdit_MovesTheSideAwayFromTheAnchor(string anchor, string expected)
    {
        var table = Table();
        // With "Zemin" as anchor, raising the gap under "2. Kat" to 3500 lifts "2. Kat" to 6500.
        // With "2. Kat" as anchor, "1. Kat" drops to 2500 and every row below moves down by 500.
        table.SetAnchor(Row(table, anchor));

        Row(table, "1. Kat").HeightMm = 3500;

        Assert.Equal(expected, string.Join(",", table.Rows.Select(r => $"{r.Name}:{r.ElevationMm}")));
    }

    [Fact]
    public void TopRowHeightStaysZero_AndAnchorCannotBeCleared()
    {
        var table = Table();
        var zemin = Row(table, "Zemin");

        // Setting a height on the top row and clearing the anchor flag are both ignored.
        table.Rows[0].HeightMm = 2000;
        zemin.IsAnchor = false;

        Assert.Equal(0, table.Rows[0].HeightMm);
        Assert.True(zemin.IsAnchor);
    }

    [Fact]
    public void InsertAbove_KeepsAnchorSide_RaisesUpperRows_AndPlansAdditionAndChanges()
    {
        var table = Table();

        // The new row lands at 3000, and each row above it rises by 3200: "1. Kat" goes to 6200
        // and "2. Kat" to 9200. "Zemin" and "Bodrum" stay where they are.
        var created = table.InsertAbove(Row(table, "Zemin"), 3200);

        Assert.Equal(("YENİ KAT", 3000d), (created.Name, created.ElevationMm));
        var plan = table.Plan();
        Assert.Equal(new LevelAddition("YENİ KAT", 3000), Assert.Single(plan.Additions));
        Assert.Equal(["k2:9200", "k1:6200"], plan.Changes.Select(c => $"{c.Key}:{c.NewElevationMm}"));
        // A second insert that reuses the default name gets " 2" appended.
        Assert.Equal("YENİ KAT 2", table.InsertAbove(table.Rows[0], 3000).Name);
    }

    [Fact]
    public void Remove_ClosingGapDropsUpperRows_QueuesDeletion_AndRefusesAnchor()
    {
        var table = Table();

        // Removing the anchor "Zemin" is refused. Removing "1. Kat" with closeGap lowers "2. Kat"
        // by its 3000 gap, to 3000.
        table.Remove(Row(table, "Zemin"), closeGap: true);
        table.Remove(Row(table, "1. Kat"), closeGap: true);

        Assert.Equal(["2. Kat", "Zemin", "Bodrum"], table.Rows.Select(r => r.Name));
        var plan = table.Plan();
        // The queued deletion carries the original snapshot values, including the fourth field, 7.
        Assert.Equal(new LevelDeletion("k1", "1. Kat", 3000, 7), Assert.Single(plan.Deletions));
        Assert.Equal(("k2", 3000d), (Assert.Single(plan.Changes).Key, plan.Changes[0].NewElevationMm));
    }

    [Fact]
    public void Plan_TrimsNamesBeforeComparing()
    {
        var table = Table();
        // Trailing spaces alone on "Zemin" produce no change; " Bodrum Kat" is compared and
        // reported after trimming.
        Row(table, "Zemin").Name = "Zemin  ";
        Row(table, "Bodrum").Name = " Bodrum Kat";

        var change = Assert.Single(table.Plan().Changes);

        Assert.Equal(("Bodrum", "Bodrum Kat"), (change.OldName, change.NewName));
        Assert.False(change.ElevationChanged);
    }

    [Theory]
    [InlineData("empty", "Level name cannot be empty: 1. Kat")]
    [InlineData("duplicate", "The same name is used by more than one level: zemin")]
    [InlineData("elevation", "Two levels share one elevation: Zemin / Bodrum (±0,00)")]
    public void Validate_RefusesEmptyOrRepeatedNamesAndSharedElevations(string fault, string message)
    {
        var table = Table();
        // Reorder is called after the duplicate and elevation edits so that the rows are re-sorted
        // before Validate. "zemin " matches "Zemin" once case and spaces are ignored, and -0.2 is
        // shown as ±0,00, the same elevation as "Zemin".
        switch (fault)
        {
            case "empty": Row(table, "1. Kat").Name = " "; break;
            case "duplicate": Row(table, "2. Kat").Name = "zemin "; table.Reorder(); break;
            case "elevation": Row(table, "Bodrum").ElevationMm = -0.2; table.Reorder(); break;
        }

        Assert.Equal(message, Assert.Single(table.Validate()).En);
    }
}
