/*
 * Immutable record for one measured element: identity and category keys, name and level text,
 * optional millimetre sizes, area, volume and its materials, which default to an empty list.
 */
using System;
using System.Collections.Generic;

namespace GalveTec.Core.Quantity {
    public sealed record QuantityElement {
        public required string Key { get; init; }
        public required string CategoryKey { get; init; }
        public string FamilyName { get; init; } = string.Empty;
        public string TypeName { get; init; } = string.Empty;
        public string LevelName { get; init; } = string.Empty;
        public string UnitKey { get; init; } = string.Empty;
        public double? WidthMm { get; init; }
        public double? HeightMm { get; init; }
        public double? LengthMm { get; init; }
        public double? AreaM2 { get; init; }
        public double? VolumeM3 { get; init; }
        public IReadOnlyList<ElementMaterial> Materials { get; init; } = Array.Empty<ElementMaterial>();

        /// <summary>
        /// The label needs both width and height above zero, so null, zero or negative values give
        /// an empty string; for example, 300.4 and 199.6 round to "300×200".
        /// </summary>
        public string SizeLabel =>
            WidthMm is > 0 && HeightMm is > 0
                ? $"{Math.Round(WidthMm.Value)}×{Math.Round(HeightMm.Value)}"
                : string.Empty;
    }
}
