using System;

namespace GalveTec.Core.Parcel;

/// <summary>
/// Where the parcel query opens: a stored survey point located back on the WGS84 map.
/// </summary>
public static class ParcelQueryLink
{
    private const double SemiMajorAxis = 6378137.0;
    private const double Flattening = 1 / 298.257222101;
    private const double FalseEasting = 500000.0;

    private static readonly double N = Flattening / (2 - Flattening);
    private static readonly double RectifyingRadius =
        SemiMajorAxis / (1 + N) * (1 + N * N / 4 + Math.Pow(N, 4) / 64);
    private static readonly double[] Beta =
    {
        N / 2 - 2 * N * N / 3 + 37 * Math.Pow(N, 3) / 96 - Math.Pow(N, 4) / 360,
        N * N / 48 + Math.Pow(N, 3) / 15 - 437 * Math.Pow(N, 4) / 1440,
        17 * Math.Pow(N, 3) / 480 - 37 * Math.Pow(N, 4) / 840,
        4397 * Math.Pow(N, 4) / 161280,
    };
    private static readonly double[] Delta =
    {
        2 * N - 2 * N * N / 3 - 2 * Math.Pow(N, 3) + 116 * Math.Pow(N, 4) / 45,
        7 * N * N / 3 - 8 * Math.Pow(N, 3) / 5 - 227 * Math.Pow(N, 4) / 45,
        56 * Math.Pow(N, 3) / 15 - 136 * Math.Pow(N, 4) / 35,
        4279 * Math.Pow(N, 4) / 630,
    };

    /// <summary>
    /// The latitude/longitude (degrees) of a survey point in metres in the ITRF96 / TM zone the EPSG
    /// code names (5253 TM27 … 5259 TM45): the inverse of <see cref="TurkishTransverseMercator.ToProjected"/>.
    /// Null when the code is no such zone or the point does not fall in Turkey.
    /// </summary>
    public static (double Latitude, double Longitude)? Locate(double surveyEastingM, double surveyNorthingM, int epsg)
    {
        if (epsg < 5253 || epsg > 5259 || !double.IsFinite(surveyEastingM) || !double.IsFinite(surveyNorthingM))
            return null;
        var zone = 27 + (epsg - 5253) * 3;
        var xi = surveyNorthingM / RectifyingRadius;
        var eta = (surveyEastingM - FalseEasting) / RectifyingRadius;
        var xiPrime = xi;
        var etaPrime = eta;
        for (var j = 1; j <= Beta.Length; j++)
        {
            xiPrime -= Beta[j - 1] * Math.Sin(2 * j * xi) * Math.Cosh(2 * j * eta);
            etaPrime -= Beta[j - 1] * Math.Cos(2 * j * xi) * Math.Sinh(2 * j * eta);
        }

        var chi = Math.Asin(Math.Sin(xiPrime) / Math.Cosh(etaPrime));
        var phi = chi;
        for (var j = 1; j <= Delta.Length; j++)
            phi += Delta[j - 1] * Math.Sin(2 * j * chi);
        var latitude = phi * 180.0 / Math.PI;
        var longitude = zone + Math.Atan2(Math.Sinh(etaPrime), Math.Cos(xiPrime)) * 180.0 / Math.PI;
        return TurkishTransverseMercator.IsPlausibleLatitude(latitude) ? (latitude, longitude) : null;
    }

    /// <summary>
    /// The parcel query site opened at a WGS84 point (degrees): its geographic search, which asks the
    /// site's /api/parsel/{lat}/{lon} for the parcel there. Six decimals (about 0.1 m) in invariant
    /// culture, so the answer's coordinates match the start point within 1e-5 degrees.
    /// </summary>
    public static string ForCoordinate(double latitude, double longitude) =>
        string.Create(System.Globalization.CultureInfo.InvariantCulture,
            $"https://parselsorgu.tkgm.gov.tr/#ara/cografi/{latitude:0.######}/{longitude:0.######}");
}
