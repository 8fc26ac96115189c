using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalveTec.Core.Regulation;

namespace GalveTec.Core.RollSheet;

/// <summary>
/// The strings the cover's floor table is drawn from, one row per floor, and the
/// fields above it.
/// </summary>
public static class CoverFloorTable
{
    public const string NameColumn      = "Name";
    public const string UnitCountColumn = "UnitCount";
    public const string AreaColumn      = "Area";

    /// <param name="units">The regulation's unit rows.</param>
    public static IReadOnlyList<IReadOnlyDictionary<string, string>> Rows(
        IReadOnlyList<LevelRow> levels,
        IReadOnlyList<UnitRow> units,
        CultureInfo culture)
        => levels.Select(level =>
        {
            // The match ignores case, so a unit row written "zemin" is counted under a level named
            // "ZEMIN".
            var n = units.Count(u => string.Equals(u.LevelName, level.LevelName,
                                                   StringComparison.OrdinalIgnoreCase));
            return new Dictionary<string, string>
            {
                // Floors with no units get an empty cell rather than "0".
                [NameColumn]      = level.LevelName.ToUpper(culture),
                [UnitCountColumn] = n > 0 ? n.ToString(culture) : string.Empty,
                [AreaColumn]      = Area(level.GrossM2, culture),
            };
        }).ToList();

    /// <summary>
    /// The figures above the table, computed from the same rows the table is.
    /// </summary>
    public static IReadOnlyDictionary<string, string> HeaderFields(
        IReadOnlyList<LevelRow> levels,
        IReadOnlyList<UnitRow> units,
        double totalConstructionM2,
        CultureInfo culture)
    {
        // Only Basement counts below grade. Only Ground, Normal and Roof count above it, so a
        // level of any other kind is left out of the storey count.
        var below = levels.Count(l => l.Kind == LevelKind.Basement);
        var above = levels.Count(l => l.Kind is LevelKind.Ground
                                           or LevelKind.Normal
                                           or LevelKind.Roof);
        var fields = new Dictionary<string, string>
        {
            ["BelowGradeCount"] = below.ToString(culture),
            ["AboveGradeCount"] = above.ToString(culture),
            ["StoreyCount"]     = (below + above).ToString(culture),
            ["TotalArea"]       = Area(totalConstructionM2, culture),
        };
        // TotalUnits is left out entirely when there are no unit rows, so the cover shows no zero.
        if (units.Count > 0)
            fields["TotalUnits"] = units.Count.ToString(culture);
        return fields;
    }

    /// <summary>
    /// N2 uses the culture's own separators, so 1234.5 reads "1.234,50 m²" under tr-TR and
    /// "1,234.50 m²" under en-US.
    /// </summary>
    private static string Area(double m2, CultureInfo culture)
        => m2.ToString("N2", culture) + " m²";
}
