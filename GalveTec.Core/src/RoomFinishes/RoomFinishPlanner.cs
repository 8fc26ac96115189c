namespace GalveTec.Core.RoomFinishes;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Pure decision logic for assigning room finishes from name rules and
/// explicit per-room overrides.
/// </summary>
public static class RoomFinishPlanner
{
    /// <summary>
    /// Parses the rules text (testable without Revit). Format, one rule
    /// per line: <c>Keyword1,Keyword2: Floor | Wall | Ceiling</c>, in
    /// which a missing segment or empty value means "no opinion for that
    /// part". Lines without a colon, or without any keyword before it,
    /// are listed as errors, and a line starting with <c>#</c> is a
    /// comment.
    /// </summary>
    public static (List<FinishRule> Rules, List<string> Errors) ParseRules(string? text)
    {
        var rules = new List<FinishRule>();
        var errors = new List<string>();
        foreach (var raw in (text ?? "").Split('\n'))
        {
            // Trim removes the trailing carriage return of a CRLF line already, so the TrimEnd
            // only matters if other whitespace followed it.
            var line = raw.Trim().TrimEnd('\r');
            if (line.Length == 0 || line.StartsWith('#')) continue;
            var colon = line.IndexOf(':');
            // Splitting with RemoveEmptyEntries means a line like ",:Tile" has no keywords and is
            // reported as an error rather than becoming a rule that matches nothing.
            var keywordPart = colon < 0 ? [] : line[..colon].Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            if (colon < 0 || keywordPart.Length == 0) { errors.Add(line); continue; }
            // Only the first three pipe segments are read; any further segments are ignored, and
            // "Meeting: Carpet" yields a rule with null wall and ceiling.
            var finishParts = line[(colon + 1)..].Split('|');
            rules.Add(new FinishRule(keywordPart, ValueOrNull(finishParts, 0), ValueOrNull(finishParts, 1), ValueOrNull(finishParts, 2)));
        }
        return (rules, errors);
    }

    /// <summary>
    /// Plans every room, ordered by label. Per axis: a null target or a
    /// target equal to the current value means nothing to write; with
    /// only-empty set, a filled value is never replaced; otherwise the
    /// resolved value is written. Rooms nothing resolved for are listed
    /// as unmatched, and rooms where no axis would change as unchanged.
    /// </summary>
    public static RoomFinishPlan Plan(IReadOnlyList<RoomInput> rooms, RoomFinishSettings settings)
    {
        var (rules, errors) = ParseRules(settings.Rules);
        var assignments = new List<RoomFinishAssignment>();
        var unchanged = new List<string>();
        var unmatched = new List<string>();

        // Ordinal ordering keeps the plan and its unchanged and unmatched lists in a stable order
        // regardless of input order or culture.
        foreach (var room in rooms.OrderBy(r => r.Label, System.StringComparer.Ordinal))
        {
            var resolution = Resolve(room.RoomName, settings, rules);
            // A matched rule or override with every value null still counts as matched, so that
            // room lands in unchanged rather than unmatched.
            if (resolution.Source == FinishSource.None) { unmatched.Add(room.Label); continue; }
            var floor = Change(resolution.Floor, room.CurrentFloor, settings.OnlyEmpty);
            var wall = Change(resolution.Wall, room.CurrentWall, settings.OnlyEmpty);
            var ceiling = Change(resolution.Ceiling, room.CurrentCeiling, settings.OnlyEmpty);
            // A room is listed as an assignment only if at least one axis will actually be
            // written.
            if (floor is null && wall is null && ceiling is null) { unchanged.Add(room.Label); continue; }
            assignments.Add(new RoomFinishAssignment(room.Key, room.Label, room.CurrentFloor, room.CurrentWall, room.CurrentCeiling, floor, wall, ceiling));
        }

        return new RoomFinishPlan(assignments, unchanged, unmatched, errors);
    }

    /// <summary>
    /// The complete precedence chain for one room name: a user override
    /// wins outright (its empty segments mean "leave this role alone");
    /// otherwise the first rule whose keyword makes an exact
    /// normalised-name match, falling back to the first containment
    /// match (the "Meeting" ⊂ "Meeting Room" case), then
    /// <see cref="FinishSource.None"/>.
    /// </summary>
    /// <remarks>
    /// The exact-then-substring split keeps a "Meeting" rule from taking
    /// a room named exactly like a "Meeting Room" rule, regardless of the
    /// order of the rules text. The substring fallback is still what
    /// keeps variants like "Meeting Room 1" covered.
    /// </remarks>
    public static FinishResolution Resolve(string roomName, RoomFinishSettings settings, IReadOnlyList<FinishRule> rules)
    {
        var name = Normalize(roomName);
        // The first override whose normalised name matches wins; later duplicates for the same
        // name are ignored.
        var matchingOverride = settings.Overrides?.FirstOrDefault(o => Normalize(o.Name) == name);
        if (matchingOverride is not null)
            return new FinishResolution(NullIfEmpty(matchingOverride.Floor), NullIfEmpty(matchingOverride.Wall), NullIfEmpty(matchingOverride.Ceiling), FinishSource.Override);

        var ruleMatch = FindRule(name, rules);
        return ruleMatch is null
            ? new FinishResolution(null, null, null, FinishSource.None)
            : new FinishResolution(ruleMatch.Floor, ruleMatch.Wall, ruleMatch.Ceiling, FinishSource.Rule, ruleMatch);
    }

    /// <summary>
    /// Two-stage match: exact normalised-name first, then containment.
    /// </summary>
    private static FinishRule? FindRule(string normalizedName, IReadOnlyList<FinishRule> rules)
    {
        // All rules are checked for an exact match before any containment check, so an exact
        // "Meeting Room" rule beats an earlier "Meeting" rule.
        foreach (var rule in rules)
            if (rule.Keywords.Any(keyword => Normalize(keyword) == normalizedName))
                return rule;
        foreach (var rule in rules)
            if (rule.Keywords.Any(keyword => Contains(normalizedName, keyword)))
                return rule;
        return null;
    }

    private static bool Contains(string normalizedName, string keyword)
    {
        var normalizedKeyword = Normalize(keyword);
        // Without the empty check, a keyword that normalises to an empty string would be contained
        // in every name and catch all rooms.
        return normalizedKeyword.Length > 0 && normalizedName.Contains(normalizedKeyword, System.StringComparison.Ordinal);
    }

    // Delegates to FinishText.Normalize so names and keywords are
    // normalised the same way.
    private static string Normalize(string? text) => FinishText.Normalize(text);

    private static string? NullIfEmpty(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    private static string? Change(string? target, string currentValue, bool onlyEmpty)
    {
        // Identical or undecided (null) target means "leave this role
        // alone". Only-empty preserves any value already filled in.
        if (target is null || target == currentValue) return null;
        // With only-empty set, a room whose floor is "Tile" keeps it even when the rule says
        // "Carpet"; an empty current value is still filled.
        if (onlyEmpty && currentValue.Length > 0) return null;
        return target;
    }

    private static string? ValueOrNull(string[] values, int index)
    {
        if (index >= values.Length) return null;
        // Whitespace-only segments count as "no value".
        var trimmed = values[index].Trim();
        return trimmed.Length == 0 ? null : trimmed;
    }
}
