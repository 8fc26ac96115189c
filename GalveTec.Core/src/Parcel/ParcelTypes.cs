using System.Collections.Generic;
using GalveTec.Contracts.Geometry;

namespace GalveTec.Core.Parcel;

/// <summary>
/// A parcel ready to draw: its outline in millimetres around the survey point, the survey point in
/// metres in the Transverse Mercator zone with the given central meridian, and its attributes.
/// </summary>
public sealed record ParcelPlan(
    IReadOnlyList<Point2D> Outline,
    double SurveyEastingM,
    double SurveyNorthingM,
    int CentralMeridian,
    int Epsg,
    double ProjectedAreaM2,
    ParcelAttributes Attributes);

/// <summary>The parcel's registry attributes; a field not found stays empty.</summary>
public sealed record ParcelAttributes(
    string Il,
    string Ilce,
    string Mahalle,
    string Ada,
    string Parsel,
    string Nitelik,
    string Mevkii,
    string Pafta,
    double? DeclaredAreaM2)
{
    public static ParcelAttributes Empty { get; } = new("", "", "", "", "", "", "", "", null);

    /// <summary>"Ada/Parsel", or whichever of the two is known; empty when neither is.</summary>
    public string AdaParsel => Ada.Length > 0 && Parsel.Length > 0 ? Ada + "/" + Parsel : Ada + Parsel;
}

public enum ParcelReadError
{
    None,
    InvalidJson,
    NoFeature,
    UnsupportedGeometry,
    TooFewPoints,
    OutsideTurkey,
    DegenerateOutline,
}

public enum ParcelMergeError
{
    None,
    TooFewParcels,
    DifferentZones,
    NotAdjacent,
    BoundariesDoNotMatch,
}
