namespace GalveTec.Core.RoomFinishes;


/// <summary>A room as the planner sees it: a stable key, its identity (name + number,
/// for each row's label) and what each surface renders today.</summary>
public sealed record RoomInput(
    string Key, string RoomName, string CurrentFloor, string CurrentWall, string CurrentCeiling, string Number = "")
{
    /// <summary>
    /// An empty Number leaves the bare room name without empty brackets.
    /// </summary>
    public string Label => Number.Length > 0 ? $"{RoomName} ({Number})" : RoomName;
}
