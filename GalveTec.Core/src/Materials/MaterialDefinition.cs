namespace GalveTec.Core.Materials;

/// <summary>
/// Defines a standard material with visual, thermal, and structural properties.
/// </summary>
/// <param name="Group">The base material classification.</param>
/// <param name="Name">The display name of the material.</param>
/// <param name="ClassCode">The classification code.</param>
/// <param name="Source">The origin of the material definition.</param>
/// <param name="Shading">The RGB color for shading.</param>
/// <param name="Cut">The fill pattern for cuts.</param>
/// <param name="CutColor">The color of the cut.</param>
/// <param name="Thermal">Thermal properties.</param>
/// <param name="Structural">Optional. Structural properties if applicable.</param>
/// <param name="Hatch">Optional. Hatch pattern if applicable.</param>
public sealed record MaterialDefinition(
    MaterialGroup Group,
    string Name,
    string ClassCode,
    string Source,
    Rgb Shading,
    CutFill Cut,
    Rgb CutColor,
    ThermalProperties Thermal,
    StructuralProperties? Structural = null,
    HatchPattern? Hatch = null)
{
    /// <summary>
    /// Human-readable title of the material group (mirrors Group.Title).
    /// </summary>
    public string MaterialClass => Group.Title;
}
