/*
 * Runs the wall type command with a PickingLibrary built from wall type keys and installed on the
 * static runtime hook. The main test checks that one picked type is created with its layer
 * materials and that one already in the project is rebuilt. The other tests cover a project with
 * no basic wall type to copy, a read-only file, and a missing dialog.
 */
using Autodesk.Revit.DB;
using GalveTec.Revit.Adapter.Commands;
using GalveTec.Revit.Adapter.Framework;

namespace GalveTec.Tests.Commands;

/// <summary>
/// Shares the collection of tests that set static runtime hooks, so they never overlap.
/// </summary>
[Collection(RuntimeCollection.Name)]
public sealed class WallTypeCommandTests
{
    private const string Brick = "WF_Duvar 10 (Tuğla 13.5) - Sıva 3+3";

    [Fact]
    public void CreatesAndRebuildsThePickedWallTypes_WithTheirLayerMaterials()
    {
        var revit = CommandHarness.Open("WallType");
        var library = new PickingLibrary(Brick, "WF_Perde 25 C30");
        GalveTecRuntime.MaterialLibrary = library;

        var run = revit.Run(new WallTypeCommand());

        // The dialog model offered to the library marks the concrete type as already in the
        // project.
        Assert.Contains(library.Shown!.Groups.SelectMany(g => g.Items), i => i.Key == "WF_Perde 25 C30" && i.InProject);
        Assert.True(run.Result.Success, run.Result.Message.En);
        Assert.StartsWith("1 wall types created, 1 rebuilt, ", run.Result.Message.En);
        var brick = new FilteredElementCollector(revit.Document).OfClass(typeof(WallType)).Cast<WallType>().Single(t => t.Name == Brick);
        var layers = brick.GetCompoundStructure().GetLayers();
        // Layer widths go from feet to mm: 30, 100 and 30 are plaster, brick and plaster, as the
        // type name gives.
        Assert.Equal([30, 100, 30], layers.Select(l => Math.Round(l.Width * 304.8)));
        Assert.Equal((int)WallFunction.Interior, brick.get_Parameter(BuiltInParameter.FUNCTION_PARAM)!.AsInteger());
        // Existing type 31 is rebuilt to a single 250 mm layer.
        Assert.Equal(250, Math.Round(Assert.Single(revit.Get<WallType>(31).GetCompoundStructure().GetLayers()).Width * 304.8));
        // The sorted material names show which materials exist after the run, alongside the
        // project's Beton.
        Assert.Equal(["Beton", "WF_Beton C30/37", "WF_Kagir Tuğla Yatay Delikli", "WF_Sıva Kireç-Çimento"],
            new FilteredElementCollector(revit.Document).OfClass(typeof(Material)).Select(m => m.Name).Order());
    }

    [Fact]
    public void NoBasicWallTypeToCopy_Fails()
    {
        var revit = CommandHarness.Open("Materials");
        GalveTecRuntime.MaterialLibrary = new PickingLibrary(Brick);

        var run = revit.Run(new WallTypeCommand());

        Assert.Equal("No basic wall type is available in this project to use as a template.", run.Result.Message.En);
        // The only material stays the one already there, so nothing was added before the failure.
        Assert.Single(new FilteredElementCollector(revit.Document).OfClass(typeof(Material)));
    }

    [Theory]
    [InlineData("ReadOnly", true, "Wall types can only be created in an editable project file.")]
    [InlineData("WallType", false, "The library window could not be started.")]
    public void ReadOnlyDocumentOrMissingDialog_Fails(string model, bool withDialog, string expected)
    {
        var revit = CommandHarness.Open(model);
        GalveTecRuntime.MaterialLibrary = withDialog ? new PickingLibrary(Brick) : null;

        var run = revit.Run(new WallTypeCommand());

        Assert.Equal((false, expected), (run.Result.Success, run.Result.Message.En));
    }
}
