/*
 * Numbers the columns of one test model with the column-numbering command. One run keeps existing
 * marks, and the other fails on a read-only mark and leaves the model as it was.
 */
using Autodesk.Revit.DB;
using GalveTec.Core.ColumnNumbering;
using GalveTec.Revit.Adapter.Commands;

namespace GalveTec.Tests.Commands;

public sealed class ColumnNumberingCommandTests
{
    /// <summary>
    /// Reads the Mark of columns 801 to 806 in that order, with a null mark as "", so each expected
    /// string has exactly six slots.
    /// </summary>
    private static string Marks(CommandHarness revit) => string.Join(", ", new long[] { 801, 802, 803, 804, 805, 806 }
        .Select(id => revit.Get<FamilyInstance>(id).get_Parameter(BuiltInParameter.ALL_MODEL_MARK)!.AsString() ?? ""));

    [Fact]
    public void NumbersColumnsFloorByFloor_KeepingExistingMarks_AndSkippingLevelsWithoutCode()
    {
        var revit = CommandHarness.Open("ColumnNumbering");

        var run = revit.Run<ColumnNumberingSettings>(new ColumnNumberingCommand(), s => s.OnlyEmpty = true);

        Assert.Equal(["Zemin Kat|—|SZ001", "Zemin Kat|—|SZ003", "1. Kat|—|S1002"],
            run.Preview!.Rows.Select(r => $"{r.Target}|{r.Before}|{r.After}"));
        Assert.Equal(["Levels without a resolvable floor code were skipped: Asansör Kulesi. Add a line to the rule table.",
            "1 columns already have the correct mark.", "Existing marks kept: Zemin Kat: M1"], run.Preview.Warnings!);
        Assert.True(run.Result.Success, run.Result.Message.En);
        Assert.Equal("3 columns numbered; 1 already correct, 1 levels skipped.", run.Result.Message.En);
        // Traced against the starting marks ", M1, , S1001, , " from the next test: 801, 803 and
        // 805 get the three preview values, 802 keeps M1 because OnlyEmpty is set, 804 already had
        // S1001, and 806 stays empty.
        Assert.Equal("SZ001, M1, SZ003, S1001, S1002, ", Marks(revit));
    }

    [Fact]
    public void ReadOnlyMark_FailsTheRun_AndRollsBackTheMarksAlreadyWritten()
    {
        var revit = CommandHarness.Open("ColumnNumbering");

        // With the default settings M1 is to be overwritten as SZ002; writing it fails, so the
        // whole transaction is rolled back.
        var run = revit.Run(new ColumnNumberingCommand());

        Assert.Contains(run.Preview!.Rows, r => r.Before == "M1" && r.After == "SZ002");
        Assert.False(run.Result.Success);
        Assert.Equal("Mark parameter could not be written (read-only/missing): Zemin Kat / SZ002. No changes were made.",
            run.Result.Message.En);
        // These are exactly the starting marks, so none of the marks written before the failure
        // survive.
        Assert.Equal(", M1, , S1001, , ", Marks(revit));
    }
}
