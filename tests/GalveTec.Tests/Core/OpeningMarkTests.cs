/*
 * Tests OpeningMarkPlanner.Plan, which takes opening types (id, name, current mark, width, height
 * in mm) and settings and returns new marks of the form prefix + width/10 + "/" + height/10,
 * rounded half up. It sorts the types into assignments, types left unchanged, types whose own
 * marks are preserved, and types missing a size.
 */
using GalveTec.Core.OpeningMarks;

namespace GalveTec.Tests;

public sealed class OpeningMarkTests
{
    [Fact]
    public void Plan_DerivesMarkFromSizeRoundedHalfUp_AndSortsTypesByName()
    {
        var types = new[]
        {
            new OpeningTypeInput("2", "P1", "", 1205, 1500),
            new OpeningTypeInput("1", "K1", "eski", 905, 2105),
        };

        // The prefix " K " is trimmed to "K". 905 becomes 91, 2105 becomes 211, 1205 becomes 121
        // and 1500 becomes 150. The output is sorted by name, so K1 comes before P1.
        var plan = OpeningMarkPlanner.Plan(types, new OpeningMarkSettings { Prefix = " K " });

        Assert.Equal(["K1:K91/211", "P1:K121/150"], plan.Assignments.Select(a => a.TypeName + ":" + a.NewMark));
        Assert.Equal("eski", plan.Assignments[0].CurrentMark);
    }

    [Fact]
    public void Plan_SplitsTypesIntoUnchangedPreservedAndMissingSize()
    {
        var types = new[]
        {
            new OpeningTypeInput("1", "A", "90/210", 900, 2100),
            new OpeningTypeInput("2", "B", "X", 1000, 2100),
            new OpeningTypeInput("3", "C", "", 1000, 2100),
            new OpeningTypeInput("4", "D", "", null, 2100),
            new OpeningTypeInput("5", "E", "", double.NaN, 2100),
        };

        // With OnlyEmpty, A already carries the mark it would get and is unchanged, B keeps "X"
        // and is listed as "B (X)", and C is assigned. A null or NaN width puts D and E under
        // missing size.
        var plan = OpeningMarkPlanner.Plan(types, new OpeningMarkSettings { OnlyEmpty = true });

        Assert.Equal(["A"], plan.UnchangedTypes);
        Assert.Equal(["B (X)"], plan.PreservedTypes);
        Assert.Equal("C", Assert.Single(plan.Assignments).TypeName);
        Assert.Equal(["D", "E"], plan.MissingDimensionTypes);
    }
}
