/*
 * Rebuilds the roll title block family recorded on sheet 650. The sheet and its viewport 660
 * survive, while element 700 no longer exists. The new family name follows the timestamp pattern
 * and replaces the old name both in the changed-items line and on the sheet's single title block
 * instance.
 */
using Autodesk.Revit.DB;
using GalveTec.Revit.Adapter.Commands;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Tests.Commands;

// RollSheetFields reads the office profile through GalveTecRuntime.SettingsStore.
[Collection(RuntimeCollection.Name)]
public sealed class RollSheetUpdateCommandTests
{
    [Fact]
    public void RebuildsTheTitleBlockFamilyOfTheStoredRoll_KeepingTheSheetAndItsViewports()
    {
        var revit = CommandHarness.Open("RollSheetUpdate");
        revit.Application.FamilyTemplatePath = Path.Combine(AppContext.BaseDirectory, "FamilyTemplates");

        var run = revit.Run(new RollSheetUpdateCommand());

        Assert.True(run.Result.Success, run.Result.Message.En);
        var sheet = revit.Get<ViewSheet>(650);
        var stored = RollSheetStorage.Load(sheet)!;
        // The pattern is eight digits, a hyphen, six digits and a "-1" suffix, the same shape as
        // the old name it replaces.
        Assert.Matches(@"^GalveTec Rulo \d{8}-\d{6}-1$", stored.FamilyName);
        Assert.Equal(["A101 RULO PAFTA: GalveTec Rulo 20260101-120000-1 → " + stored.FamilyName], run.Result.ChangedItems!);
        // Collecting with the sheet id limits this to title blocks placed on that sheet.
        Assert.Equal([stored.FamilyName], new FilteredElementCollector(revit.Document, sheet.Id).OfCategory(BuiltInCategory.OST_TitleBlocks)
            .WhereElementIsNotElementType().Cast<FamilyInstance>().Select(i => i.Symbol.Family.Name));
        Assert.Null(revit.Document.GetElement(new ElementId(700L)));
        Assert.Equal([new ElementId(660L)], sheet.GetAllViewports());
        // The roll width from the stored record is kept through the rebuild.
        Assert.Equal(841, stored.RollWidthMm);
    }

}
