namespace GalveTec.Core.RoomFinishes;

/// <summary>
/// One explicit user override by room name, independent of the name
/// rules. <see cref="Name"/> is normalized exactly like a room name when
/// matching. Empty Floor/Wall/Ceiling values mean "leave this role
/// alone".
/// </summary>
public sealed class FinishOverride
{
    /// <summary>
    /// Defaults are empty strings so an override built without some values leaves those roles alone
    /// instead of failing on null.
    /// </summary>
    public string Name { get; set; } = "";
    public string Floor { get; set; } = "";
    public string Wall { get; set; } = "";
    public string Ceiling { get; set; } = "";
}
