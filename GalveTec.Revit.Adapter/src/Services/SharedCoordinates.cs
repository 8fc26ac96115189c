/*
 * Converts between Revit internal coordinates and the active project location's shared east/north
 * values. Read samples the project position at the internal origin and one foot along X and Y,
 * which gives an origin and two basis vectors. ToInternal inverts that 2×2 map, ignores elevation
 * and angle, and returns Z as 0. Instances are snapshots, so after SetOrigin the caller must call
 * Read again.
 */
using System;
using Autodesk.Revit.DB;

namespace GalveTec.Revit.Adapter.Services;

/// <summary>
/// Aktif proje konumunun paylaşılan koordinatlarını (doğu-batı/kuzey-güney) okur
/// ve bunlarla Revit iç koordinatları (feet) arasında dönüşüm yapar.
/// </summary>
public sealed class SharedCoordinates
{
    private const double EstablishedThresholdFeet = 1;

    private readonly double _originEast;
    private readonly double _originNorth;
    /// <summary>
    /// These hold the change in east and north per internal foot along X (_xEast, _xNorth) and
    /// along Y (_yEast, _yNorth); they are the columns of the map.
    /// </summary>
    private readonly double _xEast;
    private readonly double _xNorth;
    private readonly double _yEast;
    private readonly double _yNorth;

    private SharedCoordinates(double originEast, double originNorth,
        double xEast, double xNorth, double yEast, double yNorth)
    {
        _originEast = originEast;
        _originNorth = originNorth;
        _xEast = xEast;
        _xNorth = xNorth;
        _yEast = yEast;
        _yNorth = yNorth;
    }

    /// <summary>Proje konumu kurulmuş mu (başlangıç sıfırdan 1 feet'ten fazla uzakta mı)?</summary>
    public bool IsEstablished =>
        Math.Abs(_originEast) > EstablishedThresholdFeet ||
        Math.Abs(_originNorth) > EstablishedThresholdFeet;

    public (double East, double North) Origin => (_originEast, _originNorth);

    public static SharedCoordinates Read(Document document)
    {
        var location = document.ActiveProjectLocation;
        var origin = location.GetProjectPosition(XYZ.Zero);
        var unitX = location.GetProjectPosition(new XYZ(1, 0, 0));
        var unitY = location.GetProjectPosition(new XYZ(0, 1, 0));
        return new SharedCoordinates(
            origin.EastWest, origin.NorthSouth,
            unitX.EastWest - origin.EastWest, unitX.NorthSouth - origin.NorthSouth,
            unitY.EastWest - origin.EastWest, unitY.NorthSouth - origin.NorthSouth);
    }

    /// <summary>Doğu-batı/kuzey-güney → Revit iç birimi (feet). Dönüşüm tekilse null.</summary>
    public XYZ? ToInternal(double east, double north)
    {
        var determinant = _xEast * _yNorth - _yEast * _xNorth;
        if (Math.Abs(determinant) < 1e-9) return null;
        var deltaEast = east - _originEast;
        var deltaNorth = north - _originNorth;
        // This is Cramer's rule. With an unrotated location whose origin is (100, 200), east 103
        // and north 205 give deltas of (3, 5) and a determinant of 1, so the result is (3, 5, 0).
        var xUnits = (deltaEast * _yNorth - deltaNorth * _yEast) / determinant;
        var yUnits = (deltaNorth * _xEast - deltaEast * _xNorth) / determinant;
        return new XYZ(xUnits, yUnits, 0);
    }

    /// <summary>
    /// Moves only the east/north of the internal origin and keeps the current elevation and angle;
    /// Revit requires an open transaction for this change.
    /// </summary>
    public static void SetOrigin(Document document, double east, double north)
    {
        var location = document.ActiveProjectLocation;
        var current = location.GetProjectPosition(XYZ.Zero);
        location.SetProjectPosition(XYZ.Zero,
            new ProjectPosition(east, north, current.Elevation, current.Angle));
    }
}
