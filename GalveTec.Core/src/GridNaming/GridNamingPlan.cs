/*
 * Immutable result of a grid naming run: the renames, the renames for conflicts, name lists and an
 * error code; IsValid is true only when Error is None.
 */
using System.Collections.Generic;

namespace GalveTec.Core.GridNaming;

public sealed record GridNamingPlan(
    IReadOnlyList<GridRename> Renames,
    IReadOnlyList<GridRename> ConflictRenames,
    IReadOnlyList<string> OtherOrientationNames,
    IReadOnlyList<string> ConflictingNames,
    GridNamingError Error)
{
    public bool IsValid => Error == GridNamingError.None;

    /// <summary>
    /// Builds a failed plan in which all four lists are empty and only the error is set.
    /// </summary>
    internal static GridNamingPlan Failed(GridNamingError error) => new(
        System.Array.Empty<GridRename>(), System.Array.Empty<GridRename>(),
        System.Array.Empty<string>(), System.Array.Empty<string>(), error);
}
