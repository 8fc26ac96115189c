/*
 * Runs the project information command with a callback that inspects and edits the settings the
 * form would show. It then checks the previewed permitted areas and the parameters written to
 * project information. The second test shows that a same-named parameter with number storage
 * blocks only that one field: it is reported and keeps its value, while the other fields are still
 * written.
 */
using Autodesk.Revit.DB;
using GalveTec.Core.ProjectInfo;
using GalveTec.Revit.Adapter.Commands;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Tests.Commands;

public sealed class ProjectInfoCommandTests
{
    [Fact]
    public void ReadsTheForm_PreviewsPermittedAreas_AndWritesIdentityAndParcelParameters()
    {
        var revit = CommandHarness.Open("ProjectInfo");

        var run = revit.Run<ProjectInfoSettings>(new ProjectInfoCommand(), s =>
        {
            // The settings arrive prefilled from the model before the callback edits them.
            Assert.Equal(("Konut", "101"), (s.ProjeAdi, s.Ada));
            s.MalSahibi = "Ali Veli";
            s.Parsel = "7";
            s.ParselAlani = "500";
            s.Taks = "0,30";
            s.Kaks = "1,50";
        });

        var rows = run.Preview!.Rows.ToDictionary(r => r.Target, r => r.After);
        // The values use decimal commas; 500 m² × 0.30 gives a 150 m² footprint and 500 × 1.50
        // gives 750 m² of floor area. The expected strings use the same N2 culture formatting as
        // the command.
        Assert.Equal($"{150.0:N2} m²", rows["Permitted footprint"]);
        Assert.Equal($"{750.0:N2} m²", rows["Permitted total floor area"]);
        Assert.True(run.Result.Success);
        Assert.Equal($"Project information saved. Permitted total floor area {750.0:N2} m².", run.Result.Message.En);
        Assert.Equal("Project identity: Mal sahibi.", run.Result.ChangedItems![0]);

        var info = revit.Reload().ProjectInformation;
        Assert.Equal("Ali Veli", info.get_Parameter(BuiltInParameter.CLIENT_NAME)!.AsString());
        // After a reload, ReadFromModel returns the values in the same text form they were
        // entered.
        var read = ProjectInfoCommand.ReadFromModel(info);
        Assert.Equal(("101", "7", "500", "0,30", "1,50"), (read.Ada, read.Parsel, read.ParselAlani, read.Taks, read.Kaks));
        Assert.Equal($"{750.0:N2} m²", info.LookupParameter(ParcelParameters.IzinliToplamAlan.Name)!.AsString());
    }

    [Fact]
    public void ParameterOfSameNameButOtherStorage_IsReportedSkipped_AndTheRestIsWritten()
    {
        // The model has a number parameter named "Pafta" on its project information.
        var revit = CommandHarness.Open("ProjectInfo");

        var run = revit.Run<ProjectInfoSettings>(new ProjectInfoCommand(), s => s.Pafta = "G21-c");

        Assert.True(run.Result.Success);
        Assert.Equal("Not written (read-only or name clash): Pafta.", run.Result.ChangedItems![^1]);
        // The number parameter keeps its value of 12, while Ada beside it is still written.
        Assert.Equal(12.0, revit.Document.ProjectInformation.LookupParameter("Pafta")!.AsDouble());
        Assert.Equal("101", revit.Document.ProjectInformation.LookupParameter("Ada")!.AsString());
    }
}
