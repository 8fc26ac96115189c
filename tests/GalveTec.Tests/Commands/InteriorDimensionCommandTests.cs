/*
 * Checks the interior dimension command, which dimensions each room's width and depth and adds
 * rows through doors and windows, replacing the dimensions it placed earlier in the view. The
 * cases are default settings on the prepared plan, view 2002 without rooms, and PrepareSettings
 * with no document.
 */
using Autodesk.Revit.DB;
using GalveTec.Core.InteriorDimensioning;
using GalveTec.Revit.Adapter.Commands;

namespace GalveTec.Tests.Commands;

public sealed class InteriorDimensionCommandTests
{
    [Fact]
    public void DimensionsRoomWidthsDepthsAndDoorDetails_ReplacingTheEarlierTaggedDimension()
    {
        var revit = CommandHarness.Open("InteriorDimension");

        var run = revit.Run<InteriorDimensionSettings>(new InteriorDimensionCommand(), s =>
            Assert.Equal(["Doğrusal 2.5"], s.AvailableDimensionTypes));

        // Preview rows are in cm, and each detail row sums back to its room size, e.g. 250 + 90 +
        // 250 = 590. Room 2 has no horizontal detail row.
        Assert.Equal(["1|width|590", "1|horizontal door/window detail|250 · 90 · 250  (Σ 590)", "1|depth|894",
                "1|vertical door/window detail|402 · 90 · 402  (Σ 894)", "2|width|590", "2|depth|894",
                "2|vertical door/window detail|402 · 90 · 402  (Σ 894)"],
            run.Preview!.Rows.Select(r => $"{r.Target}|{r.Before}|{r.After}"));
        Assert.Equal(["1 unplaced or unenclosed rooms were skipped.", "1 previous GalveTec interior dimensions in this view will be replaced."],
            run.Preview.Warnings!);
        Assert.True(run.Result.Success, run.Result.Message.En);
        Assert.Equal("7 interior dimensions created, 1 old ones replaced, 1 issues.", run.Result.Message.En);
        Assert.Equal("1: width = 590", run.Result.ChangedItems![0]);
        // Element 950 is the earlier tagged interior dimension that the run replaces.
        Assert.Null(revit.Document.GetElement(new ElementId(950L)));
        // In mm, 2498 + 900 + 2498 = 5896 and 4022 + 900 + 4022 = 8944. These round to the
        // preview's 590 and 894 cm, and 2498 and 4022 round to 250 and 402.
        Assert.Equal(["5896", "2498 900 2498", "8944", "4022 900 4022", "5896", "8944", "4022 900 4022"], revit.DimensionValuesMm());
    }

    [Fact]
    public void PlanWithoutRooms_FailsWithNothingToDimension()
    {
        var revit = CommandHarness.Open("InteriorDimension");
        revit.UiApplication.ActiveUIDocument!.ActiveView = revit.Get<View>(2002);

        var run = revit.Run(new InteriorDimensionCommand());

        Assert.Empty(run.Preview!.Rows);
        Assert.Equal(["No rooms to dimension."], run.Preview.Warnings!);
        Assert.False(run.Result.Success);
        Assert.Equal("No rooms to dimension.", run.Result.Message.En);
        // The document still holds exactly one dimension, so the failed run neither created nor
        // deleted any.
        Assert.Single(revit.DimensionValuesMm());
    }

    [Fact]
    public void WithoutADocument_PrepareSettingsLeavesTheTypeList()
    {
        var revit = CommandHarness.Open(null);
        var settings = new InteriorDimensionSettings();

        new InteriorDimensionCommand().PrepareSettings(revit.Context, settings);

        Assert.Empty(settings.AvailableDimensionTypes);
    }
}
