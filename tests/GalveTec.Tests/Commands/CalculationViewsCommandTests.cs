/*
 * Runs the calculation-views command through CommandHarness on two test models. On the first, the
 * settings callback checks and edits the Emsal style, and the test then reads the model back: the
 * template's scale, hidden categories and fill scheme, the names of the other two templates, and
 * the template set on plan 901. On the empty model no template can be built, yet the run still
 * succeeds and gives its reasons in Errors.
 */
using Autodesk.Revit.DB;
using GalveTec.Core.Regulation;
using GalveTec.Revit.Adapter.Commands;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Tests.Commands;

public sealed class CalculationViewsCommandTests
{
    [Fact]
    public void ReadsTheTemplates_WritesTheEditedStyles_CreatesMissingTemplates_AndAppliesThemToThePlans()
    {
        var revit = CommandHarness.Open("CalculationViews");

        var run = revit.Run<CalculationViewSettings>(new CalculationViewsCommand(), s =>
        {
            // These are the values the command read from the model's existing template before any
            // edit, so this pins the reading side as well as the writing side.
            Assert.Equal((200, CalculationViewDetail.Ince), (s.Emsal.Scale, s.Emsal.Detail));
            s.Emsal.Scale = 50;
            // Only walls and rooms are listed, so after the run rooms are visible and doors, which
            // are not listed, are hidden.
            s.Emsal.Visible = ["walls", "rooms"];
        });

        Assert.True(run.Result.Success, run.Result.Message.En);
        Assert.Null(run.Result.Errors);
        var emsal = CalculationAreas.FindTemplate(revit.Document, CalculationViewPurpose.Emsal)!;
        Assert.Equal(50, emsal.Scale);
        Assert.False(emsal.GetCategoryHidden(new ElementId(BuiltInCategory.OST_Rooms)));
        Assert.True(emsal.GetCategoryHidden(new ElementId(BuiltInCategory.OST_Doors)));
        // The calculation notes and the area boundaries (Lines, with their Area Boundary subcategory) always stay.
        Assert.All([BuiltInCategory.OST_TextNotes, BuiltInCategory.OST_Lines, BuiltInCategory.OST_AreaSchemeLines],
            c => Assert.False(emsal.GetCategoryHidden(new ElementId(c))));
        Assert.Equal(950, emsal.GetColorFillSchemeId(new ElementId(BuiltInCategory.OST_Areas)).Value);
        Assert.Equal("WF_%30", CalculationAreas.FindTemplate(revit.Document, CalculationViewPurpose.ThirtyPercent)!.Name);
        Assert.Equal("WF_Bağımsız Bölüm", CalculationAreas.FindTemplate(revit.Document, CalculationViewPurpose.Units)!.Name);
        Assert.Equal(emsal.Id, revit.Get<ViewPlan>(901).ViewTemplateId);
        // A changed item names the plan, then the level, then the template applied to it, joined
        // by " · " and " ← ".
        Assert.Contains("WF Emsal · Zemin ← WF_Emsal", run.Result.ChangedItems!);
        // The temporary area plans the missing templates were made from are gone again.
        Assert.Single(new FilteredElementCollector(revit.Document).OfClass(typeof(ViewPlan)).Cast<ViewPlan>(), v => !v.IsTemplate);
    }

    [Fact]
    public void WithoutAreaSchemesAndLevels_NoTemplateCanBeMade_AndTheNotesSaySo()
    {
        // Run without a callback, so the command's loaded settings go through unedited.
        var run = CommandHarness.Open("Empty").Run(new CalculationViewsCommand());

        Assert.True(run.Result.Success);
        Assert.Empty(run.Result.ChangedItems!);
        // The run still counts as a success with nothing changed: each template that cannot be
        // built is reported as one Errors line, in the order Emsal, %30, Bağımsız Bölüm, after the
        // note on the missing second area scheme.
        Assert.Equal(["Projede ikinci bir alan şeması yok; bağımsız bölüm alan planı üretilmedi.",
            "WF_Emsal: alan şeması ya da kat bulunamadı; şablon kurulamadı.",
            "WF_%30: alan şeması ya da kat bulunamadı; şablon kurulamadı.",
            "WF_Bağımsız Bölüm: alan şeması ya da kat bulunamadı; şablon kurulamadı."], run.Result.Errors);
    }
}
