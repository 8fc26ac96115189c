/*
 * Runs the project calculations command on a model with one level and one unit. It checks the
 * preview rows, the summary message, the written room parameters, the created area plans and the
 * returned error list. A second test shows that calling Execute directly on a fresh instance,
 * without the preview step, cancels.
 */
using Autodesk.Revit.DB;
using GalveTec.Core.Regulation;
using GalveTec.Revit.Adapter.Commands;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Tests.Commands;

public sealed class ProjectCalculationsCommandTests
{
    [Fact]
    public void CalculatesTheProject_WritesUnitResults_AndDrawsAreaPlansAndCalculationViews()
    {
        var revit = CommandHarness.Open("ProjectCalculations");

        var run = revit.Run(new ProjectCalculationsCommand());

        // Each row is flattened to "Target|Before|After" so whole rows can be matched as strings.
        var rows = run.Preview!.Rows.Select(r => $"{r.Target}|{r.Before}|{r.After}").ToList();
        Assert.Contains("Zemin|gross 30.04 m²|FAR 30.04 m² · 30% 0.00 m² · footprint 30.04 m²", rows);
        Assert.Contains("Unit 1 (Zemin)|net 24.90 m²|gross 30.04 m² · common share 0.00 m² · overall gross 30.04 m²", rows);
        Assert.Contains("Floor area ratio|allowed 750.00 m²|30.04 m²", rows);
        Assert.True(run.Result.Success);
        // The single error counted here is the Shelter shortfall listed in Errors below.
        Assert.Equal("1 levels, 1 units: 1 errors — Shelter.", run.Result.Message.En);
        Assert.Equal(["Results written to 2 rooms; schedule: WF Unit List (created)", "3 area plans: 3 areas, 12 boundary lines",
            "10 boxes: WF Calculation Boxes; 1 tables: WF Floor Area Table"], run.Result.ChangedItems);
        Assert.Equal(["ERROR: Shelter: required 3,00 m², provided 0,00 m².",
            "MANUAL: Computed totals should be compared with the calculation boxes on the sheet."], run.Result.Errors);
        var salon = revit.Get<Element>(301);
        Assert.Equal("1+1", salon.LookupParameter(UnitParameters.RoomLabel.Name)!.AsString());
        // Room areas are stored in square feet; multiplying by 0.09290304 gives m², rounded to 2
        // decimals to match the 30.04 in the preview.
        Assert.Equal(30.04, Math.Round(salon.LookupParameter(UnitParameters.GrossArea.Name)!.AsDouble() * 0.09290304, 2));
        var areas = new FilteredElementCollector(revit.Document).OfCategory(BuiltInCategory.OST_Areas).Cast<Area>().ToList();
        // The areas in this scheme add up to the same 30.04 m² as the floor area ratio row.
        Assert.Equal(30.04, Math.Round(areas.Where(a => a.AreaScheme.Name == "WF Emsal").Sum(a => a.Area) * 0.09290304, 2));
    }

    [Fact]
    public void ExecuteWithoutPreviewOnThisInstance_IsCancelled()
    {
        var revit = CommandHarness.Open("ProjectCalculations");

        // A new command instance has had no preview, so Execute returns a cancelled result.
        Assert.True(new ProjectCalculationsCommand().Execute(revit.Context, new ProjectCalculationsSettings()).IsCancelled);
    }
}
