/*
 * Runs the unit assignment command on the selected rooms and reads back each room's unit input
 * parameters. Values are joined in UnitParameters.Inputs order, with "-" for a parameter the room
 * does not carry. The tests cover writing the selected rooms, failing with full rollback when one
 * room holds a same-named parameter of another storage type, and failing when nothing is selected.
 */
using Autodesk.Revit.DB;
using GalveTec.Core.Regulation;
using GalveTec.Revit.Adapter.Commands;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Tests.Commands;

public sealed class UnitAssignCommandTests
{
    /// <summary>
    /// Integer parameters are printed as numbers and others as text; a null text value joins as an
    /// empty field.
    /// </summary>
    private static string Unit(Element room) =>
        string.Join("|", UnitParameters.Inputs.Select(p => room.LookupParameter(p.Name) is { } v
            ? v.StorageType == StorageType.Integer ? v.AsInteger().ToString() : v.AsString() : "-"));

    [Fact]
    public void BindsUnitParametersToRooms_AndWritesTheSelectedRooms()
    {
        var revit = CommandHarness.Open("UnitAssign");
        revit.Select(301, 303);

        var run = revit.Run<UnitAssignSettings>(new UnitAssignCommand(), s =>
        {
            s.UnitNo = "3";
            s.Block = "A";
            s.Bedrooms = 1;
        });

        // A non-empty selection switches the settings to selected rooms only.
        Assert.True(((UnitAssignSettings)run.Settings).OnlySelected);
        Assert.Equal("1 Salon (Zemin)|ortak alan|A blok · BB 3 · Mesken · 1+1",
            string.Join(",", run.Preview!.Rows.Select(r => $"{r.Target}|{r.Before}|{r.After}")));
        Assert.True(run.Result.Success, run.Result.Message.En);
        // Unit number 3, type Mesken and block A are written, with 1 bedroom; the empty fields are
        // inputs left unset.
        Assert.Equal("3|Mesken||1|A|", Unit(revit.Get<Element>(301)));
        Assert.Equal("3|Mesken||1|A|", Unit(revit.Reload().GetElement(new ElementId(301L))!));
        // Room 303 shows no "-", so the parameters were bound to it too, but it holds only empty
        // values and 0.
        Assert.Equal("|||0||", Unit(revit.Document.GetElement(new ElementId(303L))!));
    }

    [Fact]
    public void ParameterOfSameNameButOtherStorage_FailsAndRollsBackEveryRoom()
    {
        // Room 302 carries a number parameter named "Giriş", so the text input cannot be written there.
        var revit = CommandHarness.Open("UnitAssign");
        revit.Select(301, 302);

        var run = revit.Run<UnitAssignSettings>(new UnitAssignCommand(), s => (s.UnitNo, s.Entrance) = ("3", "B"));

        Assert.False(run.Result.Success);
        Assert.Equal("Parameters could not be written: 2 Yatak Odası (Zemin).", run.Result.Message.En);
        // Room 301 has no unit number parameter at all, so the binding was rolled back along with
        // the values.
        Assert.Null(revit.Get<Element>(301).LookupParameter(UnitParameters.UnitNo.Name));
    }

    [Fact]
    public void NothingSelected_PreviewsNoRooms_AndFails()
    {
        var run = CommandHarness.Open("UnitAssign").Run(new UnitAssignCommand());

        Assert.Contains("No placed rooms in the selection. Select the unit's rooms first.", run.Preview!.Warnings!);
        Assert.Equal("No rooms to assign.", run.Result.Message.En);
    }
}
