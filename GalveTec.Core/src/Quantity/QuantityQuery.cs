/*
 * Immutable request with the recipe keys to evaluate, an optional level and unit name, and a
 * grouping list that may be null.
 */
using System;
using System.Collections.Generic;

namespace GalveTec.Core.Quantity {
    public sealed record QuantityQuery {
        public IReadOnlyList<string> RecipeKeys { get; init; } = Array.Empty<string>();
        public string? LevelName { get; init; }
        public string? UnitKey { get; init; }
        public IReadOnlyList<QuantityGrouping>? GroupBy { get; init; }
    }
}
