namespace GalveTec.Core.RoomFinishes;

/// <summary>One record of the patterns list: a material, the built-in hatch
/// drawn on it, and the colour it is painted in.</summary>
public sealed class FinishPattern
{
    /// <summary>The built-in hatch drawn on this material.</summary>
    public FinishHatch Hatch { get; set; }

    /// <summary>The material this pattern applies to.</summary>
    public string Material { get; set; } = "";

    /// <summary>The paint colour as RRGGBB hex, blank for the default.</summary>
    public string Color { get; set; } = "";
}
