/*
 * Turns "BxH" text into ColumnSize values and builds the column type library from a fixed 14-size
 * catalog. BuildLibrary parses the project's existing type names, splits the catalog into a square
 * group and a rectangular group, and flags each item whose size is already present. The concrete
 * choices list holds the MaterialCatalog concretes that have a Structural definition, each
 * labelled with its name minus the first "WF_Beton ".Length characters. IsShearWall classifies a
 * section by its side ratio alone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalveTec.Contracts.Materials;
using GalveTec.Core.Materials;

namespace GalveTec.Core.Families;

/// <summary>Boyut isteminden paylaşılan kolon tipinin kütüphane adı: "60x30"</summary>
public readonly record struct ColumnSize(int B, int H)
{
    /// <summary>
    /// Parse reads this format back, so ColumnSize(30, 60) gives "30x60" and round-trips to the
    /// same value; library items match existing types through this.
    /// </summary>
    public string TypeName => $"{B}x{H}";
    public bool IsSquare => B == H;

    public static ColumnSize? Parse(string text)
    {
        // "60X30", "60×30" and " 60 x 30 " all become two trimmed parts, "60" and "30".
        var parts = text.Replace('X', 'x').Replace('×', 'x')
            .Split('x', System.StringSplitOptions.TrimEntries);
        // NumberStyles.None rejects signs, decimals and inner spaces, so "60x30.5" and "-60x30"
        // give null; "60x30x10" fails the two-part check and "0x30" fails the positive check.
        return parts.Length == 2
            && int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out var b)
            && int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out var h)
            && b > 0 && h > 0 ? new ColumnSize(b, h) : null;
    }
}

/// <summary>
/// Kolonun sınıfı, şekli değil uzun/kısa kenar oranıdır.
/// </summary>
public static class ColumnTypes
{
    /// <summary>
    /// The test is inclusive: 30x180 gives 180 ≥ 6 × 30 = 180, a shear wall; 30x135 gives 135 &lt;
    /// 180, a column.
    /// </summary>
    public const double ShearWallRatio = 6d;

    /// <summary>Uzun kenar kısa kenarın en az 6 katıysa kesit perdedir.</summary>
    public static bool IsShearWall(ColumnSize size)
        => Math.Max(size.B, size.H) >= ShearWallRatio * Math.Min(size.B, size.H);

    /// <summary>Projede kullanılan 14 kolon boyutu (cm).</summary>
    public static IReadOnlyList<ColumnSize> Catalog { get; } = new[]
    {
        new ColumnSize(30, 30),
        new ColumnSize(40, 40),
        new ColumnSize(45, 45),
        new ColumnSize(50, 50),
        new ColumnSize(60, 60),
        new ColumnSize(30, 60),
        new ColumnSize(30, 75),
        new ColumnSize(30, 85),
        new ColumnSize(30, 90),
        new ColumnSize(30, 110),
        new ColumnSize(30, 135),
        new ColumnSize(40, 60),
        new ColumnSize(40, 90),
        new ColumnSize(50, 45),
    };

    /// <summary>Kare/dikdörtgen ayrımıyla kolon tipi kütüphanesi.</summary>
    public static MaterialLibraryModel BuildLibrary(string title, IReadOnlyCollection<string> existingTypeNames)
    {
        // Names that fail Parse are dropped by OfType, and record-struct equality compares B and H
        // in order, so "30x60" matches 30x60 but not 60x30.
        var existing = existingTypeNames.Select(ColumnSize.Parse).OfType<ColumnSize>().ToHashSet();
        return new MaterialLibraryModel(
            title,
            new[]
            {
                new MaterialLibraryGroup(
                    "Kare",
                    Catalog.Where(s => s.IsSquare).Select(s => Item(s, existing)).ToArray()),
                new MaterialLibraryGroup(
                    "Dikdörtgen",
                    Catalog.Where(s => !s.IsSquare).Select(s => Item(s, existing)).ToArray()),
            },
            "Ölçüler cm (b × h). Seçilen beton o tipin varsayılanıdır; kolon "
                + "yerleştirildikten sonra her kolonda Taşıyıcı Malzeme'den "
                + "değiştirilebilir. Perdeler (uzun kenar ≥ 6 × kısa kenar) kolon "
                + "değildir; taşıyıcı duvar olarak çizilir.",
            ConcreteChoices,
            "Beton (tümü):",
            MaterialCatalog.DefaultConcrete.Name,
            "tip");
    }

    /// <summary>
    /// The type name serves as both the item id and the display name; the area is b·h/10000, so
    /// 30x60 gives 1800 / 10000 = 0.18 m². The final flag marks sizes already present in the
    /// project.
    /// </summary>
    private static MaterialLibraryItem Item(ColumnSize s, HashSet<ColumnSize> existing)
        => new MaterialLibraryItem(
            s.TypeName,
            s.TypeName,
            $"b {s.B} cm · h {s.H} cm · kesit {s.B * s.H / 10000d:0.####} m²",
            $"{FamilyName}: b = {s.B} cm, h = {s.H} cm.",
            192, 192, 192,
            true,
            existing.Contains(s));

    /// <summary>Taşıyıcı özelliği tanımlı beton tipleri.</summary>
    public static IReadOnlyList<MaterialLibraryChoice> ConcreteChoices { get; } =
        MaterialCatalog.Concretes
            .Where(m => m.Structural is not null)
            .Select(m => new MaterialLibraryChoice(m.Name, m.Name.Substring("WF_Beton ".Length)))
            .ToArray();

    /// <summary>
    /// FamilyFileName appends ".rfa" to this, giving "WF_Kolon Dikdörtgen.rfa".
    /// </summary>
    public const string FamilyName = "WF_Kolon Dikdörtgen";
    public const string FamilyFileName = FamilyName + ".rfa";
    /// <summary>
    /// Ölçü parametrelerinin aile-içi adları.
    /// </summary>
    public const string WidthParameter = "b";
    public const string DepthParameter = "h";
}
