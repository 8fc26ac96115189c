/*
 * Opening sized in millimetres; 900×2100 gives 1.89 m².
 */
namespace GalveTec.Core.Quantity;

public sealed record RoomOpening(OpeningKind Kind, double WidthMm, double HeightMm)
{
    public double AreaM2 => WidthMm / 1000d * (HeightMm / 1000d);
}
