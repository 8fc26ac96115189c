/*
 * Runs the grid dimension command on one model through the harness and checks its preview, its
 * result message and the dimensions left in the document. Settings are edited between
 * PrepareSettings and Preview, so the dimension type list the command filled in can be checked and
 * then chosen. The cases are a full run that replaces an earlier tagged dimension, a run in view
 * 2002 whose failed rows roll back the replacement, an overall total that cannot be built, and
 * PrepareSettings with no document.
 */
using Autodesk.Revit.DB;
using GalveTec.Core.GridDimensioning;
using GalveTec.Revit.Adapter.Commands;

namespace GalveTec.Tests.Commands;

public sealed class GridDimensionCommandTests
{
    [Fact]
    public void PlacesGridChainOverallAndOpeningRows_ReplacingTheEarlierTaggedDimension()
    {
        var revit = CommandHarness.Open("GridDimension");

        var run = revit.Run<GridDimensionSettings>(new GridDimensionCommand(), s =>
        {
            // PrepareSettings has filled the type list from the document, which offers exactly one
            // linear type.
            Assert.Equal(["Doğrusal 2.5"], s.AvailableDimensionTypes);
            s.DimensionTypeName = "Doğrusal 2.5";
            s.Group = DimensionGroupFilter.Vertical;
            s.Side = DimensionSide.LowSide;
        });

        // The After column is in cm: each 6096 mm spacing rounds to 610, and the 12192 mm extent
        // is 1219.2, shown as 1219.
        Assert.Equal(["Vertical grids — bottom (3)|detail + grid + total|610 · 610  (Outer bounds: 1219 cm)"],
            run.Preview!.Rows.Select(r => $"{r.Target}|{r.Before}|{r.After}"));
        Assert.Equal(["1 previous GalveTec grid dimensions in this view will be replaced."], run.Preview.Warnings!);
        Assert.True(run.Result.Success, run.Result.Message.En);
        // The three new dimensions are the grid chain (6096 6096), the total (12192) and the
        // opening row. The opening row's 2698 + 900 + 8794 = 12392 mm runs 200 mm past the grid
        // extent, because it reaches the outer wall faces.
        Assert.Equal("3 dimensions created, 1 old dimensions deleted.", run.Result.Message.En);
        Assert.Null(run.Result.Errors);
        // The earlier ground-floor dimension (legacy id) is gone; the upper floor's stays. The opening row runs
        // from the outer face of the left wall over the door's jambs to the outer face of the right wall.
        Assert.Equal(["12192", "6096 6096", "12192", "2698 900 8794"], revit.DimensionValuesMm());
        Assert.Null(revit.Document.GetElement(new ElementId(901L)));
        // Scoping the collector to view 2001 checks only the dimensions owned by that view, and
        // each of them must carry type id 330.
        Assert.All(new FilteredElementCollector(revit.Document, new ElementId(2001L)).OfClass(typeof(Dimension)),
            d => Assert.Equal(330L, d.GetTypeId().Value));
    }

    [Fact]
    public void FailedOpeningRows_RollBackTheReplacement_KeepingThePreviousDimension()
    {
        var revit = CommandHarness.Open("GridDimension");
        // Default settings in view 2002 give four rows and four errors. Because any failure rolls
        // back the whole replacement, the document is left with just its two original 12192
        // dimensions.
        revit.UiApplication.ActiveUIDocument!.ActiveView = revit.Get<View>(2002);

        var run = revit.Run(new GridDimensionCommand());

        Assert.Equal(4, run.Preview!.Rows.Count);
        Assert.False(run.Result.Success);
        Assert.Equal("Some dimensions failed; previous dimensions were preserved and replacement was rolled back.",
            run.Result.Message.En);
        Assert.Equal("Vertical grids — bottom: no suitable walls/openings for the opening row, skipped.", run.Result.Errors![0]);
        Assert.Equal(4, run.Result.Errors.Count);
        Assert.Equal(["12192", "12192"], revit.DimensionValuesMm());
    }

    [Fact]
    public void TotalToTheBuilding_OnAPlanWithoutBuildingGeometry_SkipsTheOverallInsteadOfThrowing()
    {
        var revit = CommandHarness.Open("GridDimension");
        revit.UiApplication.ActiveUIDocument!.ActiveView = revit.Get<View>(2002);

        var run = revit.Run<GridDimensionSettings>(new GridDimensionCommand(), s =>
        {
            // With Building as the total reference on a plan without building geometry, the
            // overall is reported as an issue. The run still succeeds and creates one dimension.
            s.TotalReference = TotalReferenceKind.Building;
            s.IncludeDetail = false;
            s.ReplaceExisting = false;
            s.Group = DimensionGroupFilter.Vertical;
            s.Side = DimensionSide.LowSide;
        });

        Assert.True(run.Result.Success, run.Result.Message.En);
        Assert.Equal("1 dimensions created, 1 issues.", run.Result.Message.En);
        Assert.Equal(["Vertical grids — bottom: no references at the building extremes including balconies; overall skipped."],
            run.Result.Errors!);
    }

    [Fact]
    public void WithoutADocument_PrepareSettingsLeavesTheTypeList()
    {
        var revit = CommandHarness.Open(null);
        var settings = new GridDimensionSettings();

        new GridDimensionCommand().PrepareSettings(revit.Context, settings);

        // With no document, PrepareSettings has nothing to read types from and must leave the list
        // empty instead of throwing.
        Assert.Empty(settings.AvailableDimensionTypes);
    }
}
