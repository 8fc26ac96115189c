/*
 * Runs the room finish command. It fills the floor, wall and ceiling finish parameters by room
 * name, sets a colour fill scheme on the active view, and retypes the room tags chosen in the
 * settings. A rerun must reuse the existing fill patterns. A tag type that cannot tag rooms
 * throws, and the whole transaction rolls back.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using GalveTec.Core.RoomFinishes;
using GalveTec.Revit.Adapter.Commands;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Tests.Commands;

public sealed class RoomFinishCommandTests
{
    // The default floor target writes the room's floor-finish parameter (-1006903).
    private static string Finishes(Element room) => string.Join("|", new[]
        { BuiltInParameter.ROOM_FINISH_FLOOR, BuiltInParameter.ROOM_FINISH_WALL, BuiltInParameter.ROOM_FINISH_CEILING }
        .Select(p => room.get_Parameter(p)?.AsString() ?? ""));

    [Fact]
    public void FillsFinishesByRoomName_HatchesThePlan_AndChangesChosenTags()
    {
        var revit = CommandHarness.Open("RoomFinish");

        var run = revit.Run<RoomFinishSettings>(new RoomFinishCommand(), s =>
        {
            // The callback sees the project's rooms in this order before changing any settings.
            Assert.Equal(["Salon", "Banyo"], s.Project.Rooms.Select(r => r.RoomName));
            s.HatchMode = FinishHatchMode.Filled;
            // Only Salon gets a tag choice, so tag 401 moves to type 61 while tag 402 keeps type
            // 60.
            s.TagChoices.Add(new RoomFinishTagChoice { RoomName = "Salon", TypeKey = "etiket-kaplama" });
        });

        Assert.Null(run.Preview);
        Assert.True(run.Result.Success, run.Result.Message.En);
        Assert.Equal("2 rooms updated; 0 already correct.", run.Result.Message.En);
        Assert.Null(run.Result.Errors);
        Assert.Equal("PARKE|BOYA|BOYA", Finishes(revit.Get<Room>(301)));
        Assert.Equal("SERAMİK|FAYANS|BOYA", Finishes(revit.Get<Room>(302)));
        var scheme = revit.Document.GetElement(revit.Document.ActiveView!.GetColorFillSchemeId(new ElementId(BuiltInCategory.OST_Rooms)));
        Assert.StartsWith(FinishColorScheme.SchemeName, scheme!.Name);
        Assert.Equal(61, revit.Get<RoomTag>(401).GetTypeId().Value);
        Assert.Equal(60, revit.Get<RoomTag>(402).GetTypeId().Value);

        // A rerun reuses the scheme's hatch patterns instead of making new ones.
        int Patterns() => new FilteredElementCollector(revit.Document).OfClass(typeof(FillPatternElement)).GetElementCount();
        // The pattern count is taken before the rerun so any new fill pattern would show up as a
        // difference.
        var patterns = Patterns();
        revit.Run<RoomFinishSettings>(new RoomFinishCommand(), s => s.HatchMode = FinishHatchMode.Filled);
        Assert.Equal(patterns, Patterns());
    }

    [Fact]
    public void TagTypeThatCannotTagRooms_ThrowsAndRollsBackTheFinishes()
    {
        var revit = CommandHarness.Open("RoomFinish");

        var error = Assert.Throws<InvalidOperationException>(() => revit.Run<RoomFinishSettings>(new RoomFinishCommand(),
            s => s.TagChoices.Add(new RoomFinishTagChoice { RoomName = "Salon", TypeKey = "duvar-200" })));

        Assert.Equal("Mahal etiketi tipi kullanılamıyor: Salon. İşlem geri alındı.", error.Message);
        // All three finishes are empty again and tag 401 keeps type 60, showing the finishes
        // written earlier in the run were undone.
        Assert.Equal("||", Finishes(revit.Get<Room>(301)));
        Assert.Equal(60, revit.Get<RoomTag>(401).GetTypeId().Value);
    }
}
