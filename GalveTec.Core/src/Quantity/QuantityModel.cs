/*
 * Immutable snapshot of a whole takeoff that holds rooms, elements and level names, each starting
 * as an empty list rather than null.
 */
using System;
using System.Collections.Generic;

namespace GalveTec.Core.Quantity {
    public sealed record QuantityModel {
        public IReadOnlyList<QuantityRoom> Rooms { get; init; } = Array.Empty<QuantityRoom>();
        public IReadOnlyList<QuantityElement> Elements { get; init; } = Array.Empty<QuantityElement>();
        public IReadOnlyList<string> LevelNames { get; init; } = Array.Empty<string>();
    }
}
