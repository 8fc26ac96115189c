using System;

namespace GalveTec.Core.Parcel;

/// <summary>
/// Turkish national grid: 3° wide Transverse Mercator zones (TM27 … TM45) on the GRS80 ellipsoid
/// (ITRF96 / TUREF), scale factor 1 on the central meridian, false easting 500 000 m, no false
/// northing. The forward projection uses Krüger's series in the third flattening, which stays well
/// below a millimetre inside a zone.
/// </summary>
public static class TurkishTransverseMercator
{
    private const double SemiMajorAxis = 6378137.0;
    private const double Flattening = 1 / 298.257222101;
    private const double ScaleFactor = 1.0;
    private const double FalseEasting = 500000.0;

    /// <summary>The central meridians of the zones that cover Turkey.</summary>
    private const int FirstMeridian = 27;
    private const int LastMeridian = 45;

    private static readonly double N = Flattening / (2 - Flattening);
    private static readonly double RectifyingRadius =
        SemiMajorAxis / (1 + N) * (1 + N * N / 4 + Math.Pow(N, 4) / 64);
    private static readonly double[] Alpha =
    {
        N / 2 - 2 * N * N / 3 + 5 * Math.Pow(N, 3) / 16 + 41 * Math.Pow(N, 4) / 180,
        13 * N * N / 48 - 3 * Math.Pow(N, 3) / 5 + 557 * Math.Pow(N, 4) / 1440,
        61 * Math.Pow(N, 3) / 240 - 103 * Math.Pow(N, 4) / 140,
        49561 * Math.Pow(N, 4) / 161280,
    };

    /// <summary>Latitudes (degrees) that can lie in Turkey: 35° to 43° N, with a small margin.</summary>
    public static bool IsPlausibleLatitude(double latitude) => latitude >= 35.0 && latitude <= 43.0;

    /// <summary>
    /// The central meridian of the 3° zone holding the longitude, e.g. 29.1° → 30. Outside the
    /// zones TM27 … TM45 it throws <see cref="ArgumentOutOfRangeException"/>.
    /// </summary>
    public static int CentralMeridianFor(double longitude)
    {
        var meridian = double.IsFinite(longitude) ? (int)Math.Floor((longitude + 1.5) / 3.0) * 3 : 0;
        if (meridian < FirstMeridian || meridian > LastMeridian)
            throw new ArgumentOutOfRangeException(nameof(longitude), longitude,
                $"Boylam {longitude:F4}° Türkiye'nin TM dilimlerinin (TM{FirstMeridian}–TM{LastMeridian}) dışında.");
        return meridian;
    }

    /// <summary>
    /// Projects a longitude/latitude (degrees) into the zone with the given central meridian:
    /// X easting and Y northing, in metres.
    /// </summary>
    public static (double X, double Y) ToProjected(double lon, double lat, int zone)
    {
        var phi = lat * Math.PI / 180.0;
        var lambda = (lon - zone) * Math.PI / 180.0;
        var e = 2 * Math.Sqrt(N) / (1 + N);
        var sinPhi = Math.Sin(phi);
        var t = Math.Sinh(Math.Atanh(sinPhi) - e * Math.Atanh(e * sinPhi));
        var xi = Math.Atan2(t, Math.Cos(lambda));
        var eta = Math.Atanh(Math.Sin(lambda) / Math.Sqrt(1 + t * t));

        var easting = eta;
        var northing = xi;
        for (var j = 1; j <= Alpha.Length; j++)
        {
            easting += Alpha[j - 1] * Math.Cos(2 * j * xi) * Math.Sinh(2 * j * eta);
            northing += Alpha[j - 1] * Math.Sin(2 * j * xi) * Math.Cosh(2 * j * eta);
        }

        return (FalseEasting + ScaleFactor * RectifyingRadius * easting, ScaleFactor * RectifyingRadius * northing);
    }

    /// <summary>
    /// The EPSG code of the ITRF96 / TM zone: TM27 is 5253, each next zone one more, up to TM45
    /// (5259).
    /// </summary>
    public static int EpsgFor(int zone)
    {
        if (zone < FirstMeridian || zone > LastMeridian || zone % 3 != 0)
            throw new ArgumentOutOfRangeException(nameof(zone), zone, "Geçersiz TM dilimi.");
        return 5253 + (zone - FirstMeridian) / 3;
    }
}
