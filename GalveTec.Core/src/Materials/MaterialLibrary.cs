using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalveTec.Contracts.Localization;
using GalveTec.Contracts.Materials;

namespace GalveTec.Core.Materials;

/// <summary>
/// Komutsuz materyal kataloğu görünümünün standardı. Hangi ürün olursa olsun
/// kullanıcı sözlüğündekiyle aynı hiyerarşiyi, aynı mevcutluk belirtecini ve aynı
/// kesiniz/kesmez ayrımını görür — ayrı ayrı birleştirmek istenmez.
/// </summary>
public static class MaterialLibrary
{
    private static readonly CultureInfo Turkish = CultureInfo.GetCultureInfo("tr-TR");

    /// <summary>
    /// Kataloğun tamamını gruplayıp ürünün mevcut materyal adlarıyla
    /// işaretleyerek görünüm sözleşmesine çevirir. <paramref name="existingMaterialNames"/>
    /// ürün tarafından verilir.
    /// </summary>
    public static MaterialLibraryModel Build(
        string title,
        IReadOnlyCollection<string> existingMaterialNames,
        IReadOnlyList<MaterialDefinition>? catalog = null)
    {
        // Project names match catalog names ignoring case, so "Concrete" and "concrete" both count
        // as present; duplicate names collapse into one entry.
        var existing = new HashSet<string>(existingMaterialNames, StringComparer.OrdinalIgnoreCase);
        var source = catalog ?? MaterialCatalog.All;

        // Groups appear in the order their first material appears in the catalog, and items keep
        // catalog order within each group.
        var groups = source
            .GroupBy(m => m.Group)
            .Select(g =>
            {
                return new MaterialLibraryGroup(g.Key.Title, g.Select(m => ToItem(m, existing.Contains(m.Name))).ToList().AsReadOnly());
            })
            .ToList();

        return new MaterialLibraryModel(title, groups);
    }

    /// <summary>
    /// Ürünün kataloğa bağladığı anahtarları <see cref="MaterialDefinition"/>'a
    /// çözer. Bilinmeyen anahtar sessizce atlanır.
    /// </summary>
    public static IReadOnlyList<MaterialDefinition> Resolve(IEnumerable<string> keys)
    {
        // Find results that are not a MaterialDefinition (unknown keys) are dropped by OfType, so
        // the result can be shorter than the key list.
        return keys.Select(MaterialCatalog.Find).OfType<MaterialDefinition>().ToList().AsReadOnly();
    }

    private static MaterialLibraryItem ToItem(MaterialDefinition m, bool inProject) => new(
        Key: m.Name,
        Label: m.Name.StartsWith("WF_", StringComparison.Ordinal) ? m.Name.Substring(3) : m.Name,
        Details: Details(m),
        Source: m.Source,
        R: m.Shading.R,
        G: m.Shading.G,
        B: m.Shading.B,
        HasCutPattern: m.Cut != CutFill.None,
        InProject: inProject);

    /// <summary>
    /// Satır üstündeki tek satırlık özet: yoğunluk/iletkenlik/öz ısı ve, yapısal
    /// malzemede, mekanik değerler.
    /// </summary>
    public static string Details(MaterialDefinition m)
    {
        var parts = new List<string>();
        if (m.Thermal.Density is { } density)
            parts.Add($"ρ {Number(density)} kg/m³");
        if (m.Thermal.Conductivity is { } conductivity)
            parts.Add($"λ {Number(conductivity)} W/mK");
        if (m.Thermal.SpecificHeat is { } specific)
            parts.Add($"c {Number(specific)} J/kgK");

        if (m.Structural is { } structural)
        {
            parts.Add($"E {Number(structural.YoungModulus)} MPa");
            if (structural.Strength is { } strength)
                parts.Add(structural.Kind == StructuralKind.Concrete
                    ? $"fck {Number(strength)}"
                    : $"fy {Number(strength)}");
        }

        // With no thermal or structural values the summary is an empty string.
        return string.Join(" · ", parts);
    }

    /// <summary>
    /// Values of 1000 and up lose their fraction and get Turkish thousands grouping (2400 →
    /// "2.400"); smaller ones keep up to three decimals with a comma (0.035 → "0,035").
    /// </summary>
    private static string Number(double value) =>
        value >= 1000 ? value.ToString("#,0", Turkish) : value.ToString("0.###", Turkish);
}
