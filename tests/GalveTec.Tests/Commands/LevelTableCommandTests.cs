/*
 * Checks that the level table command applies the edits made to its table of levels: renames,
 * elevation moves, additions and deletions. This includes the elements hosted on a deleted level
 * and a plan view for the new level. Levels lists every level by rising elevation as name:mm, so
 * the whole set is compared in one string.
 */
using Autodesk.Revit.DB;
using GalveTec.Core.Levels;
using GalveTec.Revit.Adapter.Commands;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Tests.Commands;

public sealed class LevelTableCommandTests
{
    private static string Levels(Document document) => string.Join(", ", new FilteredElementCollector(document)
        .OfClass(typeof(Level)).Cast<Level>().OrderBy(l => l.Elevation)
        .Select(l => $"{l.Name}:{Math.Round(UnitConversion.FeetToMm(l.Elevation))}"));

    [Fact]
    public void RenamesMovesAddsAndDeletesLevels_WithHostedElementsAndNewPlan()
    {
        var revit = CommandHarness.Open("LevelTable");

        var run = revit.Run<LevelTableSettings>(new LevelTableCommand(), s =>
        {
            var top = s.Table.Rows.Single(r => r.Name == "2. Kat");
            top.Name = "Teras";
            top.ElevationMm = 6500;
            s.Table.Remove(s.Table.Rows.Single(r => r.Name == "1. Kat"), closeGap: false);
            // Rows[0] is the top row, now Teras at 6500, so the new level lands at 6500 + 3000 =
            // 9500, shown as +9,50.
            s.Table.InsertAbove(s.Table.Rows[0], 3000);
        });

        // Elevations are signed metres with a comma decimal. A new row shows "—" before and a
        // deleted row shows "DELETED" after, with its hosted element count in the note.
        Assert.Equal(["2. Kat|+6,00|+6,50|→ Teras", "YENİ KAT|—|+9,50|new level", "1. Kat|+3,00|DELETED|1 elements go with it"],
            run.Preview!.Rows.Select(r => $"{r.Target}|{r.Before}|{r.After}|{r.Note}"));
        Assert.True(run.Result.Success, run.Result.Message.En);
        Assert.Null(run.Result.Errors);
        Assert.Equal("1 levels updated, 1 levels added, 1 levels deleted.", run.Result.Message.En);
        Assert.Equal("Zemin:0, Teras:6500, YENİ KAT:9500", Levels(revit.Document));
        Assert.Null(revit.Document.GetElement(new ElementId(101L)));
        // Adding a level must also create a plan view whose GenLevel is that level.
        Assert.Contains(new FilteredElementCollector(revit.Document).OfClass(typeof(ViewPlan)).Cast<ViewPlan>(),
            v => v.GenLevel?.Name == "YENİ KAT");
    }

    [Fact]
    public void UntouchedTable_PreviewsNothing_AndChangesNothing()
    {
        var revit = CommandHarness.Open("LevelTable");

        // An unedited table gives an empty preview, the message reports no change, and every level
        // keeps its name and elevation.
        var run = revit.Run(new LevelTableCommand());

        Assert.Empty(run.Preview!.Rows);
        Assert.Contains("Nothing changed in the table.", run.Preview.Warnings!);
        Assert.Equal("No levels changed.", run.Result.Message.En);
        Assert.Equal("Zemin:0, 1. Kat:3000, 2. Kat:6000", Levels(revit.Document));
    }
}
