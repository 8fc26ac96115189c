/*
 * Renames every grid of one orientation group in a chosen sort order and plans renames for other
 * grids whose current names clash with the new ones. Plan splits the input by Classify, sorts the
 * targets by midpoint coordinate, and asks NameSequence for exactly one name per target. It then
 * collects blockers, meaning input grids of the other orientation plus external grids that are not
 * targets, and finds those whose names are among the planned ones. When suffixing is enabled, each
 * blocker gets a unique suffixed name. Bad input returns a failed plan instead.
 */
namespace GalveTec.Core.GridNaming;

using GalveTec.Contracts.Geometry;

public static class GridNamingPlanner
{
    public const string ConflictSuffix = "_eski";

    /// <summary>
    /// A line counts as vertical only when its Y extent strictly exceeds its X extent, so a 45°
    /// line or a zero-length line is classed as horizontal.
    /// </summary>
    public static GridOrientation Classify(Line2D line)
    {
        var dx = Math.Abs(line.End.X - line.Start.X);
        var dy = Math.Abs(line.End.Y - line.Start.Y);
        return dy > dx ? GridOrientation.Vertical : GridOrientation.Horizontal;
    }

    public static GridNamingPlan Plan(
        IReadOnlyList<GridInput> grids,
        GridNamingSettings settings)
    {
        // With no external grids, blockers can come only from input grids of the other
        // orientation.
        return Plan(grids, Array.Empty<NamedElement>(), settings);
    }

    public static GridNamingPlan Plan(
        IReadOnlyList<GridInput> grids,
        IReadOnlyList<NamedElement> externalGrids,
        GridNamingSettings settings)
    {
        var wanted = settings.Group == GridGroup.Vertical
            ? GridOrientation.Vertical
            : GridOrientation.Horizontal;

        // Targets and others partition the input, because each grid is classified by the same rule
        // for both lists.
        var targets = grids.Where(g => Classify(g.Line) == wanted).ToList();
        var others = grids.Where(g => Classify(g.Line) != wanted).ToList();

        if (targets.Count == 0)
            return GridNamingPlan.Failed(GridNamingError.NoTargetGrids);

        // Vertical grids are ordered by midpoint X and horizontal grids by midpoint Y.
        var coordinate = wanted == GridOrientation.Vertical
            ? (Func<GridInput, double>)(g => g.Line.Midpoint.X)
            : (Func<GridInput, double>)(g => g.Line.Midpoint.Y);

        // Any direction other than LeftToRight sorts descending, and the ordinal tie-break on
        // current name keeps the order stable for grids at the same coordinate.
        var sorted = (settings.Direction == SortDirection.LeftToRight
                ? targets.OrderBy(coordinate)
                : targets.OrderByDescending(coordinate))
            .ThenBy(g => g.CurrentName, StringComparer.Ordinal)
            .ToList();

        var skipped = NameSequence.ParseSkippedLetters(settings.SkippedLetters);
        // TryGenerate returns exactly sorted.Count names on success, so names[i] belongs to
        // sorted[i].
        if (!NameSequence.TryGenerate(
                settings.StartValue, sorted.Count, skipped, out var names))
        {
            return GridNamingPlan.Failed(GridNamingError.InvalidStartValue);
        }

        var renames = sorted
            .Select((grid, i) => new GridRename(grid.Key, grid.CurrentName, names[i]))
            .ToList();

        // External grids that are also targets are left out, since they are renamed anyway.
        var targetKeys = sorted.Select(g => g.Key).ToHashSet(StringComparer.Ordinal);
        var blockers = others
            .Select(g => new NamedElement(g.Key, g.CurrentName))
            .Concat(externalGrids.Where(e => !targetKeys.Contains(e.Key)))
            .ToList();

        var plannedNames = names.ToHashSet(StringComparer.Ordinal);
        // A blocker conflicts only when its name equals a planned name ordinally, so a difference
        // in case is not a conflict.
        var conflictingBlockers = blockers
            .Where(b => plannedNames.Contains(b.Name))
            .ToList();

        var blockerRenames = new List<GridRename>();
        if (settings.SuffixConflicting && conflictingBlockers.Count > 0)
        {
            // The reserved set holds all blocker names, current target names and planned names, so
            // a suffixed name cannot clash with any of them.
            var usedNames = new HashSet<string>(StringComparer.Ordinal);
            usedNames.UnionWith(blockers.Select(b => b.Name));
            usedNames.UnionWith(sorted.Select(g => g.CurrentName));
            usedNames.UnionWith(names);

            foreach (var blocker in conflictingBlockers)
            {
                var suffixed = MakeSuffixedName(blocker.Name, usedNames);
                // Reserving each new name keeps two blockers with the same name from getting the
                // same suffixed name.
                usedNames.Add(suffixed);
                blockerRenames.Add(new GridRename(blocker.Key, blocker.Name, suffixed));
            }
        }

        // Conflicting names are reported even when suffixing is off, in which case the blocker
        // renames list is empty.
        return new GridNamingPlan(
            renames,
            blockerRenames,
            others.Select(g => g.CurrentName).ToList(),
            conflictingBlockers.Select(h => h.Name).ToList(),
            GridNamingError.None);
    }

    /// <summary>
    /// Tries the name plus ConflictSuffix first, then appends 2, 3 and so on. For example, if the
    /// plain suffixed form is taken, the counter 2 is appended.
    /// </summary>
    private static string MakeSuffixedName(string name, ISet<string> usedNames)
    {
        var candidate = name + ConflictSuffix;
        var counter = 2;
        while (usedNames.Contains(candidate))
        {
            candidate = $"{name}{ConflictSuffix}{counter}";
            counter++;
        }

        return candidate;
    }
}
