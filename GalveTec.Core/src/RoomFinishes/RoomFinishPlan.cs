namespace GalveTec.Core.RoomFinishes;

using System.Collections.Generic;

/// <summary>
/// One keyword rule. Keywords are matched against the normalised room
/// name: an exact match is preferred, and otherwise a "name contains one
/// of my keywords" fallback is attempted. A <c>null</c> value for a role
/// means "this rule has no opinion for that part".
/// </summary>
public sealed record FinishRule(IReadOnlyList<string> Keywords, string? Floor, string? Wall, string? Ceiling);

/// <summary>
/// The resolved, possibly-empty values for one room before the
/// only-empty decision runs: an empty target means nothing should be
/// written for that axis. <paramref name="Rule"/> is non-null only when
/// <see cref="Source"/> is <see cref="FinishSource.Rule"/>, so the UI can
/// show which rule supplied the values.
/// </summary>
public sealed record FinishResolution(string? Floor, string? Wall, string? Ceiling, FinishSource Source, FinishRule? Rule = null);

/// <summary>One planned change: what a room had when the plan was made
/// and what the tool intends to write there. A <c>New*</c> value is
/// <c>null</c> when nothing is to be written for that axis, so the room
/// keeps its current value there.</summary>
public sealed record RoomFinishAssignment(
    string Key,
    string RoomName,
    string CurrentFloor,
    string CurrentWall,
    string CurrentCeiling,
    string? NewFloor,
    string? NewWall,
    string? NewCeiling)
{
    /// <summary>One display line for what a room has now.</summary>
    public string BeforeSummary => Summary(CurrentFloor, CurrentWall, CurrentCeiling);

    /// <summary>One display line for what a room will have after apply:
    /// unchanged axes show the current value.</summary>
    public string AfterSummary => Summary(NewFloor ?? CurrentFloor, NewWall ?? CurrentWall, NewCeiling ?? CurrentCeiling);

    /// <summary>
    /// For example, floor "Carpet", empty wall and ceiling "Tile" display as "Carpet | — | Tile".
    /// </summary>
    private static string Summary(string floor, string wall, string ceiling) => $"{Show(floor)} | {Show(wall)} | {Show(ceiling)}";

    /// <summary>
    /// Empty values show as a dash so the three-part summary never has blank gaps between
    /// separators.
    /// </summary>
    private static string Show(string value) => value.Length == 0 ? "—" : value;
}

/// <summary>Planned assignments plus the rooms and rule lines that
/// produced none: <paramref name="UnmatchedRooms"/> is "no override or
/// rule matched", <paramref name="UnchangedRooms"/> is "matched, but
/// nothing to write", and <paramref name="RuleErrors"/> is "this line of
/// the rules text could not be parsed".</summary>
public sealed record RoomFinishPlan(
    IReadOnlyList<RoomFinishAssignment> Assignments,
    IReadOnlyList<string> UnchangedRooms,
    IReadOnlyList<string> UnmatchedRooms,
    IReadOnlyList<string> RuleErrors);
