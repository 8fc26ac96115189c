/*
 * Checks RoomFinishPlanner. Rules map room names to floor | wall | ceiling finishes, overrides
 * beat rules, and an exact name beats containment. Empty fields leave a role alone, and OnlyEmpty
 * fills only blank fields.
 */
using GalveTec.Core.RoomFinishes;

namespace GalveTec.Tests;

public sealed class RoomFinishTests
{
    [Fact]
    public void Plan_DefaultRulesMatchTurkishNamesByContainment_AndEmptyFieldsLeaveRolesAlone()
    {
        var rooms = new[]
        {
            new RoomInput("1", "Banyo 2", "", "", ""),
            new RoomInput("2", "Balkon", "", "BOYA", "BOYA", "Z-04"),
            new RoomInput("3", "Salon", "PARKE", "BOYA", "BOYA"),
            new RoomInput("4", "Kış bahçesi", "", "", ""),
        };

        var plan = RoomFinishPlanner.Plan(rooms, new RoomFinishSettings());

        // Assignments come sorted by name with the room number in brackets. Balkon only gets a
        // floor, so NewWall stays null. Salon already matches its rule, and Kış bahçesi matches
        // none.
        Assert.Equal(["Balkon (Z-04): SERAMİK | BOYA | BOYA", "Banyo 2: SERAMİK | FAYANS | BOYA"],
            plan.Assignments.Select(a => a.RoomName + ": " + a.AfterSummary));
        Assert.Null(plan.Assignments[0].NewWall);
        Assert.Equal(["Salon"], plan.UnchangedRooms);
        Assert.Equal(["Kış bahçesi"], plan.UnmatchedRooms);
        Assert.Empty(plan.RuleErrors);
    }

    [Fact]
    public void Resolve_OverrideWinsOverRules_ThenExactNameBeforeContainment()
    {
        // Lines without a colon or with a blank name come back as errors, word for word. An empty
        // middle field leaves the wall unset.
        var (rules, errors) = RoomFinishPlanner.ParseRules("TOPLANTI: HALI\nTOPLANTI ODASI: PARKE | | BOYA\nbozuk\n, : X");
        var settings = new RoomFinishSettings { Overrides = [new FinishOverride { Name = "toplantı salonu", Floor = "MERMER" }] };

        var exact = RoomFinishPlanner.Resolve("Toplantı Odası", settings, rules);
        var contained = RoomFinishPlanner.Resolve("Toplantı Odası 2", settings, rules);
        // The leading space and the Turkish casing still match the lower-case override name.
        // "Toplantı Odası 2" contains both rule names, yet the test expects HALI.
        var overridden = RoomFinishPlanner.Resolve(" Toplantı Salonu", settings, rules);

        Assert.Equal(["bozuk", ", : X"], errors);
        Assert.Equal(("PARKE", (string?)null, "BOYA", FinishSource.Rule), (exact.Floor, exact.Wall, exact.Ceiling, exact.Source));
        Assert.Equal("HALI", contained.Floor);
        Assert.Equal(("MERMER", (string?)null, FinishSource.Override), (overridden.Floor, overridden.Wall, overridden.Source));
    }

    [Fact]
    public void Plan_OnlyEmptyFillsBlanksButKeepsFilledValues()
    {
        var settings = new RoomFinishSettings { Rules = "MUTFAK : SERAMİK | BOYA | BOYA", OnlyEmpty = true };

        var plan = RoomFinishPlanner.Plan([new RoomInput("1", "Mutfak", "LAMİNAT", "", "BOYA")], settings);

        var assignment = Assert.Single(plan.Assignments);
        // LAMİNAT stays, the blank wall gets BOYA, and the ceiling already holds BOYA, so only
        // NewWall is set.
        Assert.Equal(((string?)null, "BOYA", (string?)null), (assignment.NewFloor, assignment.NewWall, assignment.NewCeiling));
    }
}
