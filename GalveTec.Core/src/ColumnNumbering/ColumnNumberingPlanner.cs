/*
 * Builds a column renumbering plan without changing anything. Plan parses the floor-code rule
 * text, resolves a code for each column from its level name, and groups columns by that code,
 * lowest level elevation first. SortColumns orders each group into rows by a tolerance, and
 * FormatMark builds a mark from prefix, code and a zero-padded sequence that restarts per code.
 * Each column with a code is listed as an assignment, unchanged or preserved; a level with no code
 * is only reported by name.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using GalveTec.Contracts.Commands;

namespace GalveTec.Core.ColumnNumbering;

/// <summary>Kolon numaralandırma komutunun ayarları.</summary>
public sealed class ColumnNumberingSettings
{
    /// <summary>Bilinen Türkçe anahtar kelimeler için açık varsayılan kurallar.</summary>
    public const string DefaultFloorCodeRules = "BODRUM, TEMEL : B\nZEMİN : Z\nASMA : A\nÇATI : Ç";

    [SettingLabel("Kategori", "Category")]
    public ColumnCategoryFilter Category { get; set; }
    [SettingLabel("Sıralama düzeni", "Sort order")]
    public ColumnSortOrder SortOrder { get; set; }
    [SettingLabel("Yatay yön", "Horizontal direction")]
    public HorizontalDirection Horizontal { get; set; }
    [SettingLabel("Düşey yön", "Vertical direction")]
    public VerticalDirection Vertical { get; set; }
    [SettingLabel("Ön ek", "Prefix")]
    public string Prefix { get; set; } = "S";
    /// <summary>
    /// Parsed on every Plan call, one rule per line; malformed lines are returned in RuleErrors
    /// instead of stopping the run.
    /// </summary>
    [SettingLabel("Kat kodu kuralları — SEVİYE : KOD (eşleşmezse addaki sayı kullanılır)",
        "Floor code rules — LEVEL : CODE (falls back to the number in the level name)", Multiline = true)]
    public string FloorCodeRules { get; set; } = DefaultFloorCodeRules;
    /// <summary>
    /// FormatMark clamps this to 1–6, and a longer sequence is written in full, never cut.
    /// </summary>
    [SettingLabel("Sıra numarası basamak sayısı", "Sequence digit count")]
    public int DigitCount { get; set; } = 3;
    /// <summary>
    /// A column with a differing non-empty mark is then listed as preserved, but it still uses up
    /// its sequence number.
    /// </summary>
    [SettingLabel("Dolu numaraları koru", "Keep existing marks")]
    public bool OnlyEmpty { get; set; }
    [SettingLabel("Yalnızca seçili kolonlar", "Only selected columns")]
    public bool OnlySelected { get; set; }
    /// <summary>
    /// Negative values are treated as 0 by SortColumns.
    /// </summary>
    [SettingLabel("Aynı sıra sayılma toleransı (mm)", "Same-row tolerance (mm)")]
    public double RowToleranceMm { get; set; } = 500;
}

/// <summary>
/// The unchanged and preserved lists hold "level: mark" text, and SkippedLevels holds distinct
/// level names in ordinal order.
/// </summary>
public sealed record ColumnNumberingPlan(
    IReadOnlyList<ColumnAssignment> Assignments,
    IReadOnlyList<string> UnchangedColumns,
    IReadOnlyList<string> PreservedColumns,
    IReadOnlyList<string> SkippedLevels,
    IReadOnlyList<string> RuleErrors);

public static class ColumnNumberingPlanner
{
    private static readonly CultureInfo Turkish = CultureInfo.GetCultureInfo("tr-TR");

    /// <summary>
    /// Lines are split on line feeds. Blank lines and lines starting with # are ignored, and each
    /// remaining line is split at its first colon, so a code may contain a colon: "A, B : X" gives
    /// keywords A and B with code X. A line with no colon, no keyword or an empty code goes to the
    /// error list, and null text gives two empty lists.
    /// </summary>
    public static (List<FloorCodeRule> Rules, List<string> Errors) ParseFloorCodeRules(string? text)
    {
        var rules = new List<FloorCodeRule>();
        var errors = new List<string>();
        foreach (var raw in (text ?? string.Empty).Split('\n'))
        {
            var line = raw.Trim().TrimEnd('\r');
            if (line.Length == 0 || line.StartsWith('#')) continue;

            var separator = line.IndexOf(':');
            if (separator < 0)
            {
                errors.Add(line);
                continue;
            }
            var keywords = line.Substring(0, separator).Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            var code = line.Substring(separator + 1).Trim();
            if (keywords.Length == 0 || code.Length == 0)
            {
                errors.Add(line);
                continue;
            }
            rules.Add(new FloorCodeRule(keywords, code));
        }
        return (rules, errors);
    }

    /// <summary>Önce kuralları uygular; eşleşme yoksa addaki ilk sayı yedek kod olur.</summary>
    public static string? ResolveFloorCode(string levelName, IReadOnlyList<FloorCodeRule> rules)
    {
        // Level names may contain Turkish casing (İ/I), which culture-neutral
        // upper-casing does not match reliably.
        var upper = (levelName ?? string.Empty).ToUpper(Turkish);
        // Rules are tried in text order, and the first one whose keyword appears anywhere in the
        // name wins.
        foreach (var rule in rules)
            if (rule.Keywords.Any(k => upper.Contains(k.ToUpper(Turkish), StringComparison.Ordinal))) return rule.Code;

        // This is the fallback to the first run of ASCII digits: "LEVEL 05 B2" gives "05", then
        // "5" after stripping zeros. "00" becomes "0", and a name without digits gives null, so
        // the level is skipped.
        var firstDigits = new string(upper.SkipWhile(c => !char.IsAsciiDigit(c)).TakeWhile(char.IsAsciiDigit).ToArray());
        if (firstDigits.Length == 0) return null;
        var trimmed = firstDigits.TrimStart('0');
        return trimmed is { Length: > 0 } ? trimmed : "0";
    }

    public static string FormatMark(string prefix, string floorCode, int sequence, int digitCount)
    {
        // With prefix " S ", code "2", sequence 7 and 3 digits, the result is "S2007". Sequence
        // 1234 gives "S21234".
        var digits = Math.Clamp(digitCount, 1, 6);
        return (prefix ?? string.Empty).Trim() + floorCode + sequence.ToString(CultureInfo.InvariantCulture).PadLeft(digits, '0');
    }

    public static ColumnNumberingPlan Plan(IReadOnlyList<ColumnInput> columns, ColumnNumberingSettings settings)
    {
        var (rules, errors) = ParseFloorCodeRules(settings.FloorCodeRules);
        var assignments = new List<ColumnAssignment>();
        var unchanged = new List<string>();
        var preserved = new List<string>();

        var resolved = columns.Select(column => (Column: column, Code: ResolveFloorCode(column.LevelName, rules))).ToList();
        var skipped = resolved.Where(r => r.Code is null).Select(r => r.Column.LevelName).Distinct(StringComparer.Ordinal).OrderBy(name => name, StringComparer.Ordinal).ToList();

        // Grouping is by code, not by level, so two levels mapping to the same code share one
        // sequence. The code breaks ties in elevation.
        foreach (var floor in resolved.Where(r => r.Code is not null).GroupBy(r => r.Code!, StringComparer.Ordinal).OrderBy(g => g.Min(r => r.Column.LevelElevationMm)).ThenBy(g => g.Key, StringComparer.Ordinal))
        {
            var sequence = 1;
            foreach (var column in SortColumns(floor.Select(r => r.Column).ToList(), settings))
            {
                // The counter advances for unchanged and preserved columns too, so a mark depends
                // only on the column's sorted position.
                var mark = FormatMark(settings.Prefix, floor.Key, sequence++, settings.DigitCount);
                // This test comes before OnlyEmpty, so a matching mark counts as unchanged, not
                // preserved.
                if (column.CurrentMark == mark) unchanged.Add($"{column.LevelName}: {mark}");
                else if (settings.OnlyEmpty && column.CurrentMark.Length > 0) preserved.Add($"{column.LevelName}: {column.CurrentMark}");
                else assignments.Add(new ColumnAssignment(column.Key, column.LevelName, column.CurrentMark, mark));
            }
        }
        return new ColumnNumberingPlan(assignments, unchanged, preserved, skipped, errors);
    }

    /// <summary>
    /// RowsFirst clusters by Y into rows and orders each row by X; otherwise it clusters by X and
    /// orders by Y. TopToBottom means descending Y and RightToLeft means descending X. Key breaks
    /// ties, so the output is deterministic.
    /// </summary>
    private static IEnumerable<ColumnInput> SortColumns(List<ColumnInput> columns, ColumnNumberingSettings settings)
    {
        var rowsFirst = settings.SortOrder == ColumnSortOrder.RowsFirst;
        Func<ColumnInput, double> primary = rowsFirst ? c => c.Location.Y : c => c.Location.X;
        Func<ColumnInput, double> secondary = rowsFirst ? c => c.Location.X : c => c.Location.Y;
        var primaryDescending = rowsFirst ? settings.Vertical == VerticalDirection.TopToBottom : settings.Horizontal == HorizontalDirection.RightToLeft;
        var secondaryDescending = rowsFirst ? settings.Horizontal == HorizontalDirection.RightToLeft : settings.Vertical == VerticalDirection.TopToBottom;
        var tolerance = Math.Max(0, settings.RowToleranceMm);

        foreach (var cluster in Cluster(columns, primary, tolerance, primaryDescending))
        {
            IOrderedEnumerable<ColumnInput> ordered = secondaryDescending
                ? cluster.OrderByDescending(secondary).ThenBy(c => c.Key, StringComparer.Ordinal)
                : cluster.OrderBy(secondary).ThenBy(c => c.Key, StringComparer.Ordinal);
            foreach (var column in ordered) yield return column;
        }
    }

    /// <summary>
    /// A new group starts when a value exceeds the group's first value, not the previous one, by
    /// more than the tolerance: with 500, the values 0, 300, 600 and 900 give {0, 300} and {600,
    /// 900}. Descending only reverses the group order. The input must be non-empty, and groups from
    /// Plan's GroupBy always are.
    /// </summary>
    private static List<List<ColumnInput>> Cluster(List<ColumnInput> columns, Func<ColumnInput, double> axis, double tolerance, bool descending)
    {
        var ordered = columns.OrderBy(axis).ToList();
        var groups = new List<List<ColumnInput>>();
        var current = new List<ColumnInput> { ordered[0] };
        var anchor = axis(ordered[0]);
        for (var i = 1; i < ordered.Count; i++)
        {
            if (axis(ordered[i]) - anchor <= tolerance) current.Add(ordered[i]);
            else { groups.Add(current); current = [ordered[i]]; anchor = axis(ordered[i]); }
        }
        groups.Add(current);
        if (descending) groups.Reverse();
        return groups;
    }
}
