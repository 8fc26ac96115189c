using System;
using System.Collections.Generic;
using System.Linq;

namespace GalveTec.Core.RollSheet;

/// <summary>
/// One view offered for the sheet: the group it files under, the level it cuts, and
/// how finely it has been cropped.
/// </summary>
public sealed record RollViewInfo(
    string Key,
    string Name,
    DrawingGroup Group,
    string LevelName,
    double LevelElevationMm,
    int Scale,
    int Detail,
    bool Cropped,
    double WidthMm,
    double HeightMm,
    string PlacedOnSheet,
    bool PlacedOnRollSheet)
{
    /// <summary>Already placed on a sheet other than the roll sheet.</summary>
    public bool IsOnOtherSheet => PlacedOnSheet.Length > 0 && !PlacedOnRollSheet;

    /// <summary>
    /// The order argument is the item's position in the output list, not its position in the
    /// selection.
    /// </summary>
    public RollItem ToItem(int order) => new(
        Key,
        Name,
        WidthMm,
        HeightMm,
        Group,
        LevelElevationMm,
        order);
}

/// <summary>
/// What the guide's setup form is loaded from: which views to take, in what order,
/// and the planning settings.
/// </summary>
public sealed class RollLayoutSettings
{
    /// <summary>Every view offered, crops and all, for the picker.</summary>
    public List<RollViewInfo> Available { get; set; } = new();

    /// <summary>The keys to lay out, in order. Empty means "suggest".</summary>
    public List<string> Selected { get; set; } = new();

    public RollSheetSettings Planning { get; set; } = new();
}

/// <summary>
/// Pure logic behind the roll guide's form: what to suggest from what the drawings
/// say, what to do with a saved selection that no longer matches the drawings, and
/// the translation of a screenful of checkboxes into the plan the editor takes.
/// </summary>
public static class RollLayout
{
    /// <summary>
    /// Keeps the saved keys that still name a view, in their saved order and without
    /// repeats. A key the drawings no longer have is dropped rather than shown as a
    /// cell that cannot be filled.
    /// </summary>
    public static List<string> Reconcile(IEnumerable<string> saved,
                                         IReadOnlyList<RollViewInfo> available)
    {
        // Keys are compared with the default string comparison, which is case-sensitive.
        var known = available.Select(v => v.Key).ToHashSet();
        var seen = new HashSet<string>();
        // seen.Add is called only after the key is known to exist, so the first occurrence of a
        // repeated key keeps its place. For saved [a, x, a, b] with x missing, the result is [a,
        // b].
        return saved.Where(k => known.Contains(k) && seen.Add(k)).ToList();
    }

    /// <summary>
    /// What to offer when nothing has been saved: the cropped views not on another
    /// sheet, grouped and ascending by level, then by name.
    /// </summary>
    public static List<string> Suggest(IReadOnlyList<RollViewInfo> available)
        => available
            .Where(v => !v.IsOnOtherSheet && v.Cropped)
            .OrderBy(v => v.Group)
            .ThenBy(v => v.LevelElevationMm)
            .ThenBy(v => v.Name, StringComparer.OrdinalIgnoreCase)
            .Select(v => v.Key)
            .ToList();

    /// <summary>
    /// Selected keys with no matching view are skipped. Order numbers stay consecutive from 0, so
    /// selecting [a, x, b] gives a at 0 and b at 1.
    /// </summary>
    public static List<RollItem> ToItems(
        IReadOnlyList<string> selected,
        IReadOnlyList<RollViewInfo> available)
    {
        // ToDictionary throws when two offered views share a key.
        var byKey = available.ToDictionary(v => v.Key);
        var items = new List<RollItem>();
        foreach (var key in selected)
        {
            if (byKey.TryGetValue(key, out var info))
                items.Add(info.ToItem(items.Count));
        }
        return items;
    }

    public static RollSheetPlan Plan(
        IReadOnlyList<string> selected,
        IReadOnlyList<RollViewInfo> available,
        RollSheetSettings planning)
    {
        // The settings are cloned, so forcing Manual never changes the caller's planning object.
        var resolved = planning.Clone();
        // The order comes from the user's selection, so the planner is told not to sort the items
        // again.
        resolved.OrderMode = RollOrderMode.Manual;
        return RollSheetPlanner.Plan(ToItems(selected, available), resolved);
    }

    public static string GroupLabel(DrawingGroup group, bool turkish)
        => group switch
        {
            DrawingGroup.SitePlan    => turkish ? "Vaziyet"         : "Site",
            DrawingGroup.FloorPlan   => turkish ? "Kat Planları"    : "Floor Plans",
            DrawingGroup.Section     => turkish ? "Kesitler"        : "Sections",
            DrawingGroup.Elevation   => turkish ? "Görünüşler"      : "Elevations",
            DrawingGroup.Detail      => turkish ? "Detaylar"        : "Details",
            DrawingGroup.Calculation => turkish ? "Hesap Planları"  : "Calculation Plans",
            _                        => turkish ? "Diğer"           : "Other",
        };

    /// <summary>
    /// The detail level as a label, so two views at the same scale can be told
    /// apart.
    /// </summary>
    public static string DetailLabel(int detail, bool turkish)
        => detail switch
        {
            1 => turkish ? "Kaba" : "Coarse",
            2 => turkish ? "Orta" : "Medium",
            3 => turkish ? "İnce" : "Fine",
            _ => string.Empty,
        };
}
