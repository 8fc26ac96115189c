using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalveTec.Contracts.Commands;

namespace GalveTec.Core.OpeningMarks;

/// <summary>Knobs for Create opening marks.</summary>
public sealed class OpeningMarkSettings
{
    /// <summary>Prefix prepended to the size label (e.g. "K").</summary>
    [SettingLabel("Ön ek (örn. K)", "Prefix (e.g. K)")]
    public string Prefix { get; set; } = "";

    /// <summary>Keep existing non-empty marks instead of overwriting.</summary>
    [SettingLabel("Dolu pozları koru", "Keep existing non-empty marks")]
    public bool OnlyEmpty { get; set; }

    /// <summary>Which openings to label.</summary>
    [SettingLabel("Kategori", "Category")]
    public OpeningCategoryFilter Category { get; set; } = OpeningCategoryFilter.Both;
}

/// <summary>
/// A planned label change. Carries no runtime handle — the caller resolves Key to the
/// live drawing object.
/// </summary>
public sealed record OpeningMarkAssignment(
    string Key,
    string TypeName,
    string CurrentMark,
    string NewMark);

/// <summary>The result of planning opening marks against a drawing.</summary>
public sealed record OpeningMarkPlan(
    IReadOnlyList<OpeningMarkAssignment> Assignments,
    IReadOnlyList<string> UnchangedTypes,
    IReadOnlyList<string> PreservedTypes,
    IReadOnlyList<string> MissingDimensionTypes);

/// <summary>
/// Pure planner for "Create opening marks": for each opening type derive the
/// dimension label from its measured size, diff it against the current mark, and plan
/// the writes.
/// </summary>
public static class OpeningMarkPlanner
{
    /// <summary>Format a label: prefix (trimmed) + rounded-to-cm width "/" rounded-to-cm height.</summary>
    public static string FormatMark(string prefix, double widthMm, double heightMm) =>
        (prefix ?? string.Empty).Trim()
        + RoundToCm(widthMm).ToString(CultureInfo.InvariantCulture)
        + "/"
        + RoundToCm(heightMm).ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Plan the mark changes. Types with missing size go to MissingDimensionTypes;
    /// types whose derived mark differs AND survive the OnlyEmpty gate become
    /// Assignments; types whose derived mark equals the current one go to UnchangedTypes.
    /// </summary>
    public static OpeningMarkPlan Plan(IReadOnlyList<OpeningTypeInput> types, OpeningMarkSettings settings)
    {
        // Each list receives each type at most once, so the four lists partition the input between
        // them.
        var assignments = new List<OpeningMarkAssignment>();
        var unchanged = new List<string>();
        var preserved = new List<string>();
        var missing = new List<string>();

        // Ordinal ordering by name makes the plan independent of input order and of the current
        // culture, so repeated runs list types identically.
        foreach (var type in types.OrderBy(t => t.TypeName, StringComparer.Ordinal))
        {
            // A null, zero, negative or NaN size lands here; the !(w > 0) form also rejects NaN,
            // which a plain w <= 0 test would let through.
            if (type.WidthMm is not { } w || !(w > 0) || type.HeightMm is not { } h || !(h > 0))
            {
                missing.Add(type.TypeName);
                continue;
            }

            var derived = FormatMark(settings.Prefix, w, h);
            // Equality is ordinal and exact, so a mark differing only in case or surrounding
            // spaces still counts as changed.
            if (type.CurrentMark == derived)
            {
                unchanged.Add(type.TypeName);
            }
            else if (settings.OnlyEmpty && type.CurrentMark.Length > 0)
            {
                // The current mark is shown in brackets so the report says what was kept, e.g. "D1
                // (K90/210)".
                preserved.Add(type.TypeName + " (" + type.CurrentMark + ")");
            }
            else
            {
                // CurrentMark is kept alongside the new value so the caller can report or undo the
                // change.
                assignments.Add(new OpeningMarkAssignment(type.Key, type.TypeName, type.CurrentMark, derived));
            }
        }

        return new OpeningMarkPlan(assignments, unchanged, preserved, missing);
    }

    /// <summary>
    /// AwayFromZero sends exact half-centimetres up: 905 mm gives 91 and 2105 mm gives 211, where
    /// the default banker's rounding would give 90 and 210.
    /// </summary>
    private static long RoundToCm(double mm) =>
        (long)Math.Round(mm / 10.0, MidpointRounding.AwayFromZero);
}
