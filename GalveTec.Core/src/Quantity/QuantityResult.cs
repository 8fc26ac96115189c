/*
 * Output records: a warning holds a code, a message and the affected element keys, and a row holds
 * a label, group values, a quantity with its unit, an item count and keys.
 */
using System.Collections.Generic;

namespace GalveTec.Core.Quantity {
    public sealed record QuantityWarning(string Code, string Message, IReadOnlyList<string> Keys) {
        // Bilinen uyari kodlari.
        public const string EmptyFinish = "kaplama-bos";
        public const string ZeroArea = "alan-sifir";
        public const string NoHeight = "yukseklik-yok";
        public const string NoMeasure = "olcu-yok";
        public const string BadRecipe = "tarif-hatali";
    }

    public sealed record QuantityRow(
        string Label,
        IReadOnlyList<string> GroupValues,
        double Quantity,
        string Unit,
        int ItemCount,
        IReadOnlyList<string> Keys);
}
