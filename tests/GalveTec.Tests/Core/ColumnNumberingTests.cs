/*
 * Tests the column numbering planner without Revit. Columns are grouped by level, and a floor code
 * is resolved from each level name by the rule list or by the first number in the name. Columns
 * are then sorted by position and given marks made of a prefix, the floor code and a padded
 * counter. Other tests cover keeping filled marks, rule parse errors and the limits of mark
 * formatting.
 */
using GalveTec.Contracts.Geometry;
using GalveTec.Core.ColumnNumbering;

namespace GalveTec.Tests;

public sealed class ColumnNumberingTests
{
    /// <summary>
    /// Builds a column on "Zemin Kat" at elevation 0 with an empty mark unless told otherwise.
    /// </summary>
    private static ColumnInput Column(string key, double x, double y, string level = "Zemin Kat", string mark = "", double elevation = 0) =>
        new(key, mark, new Point2D(x, y), level, elevation);

    [Fact]
    public void Plan_NumbersEachFloorCodeFromOne_AndSkipsLevelsWithoutCode()
    {
        var columns = new[]
        {
            Column("k2", 5000, 5200), Column("k1", 0, 5000), Column("k3", 0, 0),
            Column("u1", 0, 0, "1. Kat", elevation: 3000), Column("t1", 0, 0, "Teras", elevation: 6000),
        };

        var plan = ColumnNumberingPlanner.Plan(columns, new ColumnNumberingSettings());

        // "Zemin" upper-cases to "ZEMİN" under tr-TR, so the ZEMİN rule matches; "1. Kat" falls
        // back to its number.
        Assert.Equal(["k1:SZ001", "k2:SZ002", "k3:SZ003", "u1:S1001"], plan.Assignments.Select(a => a.Key + ":" + a.NewMark));
        // "Teras" matches no rule and has no digit, so its column gets no mark and the level is
        // listed as skipped.
        Assert.Equal(["Teras"], plan.SkippedLevels);
        Assert.Empty(plan.RuleErrors);
    }

    [Theory]
    [InlineData(ColumnSortOrder.RowsFirst, HorizontalDirection.LeftToRight, VerticalDirection.TopToBottom, "b,d,a,c")]
    [InlineData(ColumnSortOrder.ColumnsFirst, HorizontalDirection.RightToLeft, VerticalDirection.BottomToTop, "c,d,a,b")]
    public void Plan_SortsByRowsOrColumnsInChosenDirections(ColumnSortOrder order, HorizontalDirection h, VerticalDirection v, string expected)
    {
        // Four columns on the corners of a 5000 by 5000 grid.
        var columns = new[] { Column("a", 0, 0), Column("b", 0, 5000), Column("c", 5000, 0), Column("d", 5000, 5000) };
        var settings = new ColumnNumberingSettings { SortOrder = order, Horizontal = h, Vertical = v };

        var plan = ColumnNumberingPlanner.Plan(columns, settings);

        // In the second case, ColumnsFirst with RightToLeft and BottomToTop takes the right column
        // bottom to top (c, d) and then the left one (a, b).
        Assert.Equal(expected, string.Join(",", plan.Assignments.Select(a => a.Key)));
    }

    [Fact]
    public void Plan_OnlyEmptyKeepsFilledMarksWhichStillTakeTheirNumber()
    {
        var columns = new[] { Column("a", 0, 0, mark: "X9"), Column("b", 1000, 0, mark: "SZ002"), Column("c", 2000, 0) };

        var plan = ColumnNumberingPlanner.Plan(columns, new ColumnNumberingSettings { OnlyEmpty = true });

        // X9 is kept as it stands and SZ002 already equals its number, yet both still use up
        // positions 1 and 2, so c becomes SZ003.
        Assert.Equal(["Zemin Kat: X9"], plan.PreservedColumns);
        Assert.Equal(["Zemin Kat: SZ002"], plan.UnchangedColumns);
        Assert.Equal("SZ003", Assert.Single(plan.Assignments).NewMark);
    }

    [Fact]
    public void Plan_ReportsMalformedRuleLinesAndIgnoresComments()
    {
        // The comment line is ignored. "bozuk satır" has no colon, " : X" has no name and "ASMA :"
        // has no code, so each is reported trimmed, while ZEMİN : Z still applies.
        var settings = new ColumnNumberingSettings { FloorCodeRules = "# yorum\r\nZEMİN : Z\r\nbozuk satır\r\n : X\r\nASMA :" };

        var plan = ColumnNumberingPlanner.Plan([Column("a", 0, 0)], settings);

        Assert.Equal(["bozuk satır", ": X", "ASMA :"], plan.RuleErrors);
        Assert.Equal("SZ001", Assert.Single(plan.Assignments).NewMark);
    }

    [Theory]
    [InlineData("2. BODRUM", "B")]
    [InlineData("Kat 02 / 5", "2")]
    [InlineData("Kat 000", "0")]
    [InlineData("Teras", null)]
    public void ResolveFloorCode_FirstMatchingRuleThenFirstNumber(string level, string? expected)
    {
        // Parses the default rule text and discards its error list, since only the resolved code
        // is under test.
        var (rules, _) = ColumnNumberingPlanner.ParseFloorCodeRules(ColumnNumberingSettings.DefaultFloorCodeRules);

        Assert.Equal(expected, ColumnNumberingPlanner.ResolveFloorCode(level, rules));
    }

    [Fact]
    public void FormatMark_PadsWithinClampedDigitsButNeverTruncates()
    {
        // The prefix is trimmed to "S", and a request for 9 digits is clamped to the 6 of
        // "000005".
        Assert.Equal("SZ000005", ColumnNumberingPlanner.FormatMark(" S ", "Z", 5, 9));
        // With 3 digits, 1234 keeps all four digits instead of being cut.
        Assert.Equal("SZ1234", ColumnNumberingPlanner.FormatMark("S", "Z", 1234, 3));
    }
}
