/*
 * Immutable records that hold a material group's colour and its optional thermal and structural
 * values; only ShearModulus computes anything.
 */
namespace GalveTec.Core.Materials;

public readonly record struct Rgb(byte R, byte G, byte B);

public sealed record MaterialGroup(string Key, string Title, Rgb Shading);

public sealed record ThermalProperties(
    double? Density,
    double? Conductivity,
    double? SpecificHeat = null,
    double? VapourResistance = null);

public sealed record StructuralProperties(
    StructuralKind Kind,
    double YoungModulus,
    double Poisson,
    double ThermalExpansion,
    double? Strength = null,
    double? TensileStrength = null)
{
    /// <summary>
    /// G = E / (2(1 + ν)): E = 210000 and Poisson 0.3 give about 80769, in E's units.
    /// </summary>
    public double ShearModulus => YoungModulus / (2.0 * (1.0 + Poisson));
}
