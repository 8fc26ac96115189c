/*
 * Checks RollSheetPlanner, which picks a roll width, groups drawings onto pages after an optional
 * cover and splits pages into rolls by length. It also checks RollLayout, which reconciles saved
 * view keys, suggests views and plans them in a given order. Refusals come back as plan errors
 * with no rolls.
 */
using GalveTec.Core.RollSheet;

namespace GalveTec.Tests;

public sealed class RollSheetTests
{
    /// <summary>
    /// The section is listed first, yet the pages put floor plans first, and p1 (SortValue 0) comes
    /// before p2 (3000).
    /// </summary>
    private static readonly RollItem[] Items =
    [
        new("s1", "Kesit A-A", 500, 500, DrawingGroup.Section),
        new("p2", "1. Kat", 300, 200, DrawingGroup.FloorPlan, SortValue: 3000),
        new("p1", "Zemin", 400, 300, DrawingGroup.FloorPlan, SortValue: 0),
    ];

    [Fact]
    public void Plan_PicksNarrowestFittingWidth_StacksSameGroup_AndFlowsPagesAfterTheCover()
    {
        var plan = RollSheetPlanner.Plan(Items, new RollSheetSettings());

        // 450 leaves 390 of height, too little for the 500 mm section; 600 leaves 540.
        Assert.Equal(600, plan.RollWidthMm);
        Assert.Equal([false, false, true, true, true, true], plan.WidthOptions.Select(o => o.FitsAll));
        var roll = Assert.Single(plan.Rolls);
        Assert.Equal([RollPageKind.Cover, RollPageKind.Drawings, RollPageKind.Drawings], roll.Pages.Select(p => p.Kind));
        // Floor plans 300 + 30 + 200 = 530 stack into one 400 wide column: page 400 + 180 + 2·10 + 2·20.
        var floors = roll.Pages[1];
        // The page starts after the 210 mm cover and is 640 wide. The 530 mm stack is centred in
        // 600 mm, leaving 35 above and below: p2 at 35–235, the 30 mm gap, then p1 at 265–565. p2
        // is centred in the 400 mm column at x 290.
        Assert.Equal(new Rect2D(210, 0, 640, 600), floors.Bounds);
        Assert.Equal(["p1", "p2"], floors.Drawings.Select(d => d.Key));
        Assert.Equal(new Rect2D(240, 265, 400, 300), floors.Drawings[0].Bounds);
        Assert.Equal(new Rect2D(290, 35, 300, 200), floors.Drawings[1].Bounds);
        // Length is cover 210 + floor page 640 + section page 500 + 180 + 2·10 + 2·20 = 740.
        Assert.Equal(210 + 640 + 740, roll.Length);
    }

    [Fact]
    public void Plan_ReportsOversizedDrawings_AndStartsNewRollPastTheLengthLimit()
    {
        var items = Items.Append(new RollItem("huge", "Vaziyet", 900, 2000, DrawingGroup.SitePlan)).ToList();
        var settings = new RollSheetSettings { IncludeCover = false, MaxRollLengthMm = 1000 };

        // The site plan is only listed as oversized and is placed on no page. The remaining pages
        // go to separate rolls under the 1000 mm limit, numbering continues across rolls, and with
        // no cover each roll starts at X 0.
        var plan = RollSheetPlanner.Plan(items, settings);

        Assert.Equal(1100, plan.RollWidthMm);
        Assert.Equal(["huge"], plan.OversizedKeys);
        Assert.Equal(["1", "2"], plan.Rolls.Select(r => string.Join(",", r.Pages.Select(p => p.Number))));
        Assert.All(plan.Rolls, r => Assert.Equal(0, r.Pages[0].Bounds.X));
    }

    [Theory]
    [InlineData("none", RollSheetError.NoItems)]
    [InlineData("negative-gap", RollSheetError.InvalidSettings)]
    [InlineData("no-cover-width", RollSheetError.InvalidSettings)]
    [InlineData("no-height-left", RollSheetError.InvalidSettings)]
    public void Plan_Refuses(string fault, RollSheetError error)
    {
        // Zero cover width is refused because the cover is on by default. A 240 mm bottom title
        // block on a 300 mm roll leaves no drawing height.
        var settings = fault switch
        {
            "negative-gap" => new RollSheetSettings { DrawingGapMm = -1 },
            "no-cover-width" => new RollSheetSettings { CoverWidthMm = 0 },
            "no-height-left" => new RollSheetSettings { RollWidth = RollWidth.Mm300, TitleBlockPlacement = TitleBlockPlacement.Bottom, TitleBlockSizeMm = 240 },
            _ => new RollSheetSettings(),
        };

        var plan = RollSheetPlanner.Plan(fault == "none" ? [] : Items, settings);

        Assert.Equal(error, plan.Error);
        Assert.Empty(plan.Rolls);
    }

    [Fact]
    public void Layout_ReconcilesSavedKeys_AndPlansInSelectionOrderWithoutTouchingSettings()
    {
        RollViewInfo View(string key, DrawingGroup group, bool cropped = true, string sheet = "") =>
            new(key, key, group, "", 0, 100, 2, cropped, 300, 200, sheet, false);
        var views = new[] { View("a", DrawingGroup.Section), View("b", DrawingGroup.FloorPlan), View("c", DrawingGroup.SitePlan, sheet: "A-01"), View("d", DrawingGroup.Detail, cropped: false) };
        var settings = new RollSheetSettings();

        // Reconcile drops the unknown x and the repeated a, and Plan keeps that order even though
        // ByGroup would put the floor plan b first. Suggest leaves out c, already on a sheet, and
        // d, which is not cropped.
        var plan = RollLayout.Plan(RollLayout.Reconcile(["a", "x", "b", "a"], views), views, settings);

        Assert.Equal(["b", "a"], RollLayout.Suggest(views));
        Assert.Equal(["a", "b"], plan.Rolls[0].Pages.Skip(1).Select(p => p.Drawings[0].Key));
        Assert.Equal(RollOrderMode.ByGroup, settings.OrderMode);
    }
}
