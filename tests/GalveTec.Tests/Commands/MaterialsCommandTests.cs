/*
 * Checks the materials command, which installs materials picked in a library dialog, refreshes
 * ones already in the project and stamps a class value on each. PickingLibrary records the model
 * it was shown and returns the keys it was built with. The tests put it in the runtime's
 * process-wide MaterialLibrary slot, so they run in the serial runtime collection.
 */
using Autodesk.Revit.DB;
using GalveTec.Contracts.Materials;
using GalveTec.Revit.Adapter.Commands;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Tests.Commands;

/// <summary>The library dialog as the add-in hands it in (GalveTecRuntime.MaterialLibrary): picks the given keys.</summary>
internal sealed class PickingLibrary(params string[] keys) : IMaterialLibraryDialog
{
    public MaterialLibraryModel? Shown { get; private set; }

    public IReadOnlyList<MaterialLibrarySelection>? ShowFor(MaterialLibraryModel model, IntPtr ownerWindow)
    {
        Shown = model;
        // Each key becomes a bare selection; an empty key list returns an empty list, which the
        // command treats as nothing picked.
        return keys.Select(k => new MaterialLibrarySelection(k)).ToList();
    }
}

[Collection(RuntimeCollection.Name)]
public sealed class MaterialsCommandTests
{
    private static string[] Materials(Document document) =>
        new FilteredElementCollector(document).OfClass(typeof(Material)).Select(m => m.Name).Order().ToArray();

    [Fact]
    public void InstallsThePickedMaterials_RefreshingOnesInTheProject_AndStampsTheirClass()
    {
        var revit = CommandHarness.Open("Materials");
        // WF_Beton C30/37 already exists as element 20, so it counts as updated and the steel
        // counts as added, giving "1 materials added, 1 updated".
        var library = new PickingLibrary("WF_Beton C30/37", "WF_Çelik S355");
        GalveTecRuntime.MaterialLibrary = library;

        var run = revit.Run(new MaterialsCommand());

        Assert.Contains(library.Shown!.Groups.SelectMany(g => g.Items), i => i.Key == "WF_Beton C30/37" && i.InProject);
        Assert.True(run.Result.Success);
        Assert.Equal("1 materials added, 1 updated.", run.Result.Message.En);
        Assert.Equal(["WF_Beton C30/37", "WF_Çelik S355"], Materials(revit.Document));
        var concrete = revit.Get<Material>(20);
        Assert.Equal("Beton.C30", MaterialClassParameter.Read(concrete));
        // The refresh rewrites the existing material's appearance, so its colour must no longer
        // have red 10.
        Assert.NotEqual(10, concrete.Color.Red);
        // Reload saves, closes and reopens the file, so the class stamped on the added steel must
        // survive a save.
        Assert.Equal("Celik.S355", MaterialClassParameter.Read(MaterialWriter.Find(revit.Reload(), "WF_Çelik S355")!));
    }

    [Fact]
    public void NothingPicked_IsCancelled_AndChangesNothing()
    {
        var revit = CommandHarness.Open("Materials");
        GalveTecRuntime.MaterialLibrary = new PickingLibrary();

        var run = revit.Run(new MaterialsCommand());

        Assert.True(run.Result.IsCancelled);
        Assert.False(revit.Document.IsModified);
    }

    [Theory]
    [InlineData("ReadOnly", true, "Materials can only be added to an editable project file.")]
    [InlineData("Materials", false, "The Material Library window could not be started.")]
    public void ReadOnlyDocumentOrMissingDialog_Fails(string model, bool withDialog, string expected)
    {
        var revit = CommandHarness.Open(model);
        // The ReadOnly case supplies a dialog, so its refusal comes from the model. The Materials
        // case supplies none, so its refusal comes from the missing dialog.
        GalveTecRuntime.MaterialLibrary = withDialog ? new PickingLibrary("WF_Beton C30/37") : null;

        var run = revit.Run(new MaterialsCommand());

        Assert.Equal((false, expected), (run.Result.Success, run.Result.Message.En));
    }
}
