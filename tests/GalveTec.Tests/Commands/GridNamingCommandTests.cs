/*
 * Checks how the grid naming command renames the grids of one direction in order, and how it
 * handles target names that other grids already hold. Names reads every grid's name in element-id
 * order, so the whole document is compared after each run; Rows flattens the preview. The cases
 * are a default run that suffixes a conflicting grid and is then repeated, the same run with
 * suffixing off, and a selection holding no grid of the chosen group.
 */
using Autodesk.Revit.DB;
using GalveTec.Core.GridNaming;
using GalveTec.Revit.Adapter.Commands;

namespace GalveTec.Tests.Commands;

public sealed class GridNamingCommandTests
{
    private static string Names(CommandHarness revit) => string.Join(", ", new FilteredElementCollector(revit.Document)
        .OfClass(typeof(Grid)).OrderBy(g => g.Id.Value).Select(g => g.Name));

    /// <summary>
    /// Each preview row becomes "before→after", followed by a space and the note when the row has
    /// one.
    /// </summary>
    private static string Rows(CommandRun run) =>
        string.Join(" / ", run.Preview!.Rows.Select(r => $"{r.Before}→{r.After}{(r.Note is null ? "" : " " + r.Note)}"));

    [Fact]
    public void RenamesVerticalGridsLeftToRight_SuffixingTheHorizontalGridHoldingANewName()
    {
        var revit = CommandHarness.Open("GridNaming");

        var run = revit.Run(new GridNamingCommand());

        // The vertical grids C, A and B are numbered 1, 2, 3 by position, not by id order. The
        // horizontal grid 1 already holds a target name, so it is listed for renaming to 1_eski.
        Assert.Equal("C→1 / A→2 / B→3 / 1→1_eski conflicting grid, will be suffixed", Rows(run));
        Assert.Equal(["Arc-shaped grids were skipped: R",
            "Suffixed grids get their final names when you rename the other group.",
            "Grids in the other group are left untouched: 1, Y"], run.Preview!.Warnings!);
        Assert.True(run.Result.Success, run.Result.Message.En);
        Assert.Equal("3 grids renamed, 0 already correct, 1 conflicting grids suffixed.", run.Result.Message.En);
        // The suffixing comes first, so the name 1 is free before C takes it.
        Assert.Equal(["1 → 1_eski", "C → 1", "A → 2", "B → 3"], run.Result.ChangedItems!);
        // The arc grid R and the other group's Y keep their names.
        Assert.Equal("1, 2, 3, 1_eski, Y, R", Names(revit));

        // A second run finds every grid named already.
        var again = revit.Run(new GridNamingCommand());
        // On the second run the three vertical grids already match and no grid holds a target
        // name, so no suffix row appears.
        Assert.Equal("1→1 unchanged / 2→2 unchanged / 3→3 unchanged", Rows(again));
        Assert.Equal("0 grids renamed, 3 already correct.", again.Result.Message.En);
    }

    [Fact]
    public void CollisionWithoutSuffixing_IsWarnedAndRefused_LeavingAllNames()
    {
        var revit = CommandHarness.Open("GridNaming");

        // With suffixing off, the preview still lists the three renames but warns. Execute then
        // refuses, so every name stays as it was.
        var run = revit.Run<GridNamingSettings>(new GridNamingCommand(), s => s.SuffixConflicting = false);

        Assert.Equal("C→1 / A→2 / B→3", Rows(run));
        Assert.Contains("New names collide with existing names of other grids: 1. Applying will fail; " +
            "enable the '_eski' suffix option or rename those grids first.", run.Preview!.Warnings!);
        Assert.False(run.Result.Success);
        Assert.Equal("New names collide with existing grid names: 1. No changes were made. " +
            "You can enable the '_eski' suffix option in settings.", run.Result.Message.En);
        Assert.Equal("C, A, B, 1, Y, R", Names(revit));
    }

    [Fact]
    public void NoGridInTheChosenGroup_IsReportedAndFails()
    {
        var revit = CommandHarness.Open("GridNaming");
        // Elements 404 and 406 are selected, and with OnlySelected none of them is a grid of the
        // chosen group.
        revit.Select(404, 406);

        var run = revit.Run<GridNamingSettings>(new GridNamingCommand(), s => s.OnlySelected = true);

        Assert.Empty(run.Preview!.Rows);
        Assert.Contains("No grids to rename in the chosen group.", run.Preview.Warnings!);
        Assert.False(run.Result.Success);
        Assert.Equal("No grids to rename in the chosen group.", run.Result.Message.En);
        Assert.Equal("C, A, B, 1, Y, R", Names(revit));
    }
}
