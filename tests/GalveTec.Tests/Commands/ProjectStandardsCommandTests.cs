/*
 * Checks that the project standards command copies missing types and view templates from a
 * standards library file into the model. When ConvertExisting is set, it also switches existing
 * elements to the copied types. Without the library file the command fails. The passing test
 * places the file at the user library path and deletes it in finally, so the failing test can rely
 * on the file being absent.
 */
using Autodesk.Revit.DB;
using GalveTec.Core.Standards;
using GalveTec.Revit.Adapter.Commands;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Tests.Commands;

// The standards project is looked up in %APPDATA%\GalveTec\Library, which the harness points at a
// temporary folder; the tests that place it there run one after another.
[Collection(RuntimeCollection.Name)]
public sealed class ProjectStandardsCommandTests
{
    [Fact]
    public void CopiesTheMissingWfTypesAndTemplates_AndSwitchesLevelsToTheWfType()
    {
        var revit = CommandHarness.Open("ProjectStandards");
        // The library folder may not exist yet, and File.Copy needs it.
        Directory.CreateDirectory(Path.GetDirectoryName(ProjectStandards.UserLibraryPath)!);
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Models", "ProjectStandardsSource.json"), ProjectStandards.UserLibraryPath, true);
        try
        {
            var run = revit.Run<ProjectStandardsSettings>(new ProjectStandardsCommand(), s => s.ConvertExisting = true);

            Assert.Equal("2 types, 1 view templates copied, 1 elements switched to GalveTec types.", run.Result.Message.En);
            // A type already present in the project is listed as unchanged rather than copied
            // again.
            Assert.Equal(["Basic Wall · WF_Duvar 200"], run.Result.UnchangedItems!);
            // Type and view names are sorted ordinally, so the check does not depend on collector
            // order.
            Assert.Equal(["Kat Başlığı", "WF_Duvar 100", "WF_Duvar 200", "WF_Kot", "WF_Mimari Plan"], new FilteredElementCollector(revit.Document)
                .WhereElementIsElementType().Cast<Element>().Concat(new FilteredElementCollector(revit.Document).OfClass(typeof(View)))
                .Select(e => e.Name).Order(StringComparer.Ordinal));
            Assert.Equal("WF_Kot", revit.Document.GetElement(revit.Get<Level>(11).GetTypeId())!.Name);
            // Element 30 must be a wall type with a compound width of 0.5 ft; any other element
            // yields 0 and fails.
            Assert.Equal(0.5, revit.Document.GetElement(new ElementId(30L)) is WallType t ? t.GetCompoundStructure().GetWidth() : 0, 6);
        }
        finally
        {
            // Removing the file restores the missing-library state that the second test expects.
            File.Delete(ProjectStandards.UserLibraryPath);
        }
    }

    [Fact]
    public void WithoutTheStandardsProject_Fails()
    {
        var run = CommandHarness.Open("ProjectStandards").Run(new ProjectStandardsCommand());

        Assert.False(run.Result.Success);
        Assert.StartsWith("GalveTec-Standart.rvt was not found.", run.Result.Message.En);
    }
}
