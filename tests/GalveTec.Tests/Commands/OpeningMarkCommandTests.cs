/*
 * Checks the opening mark command, which writes a width/height mark into the Type Mark of door and
 * window types that have placed instances. TypeMarks reads the Type Mark of five fixed types, with
 * a missing value read as an empty string, so each test compares all the marks after the run.
 */
using Autodesk.Revit.DB;
using GalveTec.Core.OpeningMarks;
using GalveTec.Revit.Adapter.Commands;

namespace GalveTec.Tests.Commands;

public sealed class OpeningMarkCommandTests
{
    private static string TypeMarks(CommandHarness revit) => string.Join(", ", new long[] { 701, 702, 703, 711, 712 }
        .Select(id => revit.Get<ElementType>(id).get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK)!.AsString() ?? ""));

    [Fact]
    public void WritesSizeMarksToPlacedOpeningTypes_KeepingFilledMarks()
    {
        var revit = CommandHarness.Open("OpeningMark");

        // With OnlyEmpty the filled K1 mark is kept, the 90 x 210 door gets 90/210, and the window
        // already carries 120/150.
        var run = revit.Run<OpeningMarkSettings>(new OpeningMarkCommand(), s => s.OnlyEmpty = true);

        Assert.Equal(["Door: Tek Kanatlı Kapı - 90 x 210||90/210|",
                "Window: Pencere - 120 x 150|||unchanged",
                "Door: Tek Kanatlı Kapı - 100 x 210 (K1)|||existing mark kept"],
            run.Preview!.Rows.Select(r => $"{r.Target}|{r.Before}|{r.After}|{r.Note}"));
        Assert.Equal(["Types without readable dimensions were skipped: Window: Pencere - Sabit"], run.Preview.Warnings!);
        Assert.True(run.Result.Success, run.Result.Message.En);
        Assert.Equal("1 types marked; 1 already correct, 1 existing marks kept.", run.Result.Message.En);
        Assert.Equal(["Door: Tek Kanatlı Kapı - 90 x 210: — → 90/210"], run.Result.ChangedItems!);
        Assert.Equal("90/210, K1, , 120/150, ", TypeMarks(revit));
    }

    [Fact]
    public void ReadOnlyTypeMark_FailsTheRun_AndRollsBackTheOtherTypes()
    {
        var revit = CommandHarness.Open("OpeningMark");

        // Without OnlyEmpty, the K1 type is due to be overwritten with 100/210, but its Type Mark
        // cannot be written.
        var run = revit.Run(new OpeningMarkCommand());

        Assert.Equal(["K1→100/210", "→90/210"], run.Preview!.Rows.Where(r => r.After.Length > 0).Select(r => $"{r.Before}→{r.After}"));
        Assert.False(run.Result.Success);
        Assert.Equal("Type Mark could not be written (read-only/missing): Door: Tek Kanatlı Kapı - 100 x 210. No changes were made.",
            run.Result.Message.En);
        // Because the failure rolls back the whole transaction, the 90/210 write is undone too and
        // every mark matches its starting value.
        Assert.Equal(", K1, , 120/150, ", TypeMarks(revit));
    }
}
