/*
 * Checks that the column-types command turns sizes picked in the material library dialog into
 * types of the column family, each carrying a structural material. A fake dialog records the model
 * it was shown and returns fixed selections. It goes into the runtime's process-wide
 * MaterialLibrary slot, so the class joins the serial runtime collection and clears the slot in
 * finally.
 */
using Autodesk.Revit.DB;
using GalveTec.Contracts.Materials;
using GalveTec.Revit.Adapter.Commands;
using GalveTec.Revit.Adapter.Framework;

namespace GalveTec.Tests.Commands;

[Collection(RuntimeCollection.Name)]
public sealed class ColumnTypesCommandTests
{
    private sealed class Library(params MaterialLibrarySelection[] choice) : IMaterialLibraryDialog
    {
        public MaterialLibraryModel? Shown { get; private set; }

        public IReadOnlyList<MaterialLibrarySelection>? ShowFor(MaterialLibraryModel model, IntPtr ownerWindow)
        {
            // Keeps the model the command built, so the test can check which items the command
            // flagged as already in the project.
            Shown = model;
            return choice;
        }
    }

    [Fact]
    public void CreatesTheChosenSizes_AsTypesOfTheColumnFamily_WithTheirConcrete()
    {
        var revit = CommandHarness.Open("ColumnTypes");
        // The first size names no material and the second names its own; the ChangedItems
        // assertion below shows that 30x30 then gets WF_Beton C30/37.
        var library = new Library(new("30x30"), new("30x60", "WF_Beton C25/30"));
        GalveTecRuntime.MaterialLibrary = library;
        try
        {
            var run = revit.Run(new ColumnTypesCommand());

            Assert.True(run.Result.Success, run.Result.Message.En);
            // Of everything offered in the dialog, only 30x30 may be flagged InProject.
            Assert.Equal(["30x30"], library.Shown!.Groups.SelectMany(g => g.Items).Where(i => i.InProject).Select(i => i.Key));
            // The order is asserted exactly: 30x60 comes first although it was picked second.
            Assert.Equal(["30x60: WF_Beton C25/30", "30x30: WF_Beton C30/37"], run.Result.ChangedItems!);
            var types = new FilteredElementCollector(revit.Document).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>()
                .ToDictionary(s => s.Name);
            Assert.Equal(["30x30", "30x60"], types.Keys.Order());
            // Parameters come back in feet, and feet × 304.8 gives mm, so 30x60 must have h = 600
            // and 30x30 must have b = 300; rounding to six places absorbs floating-point error.
            Assert.Equal(600, Math.Round(types["30x60"].LookupParameter("h")!.AsDouble() * 304.8, 6));
            Assert.Equal(300, Math.Round(types["30x30"].LookupParameter("b")!.AsDouble() * 304.8, 6));
            Assert.Equal("WF_Beton C25/30", revit.Document.GetElement(
                types["30x60"].get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM)!.AsElementId())!.Name);
        }
        finally
        {
            GalveTecRuntime.MaterialLibrary = null;
        }
    }
}
