/*
 * Converts between Revit's internal feet and millimetres at exactly 304.8 mm per foot. Points
 * become 2D millimetre points with Z dropped.
 */
using Autodesk.Revit.DB;
using GalveTec.Contracts.Geometry;

namespace GalveTec.Revit.Adapter.Services;

public static class UnitConversion
{
    private const double MmPerFoot = 304.8;

    public static double FeetToMm(double feet) => feet * MmPerFoot;
    public static double MmToFeet(double mm) => mm / MmPerFoot;

    public static Point2D ToPoint2DMm(XYZ point) =>
        new(FeetToMm(point.X), FeetToMm(point.Y));
}
