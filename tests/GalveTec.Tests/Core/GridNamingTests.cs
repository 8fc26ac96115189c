/*
 * Tests GridNamingPlanner.Plan, which takes grids (key, current name, line) and settings, and
 * optionally the names of other elements in the document. It returns the renames for the target
 * orientation in position order, the names used by the other orientation, the new names that
 * collide, and suffix renames for the grids blocking them. A refused plan carries an error and
 * empty lists.
 */
using GalveTec.Contracts.Geometry;
using GalveTec.Core.GridNaming;

namespace GalveTec.Tests;

public sealed class GridNamingTests
{
    private static GridInput Vertical(string key, string name, double x) =>
        new(key, name, new Line2D(new Point2D(x, 0), new Point2D(x, 10000)));

    private static GridInput Horizontal(string key, string name, double y) =>
        new(key, name, new Line2D(new Point2D(0, y), new Point2D(10000, y)));

    [Fact]
    public void Plan_NamesTargetGroupInPositionOrderSkippingLetters()
    {
        var grids = new[]
        {
            Vertical("v3", "x", 9000), Vertical("v1", "y", 0), Vertical("v2", "z", 4000),
            Horizontal("h1", "1", 0),
        };
        var settings = new GridNamingSettings { Group = GridGroup.Vertical, StartValue = "H", SkippedLetters = "I,O" };

        var plan = GridNamingPlanner.Plan(grids, settings);

        Assert.True(plan.IsValid);
        Assert.Equal(["v1:H", "v2:J", "v3:K"], plan.Renames.Select(r => r.Key + ":" + r.NewName));
        // The horizontal grid's "1" is listed as another orientation's name, but it is not a
        // conflict because every new name here is a letter.
        Assert.Equal(["1"], plan.OtherOrientationNames);
        Assert.Empty(plan.ConflictingNames);
    }

    [Fact]
    public void Plan_RightToLeftNumbersFromStartAndRollsLettersPastZ()
    {
        var grids = new[] { Vertical("a", "a", 0), Vertical("b", "b", 10) };

        // RightToLeft puts b (x = 10) first, so b gets the start value 9 and a gets 10.
        var numbers = GridNamingPlanner.Plan(grids, new GridNamingSettings { Direction = SortDirection.RightToLeft, StartValue = "9" });
        // The lower-case start "z" is returned upper-case, and the next name rolls over to "AA";
        // SkippedLetters is emptied so no letter is passed over.
        var letters = GridNamingPlanner.Plan(grids, new GridNamingSettings { StartValue = "z", SkippedLetters = "" });

        Assert.Equal(["b:9", "a:10"], numbers.Renames.Select(r => r.Key + ":" + r.NewName));
        Assert.Equal(["Z", "AA"], letters.Renames.Select(r => r.NewName));
    }

    [Fact]
    public void Plan_SuffixesBlockersWithFreeSuffix_AndExcludesTargetsFromBlockers()
    {
        // The targets swap names: v1 goes from B to A and v2 from A to B. Only h1 keeps "B"
        // outside the target group.
        var grids = new[] { Vertical("v1", "B", 0), Vertical("v2", "A", 5000), Horizontal("h1", "B", 0) };
        // "B_eski" is taken by another grid in the document, so the blocker gets "B_eski2".
        var external = new[] { new NamedElement("v1", "B"), new NamedElement("e1", "B_eski") };
        var settings = new GridNamingSettings { StartValue = "A" };

        // v1's own "B" in the external list is ignored because v1 is a target, so h1 is the only
        // grid suffixed.
        var plan = GridNamingPlanner.Plan(grids, external, settings);

        Assert.Equal(["v1:A", "v2:B"], plan.Renames.Select(r => r.Key + ":" + r.NewName));
        Assert.Equal(["B"], plan.ConflictingNames);
        var suffixed = Assert.Single(plan.ConflictRenames);
        Assert.Equal(("h1", "B_eski2"), (suffixed.Key, suffixed.NewName));
    }

    [Fact]
    public void Plan_WithoutSuffixing_ReportsCollisionButPlansNoConflictRenames()
    {
        // The command refuses this plan: ConflictingNames without ConflictRenames.
        var grids = new[] { Vertical("v1", "x", 0), Horizontal("h1", "1", 0) };

        // Under default settings the single vertical grid's new name is "1", which h1 already
        // uses.
        var plan = GridNamingPlanner.Plan(grids, new GridNamingSettings { SuffixConflicting = false });

        Assert.True(plan.IsValid);
        Assert.Equal(["1"], plan.ConflictingNames);
        Assert.Empty(plan.ConflictRenames);
    }

    /// <summary>
    /// Horizontal naming finds no horizontal grid; the start value is refused when it is blank,
    /// when it is the letter "I", or when it is a 20-digit number.
    /// </summary>
    [Theory]
    [InlineData(GridGroup.Horizontal, "1", GridNamingError.NoTargetGrids)]
    [InlineData(GridGroup.Vertical, " ", GridNamingError.InvalidStartValue)]
    [InlineData(GridGroup.Vertical, "I", GridNamingError.InvalidStartValue)]
    [InlineData(GridGroup.Vertical, "99999999999999999999", GridNamingError.InvalidStartValue)]
    public void Plan_FailsWithEmptyLists(GridGroup group, string start, GridNamingError error)
    {
        var plan = GridNamingPlanner.Plan([Vertical("v1", "A", 0)], new GridNamingSettings { Group = group, StartValue = start });

        Assert.Equal(error, plan.Error);
        Assert.False(plan.IsValid);
        Assert.Empty(plan.Renames);
    }
}
