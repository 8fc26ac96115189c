/*
 * Holds a planned level table update as changes, unchanged entries, additions and deletions.
 */
using System.Collections.Generic;

namespace GalveTec.Core.Levels
{
    public sealed record LevelTablePlan(IReadOnlyList<LevelChange> Changes,
        IReadOnlyList<string> Unchanged, IReadOnlyList<LevelAddition> Additions,
        IReadOnlyList<LevelDeletion> Deletions)
    {
        /// <summary>
        /// Unchanged entries don't count, so a plan with only unchanged levels is empty.
        /// </summary>
        public bool IsEmpty => Changes.Count == 0 && Additions.Count == 0 && Deletions.Count == 0;
    }
}
