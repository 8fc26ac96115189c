/*
 * Builds a roll sheet from the model's unplaced views. The test checks the preview and message,
 * that a single sheet is made active with one viewport per view, and the roll title block family
 * created for it. The Open helper points family templates at the output folder; the third test
 * blanks that path to show the command throws before creating any sheet or family. The first test
 * also saves the model and reads its JSON file to find the text notes written into the family.
 */
using System.Text.Json;
using Autodesk.Revit.DB;
using GalveTec.Revit.Adapter.Commands;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Tests.Commands;

public sealed class RollSheetCommandTests
{
    private static CommandHarness Open(string model = "RollSheet")
    {
        var revit = CommandHarness.Open(model);
        // Revit's own family templates: the stand-ins in stubs/Revit/FamilyTemplates, copied beside the stand-in.
        revit.Application.FamilyTemplatePath = Path.Combine(AppContext.BaseDirectory, "FamilyTemplates");
        return revit;
    }

    [Fact]
    public void LaysTheUnplacedViewsOutOnOneRollSheet_WithItsOwnTitleBlockFamily()
    {
        var revit = Open();

        var run = revit.Run(new RollSheetCommand());

        // The cover starts at x = 0 with a width of 210 mm, and page 1 starts at 0.21 m with a
        // width of 648 mm; 210 + 648 = 858 mm, which is the 0.86 m total below.
        Assert.Equal(["Cover||x = 0.00 m, 210 mm", "Page 1|Zemin Kat Planı, 1. Kat Planı|x = 0.21 m, 648 mm"],
            run.Preview!.Rows.Select(r => $"{r.Target}|{r.Before}|{r.After}"));
        Assert.Contains("Roll width 30 cm, total length 0.86 m (1 roll(s)).", run.Preview.Warnings!);
        Assert.True(run.Result.Success);
        Assert.StartsWith("1 roll sheet(s) built (width 30 cm, total 0.86 m). Sheet: A101 — RULO PAFTA", run.Result.Message.En);
        var sheet = Assert.Single(RollViewCatalog.RollSheets(revit.Document));
        Assert.Equal(sheet.Id, revit.Document.ActiveView!.Id);
        // The viewports point at views 501 and 502, sorted so their order does not matter.
        Assert.Equal([501L, 502L], sheet.GetAllViewports().Select(id => ((Viewport)revit.Document.GetElement(id)!).ViewId.Value).Order());
        Assert.StartsWith(RollViewCatalog.RollFamilyPrefix, Assert.Single(new FilteredElementCollector(revit.Document).OfClass(typeof(Family))).Name);
        // The shipped cover and title-block templates are filled: the saved model's roll family holds the texts.
        Assert.DoesNotContain(run.Preview.Warnings!, w => w.StartsWith("Template problem"));
        revit.Document.Save();
        using var saved = JsonDocument.Parse(File.ReadAllText(revit.Document.PathName));
        // Finds the single Family element in the saved JSON and collects the text of the TextNote
        // elements in its content.
        var texts = saved.RootElement.GetProperty("elements").EnumerateArray().Single(e => e.GetProperty("class").GetString() == "Family")
            .GetProperty("content").GetProperty("elements").EnumerateArray()
            .Where(e => e.GetProperty("class").GetString() == "TextNote").Select(e => e.GetProperty("text").GetString()).ToList();
        Assert.Equal(2, texts.Count(t => t == "Bahçe Evleri"));   // the cover's and the page's
        Assert.Contains("M-01", texts);
    }

    [Fact]
    public void NoViewsToLayOut_Fails()
    {
        var run = Open("Empty").Run(new RollSheetCommand());

        // An empty model still produces a preview, just with no rows.
        Assert.Empty(run.Preview!.Rows);
        Assert.StartsWith("No views to lay out.", run.Result.Message.En);
    }

    [Fact]
    public void TitleBlockTemplateMissing_ThrowsBeforeTheModelIsTouched()
    {
        var revit = Open();
        revit.Application.FamilyTemplatePath = "";

        var error = Assert.Throws<FileNotFoundException>(() => revit.Run(new RollSheetCommand()));

        // The exception carries the Turkish message text.
        Assert.Equal("Antet aile şablonu (New Size metric.rft) bulunamadı.", error.Message);
        // No sheet and no family exist, so nothing was created before the throw.
        Assert.Empty(new FilteredElementCollector(revit.Document).OfClass(typeof(ViewSheet)));
        Assert.Empty(new FilteredElementCollector(revit.Document).OfClass(typeof(Family)));
    }
}
