/*
 * Reads parcel area, TAKS and KAKS from text, drops out-of-range ratios with a warning, and
 * derives footprint, total floor area and storeys from what remains; a derived value is null when
 * an input it needs is missing.
 */
namespace GalveTec.Core.ProjectInfo;

/// <summary>The buildable area of a parcel, computed rather than looked up.</summary>
public static class ZoningCalculator
{
    public static ZoningResult Calculate(string? parcelAreaText, string? taksText, string? kaksText)
    {
        double? parcelArea = AreaText.Parse(parcelAreaText);
        double? taks = AreaText.ParseRatio(taksText);
        double? kaks = AreaText.Parse(kaksText);
        var warnings = new List<ZoningWarning>();

        if (parcelArea is not > 0)
        {
            warnings.Add(ZoningWarning.ParcelAreaMissing);
        }

        // A null TAKS matches neither bound, so an unreadable ratio gives no warning here.
        if (taks is <= 0 or > 1)
        {
            warnings.Add(ZoningWarning.TaksOutOfRange);
            taks = null;
        }

        if (kaks is <= 0)
        {
            warnings.Add(ZoningWarning.KaksNotPositive);
            kaks = null;
        }

        // Only a warning; both values are kept, so TAKS 0.4 and KAKS 0.3 still yield 0.75 storeys.
        if (taks is double taksValue && kaks is double kaksValue && kaksValue < taksValue)
        {
            warnings.Add(ZoningWarning.KaksBelowTaks);
        }

        double? parcel = parcelArea is > 0 ? parcelArea : null;

        // Parcel 500, TAKS 0.4, KAKS 1.2 give footprint 200, total 600 and 3 storeys.
        return new ZoningResult(
            ParcelAreaM2: parcel,
            Taks: taks,
            Kaks: kaks,
            AllowedFootprintM2: parcel is { } a && taks is { } t ? a * t : null,
            AllowedTotalM2: parcel is { } p && kaks is { } k ? p * k : null,
            ImpliedStoreys: taks is > 0 && kaks is { } kk ? kk / taks.Value : null,
            Warnings: warnings);
    }
}

public sealed record ZoningResult(
    double? ParcelAreaM2,
    double? Taks,
    double? Kaks,
    double? AllowedFootprintM2,
    double? AllowedTotalM2,
    double? ImpliedStoreys,
    IReadOnlyList<ZoningWarning> Warnings);
