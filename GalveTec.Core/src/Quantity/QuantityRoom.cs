/*
 * Quantity data for one room: identity, level and unit, area, perimeter in millimetres, finish
 * height, a finish name per surface, and openings.
 */
namespace GalveTec.Core.Quantity;

public sealed record QuantityRoom
{
    public required string Key { get; init; }
    public required string Name { get; init; }
    public string Number { get; init; } = string.Empty;
    public string LevelName { get; init; } = string.Empty;
    public string UnitKey { get; init; } = string.Empty;
    public double AreaM2 { get; init; }
    public double PerimeterMm { get; init; }
    public double FinishHeightMm { get; init; }
    public string FloorFinish { get; init; } = string.Empty;
    public string WallFinish { get; init; } = string.Empty;
    public string CeilingFinish { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to an empty array when not set.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<RoomOpening> Openings { get; init; }
        = System.Array.Empty<RoomOpening>();

    /// <summary>
    /// Picks the finish string for the given surface. Any surface value not listed gives an empty
    /// string.
    /// </summary>
    public string FinishOf(RoomSurface surface) => surface switch
    {
        RoomSurface.Floor => FloorFinish,
        RoomSurface.Wall => WallFinish,
        RoomSurface.Ceiling => CeilingFinish,
        _ => string.Empty,
    };
}
