/*
 * Named material with class, area in m² and volume in m³.
 */
namespace GalveTec.Core.Quantity;

public sealed record ElementMaterial(string Name, string MaterialClass, double AreaM2, double VolumeM3);
