namespace GalveTec.Core.RoomFinishes;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

/// <summary>Pattern colours, parsed from hex text.</summary>
public static class FinishColors
{
    /// <summary>Default fill colour (160,160,160).</summary>
    public static (byte R, byte G, byte B) Default { get; } = (0xA0, 0xA0, 0xA0);

    /// <summary>Parses a 6-digit hex string (a leading '#' allowed). Blank gives <see cref="Default"/>; an invalid value returns false.</summary>
    public static bool TryResolve(string? text, out (byte R, byte G, byte B) color)
    {
        // Default is set first so that both the blank path and the failing path leave a defined
        // colour in the out value.
        color = Default;
        var value = (text ?? string.Empty).Trim().TrimStart('#');
        // A blank or "#"-only text counts as success and gives the default colour.
        if (value.Length == 0) return true;
        // The length check runs before parsing, so "FFF" and "FFFFFFF" are both rejected, and six
        // hex digits can never parse to a negative value.
        if (value.Length != 6 || !int.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var rgb))
            return false;
        // Each byte cast keeps the low 8 bits, so "#A0B0C0" gives (0xA0, 0xB0, 0xC0).
        color = ((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
        return true;
    }
}

/// <summary>One combination: a material, the hatch drawn on it, its colour text,
/// the number of rooms carrying it and the spellings found in those rooms.
/// No Revit object is named.</summary>
public sealed record FinishPatternEntry(
    string Material, FinishHatch Hatch, string Color, int RoomCount, IReadOnlyList<string> Spellings);

/// <summary>The colour plan: what gets a pattern and what does not.
/// Colour text is kept as written; <see cref="FinishColors.TryResolve"/> parses it.</summary>
public sealed record FinishPatternPlan(
    IReadOnlyList<FinishPatternEntry> Entries,
    IReadOnlyList<string> UnmappedMaterials,
    IReadOnlyList<string> UnusedPatterns,
    IReadOnlyList<string> MixedSpellings,
    IReadOnlyList<string> HiddenValues);

/// <summary>Reads room floor materials against the configured patterns.
/// Materials are compared ordinally on trimmed, Turkish upper-cased text; blank
/// materials are skipped and the first pattern for a material wins.</summary>
public static class FinishPatternPlanner
{
    /// <summary>Matches each room's planned or current floor material to a pattern and
    /// reports unmapped materials, unused patterns and mixed spellings.</summary>
    public static FinishPatternPlan Plan(
        IReadOnlyList<RoomInput> rooms, RoomFinishPlan finishPlan, RoomFinishSettings settings)
    {
        // ToDictionary throws if two assignments with a NewFloor share a Key.
        var assigned = finishPlan.Assignments
            .Where(assignment => assignment.NewFloor is not null)
            .ToDictionary(assignment => assignment.Key, assignment => assignment.NewFloor!, StringComparer.Ordinal);

        var counts = new Dictionary<string, int>(StringComparer.Ordinal);
        var spellings = new Dictionary<string, SortedSet<string>>(StringComparer.Ordinal);
        foreach (var room in rooms)
        {
            // A planned new floor overrides what the room renders today.
            var material = assigned.TryGetValue(room.Key, out var value) ? value : room.CurrentFloor;
            var group = FinishText.Normalize(material);
            // Rooms whose material trims to blank are never counted, so they never appear in any
            // list.
            if (group.Length == 0) continue;

            counts[group] = counts.GetValueOrDefault(group) + 1;
            if (!spellings.TryGetValue(group, out var texts)) spellings[group] = texts = new(StringComparer.Ordinal);
            // Spellings are kept trimmed but with their case, so "Seramik" and "seramik " share
            // one group yet count as two spellings.
            texts.Add(material.Trim());
        }

        var patterns = (settings.Patterns ?? new List<FinishPattern>())
            .Where(pattern => FinishText.Normalize(pattern.Material).Length > 0)
            .GroupBy(pattern => FinishText.Normalize(pattern.Material), StringComparer.Ordinal)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.Ordinal);

        var entries = new List<FinishPatternEntry>();
        var unmapped = new List<string>();
        var hidden = new List<string>();
        foreach (var group in counts.Keys.OrderBy(key => key, StringComparer.Ordinal))
        {
            var texts = spellings[group].ToList();
            // The SortedSet is ordinal, so the label is the ordinally smallest spelling, and
            // upper-case spellings come before lower-case ones.
            var display = texts[0];
            if (patterns.TryGetValue(group, out var pattern))
                entries.Add(new(display, pattern.Hatch, pattern.Color ?? "", counts[group], texts));
            else
            {
                unmapped.Add(display);
                // Every spelling of an unmatched material ends up in the fifth list of the plan.
                hidden.AddRange(texts);
            }
        }

        // Unused patterns are reported with their own trimmed text, not with a room spelling.
        var unused = patterns
            .Where(pair => !counts.ContainsKey(pair.Key))
            .Select(pair => pair.Value.Material.Trim())
            .OrderBy(material => material, StringComparer.Ordinal)
            .ToList();

        // Only groups with two or more spellings are listed, joined in ordinal order, for example
        // "SERAMİK / Seramik".
        var mixed = spellings
            .Where(pair => pair.Value.Count > 1)
            .Select(pair => string.Join(" / ", pair.Value))
            .OrderBy(text => text, StringComparer.Ordinal)
            .ToList();

        return new(entries, unmapped, unused, mixed, hidden);
    }
}

/// <summary>Trimmed, Turkish upper-cased text, the one comparison key used for
/// materials, patterns and spelling groups alike.</summary>
internal static class FinishText
{
    private static readonly global::System.Globalization.CultureInfo Turkish =
        global::System.Globalization.CultureInfo.GetCultureInfo("tr-TR");

    /// <summary>
    /// The tr-TR culture maps "i" to "İ", so the keys can differ from those an invariant
    /// upper-casing would produce.
    /// </summary>
    public static string Normalize(string? text) => (text ?? string.Empty).Trim().ToUpper(Turkish);
}
