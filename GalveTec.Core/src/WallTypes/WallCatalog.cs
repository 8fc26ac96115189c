/*
 * Builds a fixed list of 50 wall type definitions once, in the static constructor, from WF_
 * materials found in MaterialCatalog. Helpers turn centimetre layer thicknesses into millimetres
 * and compose names that include the thicknesses. Find looks up a type by name ignoring case, and
 * BuildLibrary groups the list for a catalog screen and marks names already in the project. A
 * material missing from MaterialCatalog throws inside the static constructor, so the first use of
 * the class fails with TypeInitializationException and every later use fails as well.
 */
using System.Globalization;
using GalveTec.Contracts.Materials;
using GalveTec.Core.Materials;

namespace GalveTec.Core.WallTypes;

/// <summary>
/// Standart duvar tipleri: WF_ malzemelerinden katmanlı, sıvalı iç duvarlar, mantolamalı dış duvarlar
/// ve betonarme perdeler.
/// </summary>
public static class WallCatalog
{
    /// <summary>Standart sıva kalınlığı (cm).</summary>
    public const double PlasterCm = 3.0;

    /// <summary>
    /// Each grade is paired with every shear wall thickness and must have a case in GradeName, or
    /// initialization throws.
    /// </summary>
    private static readonly string[] Grades = { "25", "30", "35", "40" };

    /// <summary>
    /// Names are given without the WF_ prefix; an unknown material throws rather than yielding a
    /// layer with no material.
    /// </summary>
    private static MaterialDefinition Mat(string name) =>
        MaterialCatalog.Find("WF_" + name)
        ?? throw new InvalidOperationException("Duvar kataloğu bilinmeyen malzemeye bağlı: " + name);

    /// <summary>
    /// Thickness is stored in millimetres: the 3 cm plaster becomes a 30 mm Finish layer.
    /// </summary>
    private static WallLayerDefinition Finish(string material, double cm) => new(Mat(material), cm * 10, WallLayerRole.Finish);
    private static WallLayerDefinition Core(string material, double cm) => new(Mat(material), cm * 10, WallLayerRole.Core);
    /// <summary>
    /// Invariant 0.# keeps a dot and drops a zero fraction: 8.5 stays 8.5 and 10.0 becomes 10, so
    /// the 8.5 cm brick type is named WF_Tuğla 8.5 - Sıva 3+3.
    /// </summary>
    private static string Thickness(double cm) => cm.ToString("0.#", CultureInfo.InvariantCulture);

    /// <summary>Kireç-çimento sıva, 3 cm.</summary>
    private static WallLayerDefinition Plaster() => Finish("Sıva Kireç-Çimento", PlasterCm);

    /// <summary>Sıvalı tek çekirdek tipi: sıva 3 + çekirdek + sıva 3 — toplam çekirdek+6.</summary>
    private static WallTypeDefinition Plastered(string group, string label, string material, double cm) =>
        new(group, "WF_" + label + " " + Thickness(cm) + " - Sıva " + Thickness(PlasterCm) + "+" + Thickness(PlasterCm),
            new[] { Plaster(), Core(material, cm), Plaster() }, WallUse.Interior);

    /// <summary>Mantolamalı dış duvar: dış sıva 1cm + EPS + çekirdek + iç sıva 3cm.</summary>
    private static WallTypeDefinition Insulated(string label, string material, double cm, double eps) =>
        new("Dış Duvar", "WF_" + label + " " + Thickness(cm) + " - Mantolama EPS " + Thickness(eps),
            new[] { Finish("Sıva Dış Cephe Mineral", 1), Finish("Yalıtım EPS", eps), Core(material, cm), Plaster() },
            WallUse.Exterior);

    /// <summary>Betonarme perde — yalnız beton; bodrum perdesi ayrı grupta.</summary>
    private static WallTypeDefinition ShearWall(double cm, string grade, bool basement) =>
        new(basement ? "Bodrum Perdesi" : "Perde",
            "WF_" + (basement ? "Bodrum Perde" : "Perde") + " " + Thickness(cm) + " C" + grade,
            new[] { Core(GradeName(grade), cm) },
            basement ? WallUse.BasementRetaining : WallUse.ShearWall, true);

    /// <summary>
    /// Maps a grade key to its concrete material name, for example 30 to Beton C30/37.
    /// </summary>
    private static string GradeName(string grade) => grade switch
    {
        "25" => "Beton C25/30", "30" => "Beton C30/37", "35" => "Beton C35/45", "40" => "Beton C40/50",
        _ => throw new ArgumentOutOfRangeException(nameof(grade), grade, null)
    };

    /// <summary>Adlandırılmış standart iç duvar tipleri — sıva 3+3.</summary>
    public static IReadOnlyList<WallTypeDefinition> Nominal { get; }

    /// <summary>Tüm duvar tipleri: standart tipler, malzemeye göre çeşitli kalınlıklar, mantolamalı dış duvarlar ve perdeler.</summary>
    public static IReadOnlyList<WallTypeDefinition> All { get; }

    /// <summary>
    /// A linear scan that returns the first case-insensitive name match, or null.
    /// </summary>
    public static WallTypeDefinition? Find(string name) =>
        All.FirstOrDefault(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>Katalog ekranına verilen yapı: gruba göre duvar tipleri, çekirdek malzemesinin rengi ve projede olup olmadığı.</summary>
    public static MaterialLibraryModel BuildLibrary(string title, IReadOnlyCollection<string> existingTypeNames)
    {
        // Uses the same case-insensitive comparison as Find. GroupBy keeps groups in the order
        // their first type appears in All, so the screen lists groups in construction order.
        var existing = new HashSet<string>(existingTypeNames, StringComparer.OrdinalIgnoreCase);
        return new MaterialLibraryModel(
            title,
            All.GroupBy(w => w.Group)
                .Select(g => new MaterialLibraryGroup(
                    g.Key,
                    g.Select(w =>
                        {
                            // Colour and cut flag come from the first Core layer; every type here
                            // has one, and for the sound-insulated wall that layer is the brick,
                            // not the Taşyünü. The display name drops the WF_ prefix that every
                            // name here starts with.
                            var core = w.Layers.First(l => l.Role == WallLayerRole.Core).Material;
                            return new MaterialLibraryItem(
                                w.Name,
                                w.Name.Substring("WF_".Length),
                                "çekirdek " + WallTypeDefinition.Cm(w.CoreThicknessMm) + " · toplam " + WallTypeDefinition.Cm(w.TotalThicknessMm) + " cm · " + w.LayerSummary,
                                w.Construction ?? (w.Structural
                                    ? "Perde: yalnız beton. Örnekte Taşıyıcı işaretleyip Structural Usage = Shear seçin. Sıva mahalden sayılır, yalıtım ayrı mimari duvardır."
                                    : "Sıva katmanı çizim ve mahal sınırı içindir; iç sıva metrajda mahalden sayılır."),
                                core.Shading.R, core.Shading.G, core.Shading.B,
                                core.Cut != default,
                                existing.Contains(w.Name));
                        })
                        .ToList()))
                .ToList(),
            "Duvar tipleri GalveTec malzemeleriyle kurulur; eksik malzeme taramasıyla birlikte gelir. Kalınlıklar cm, * çekirdek. Projede olan tip seçilirse katman yapısı yenilenir.");
    }

    static WallCatalog()
    {
        // Nominal must be set first because the list below starts with it; the sound wall's core
        // is four layers, 8.5 + 4 + 4 + 8.5 = 25 cm.
        Nominal = new[]
        {
            new WallTypeDefinition("İç Duvar", "WF_Duvar 10 (Tuğla 13.5) - Sıva 3+3", new[]
            {
                Plaster(),
                Core("Kagir Tuğla Yatay Delikli", 10),
                Plaster(),
            }, WallUse.Interior, false,
                "Yatay delikli tuğla 13,5 cm; çizimde çekirdek 10 cm (piyasa usulü), sıva 3+3 cm."),
            new WallTypeDefinition("İç Duvar", "WF_Duvar 25 Ses Yalıtımlı - Sıva 3+3", new[]
            {
                Plaster(),
                Core("Kagir Tuğla Yatay Delikli", 8.5), Core("Yalıtım Taşyünü", 4), Core("Yalıtım Taşyünü", 4), Core("Kagir Tuğla Yatay Delikli", 8.5),
                Plaster(),
            }, WallUse.Interior, false,
                "Daireler arası: tuğla 8,5 + ses yalıtım levhası 4 + 4 + tuğla 8,5; sıva 3+3 cm."),
        };

        var types = new List<WallTypeDefinition>();
        types.AddRange(Nominal);

        // Tuğla — sıvalı 8,5, 13,5, 19 cm; gazbeton — 10, 15, 20 cm; bims — 10, 15, 20 cm + sıva 3+3
        types.Add(Plastered("Tuğla", "Tuğla", "Kagir Tuğla Yatay Delikli", 8.5));
        // The same Plastered helper is used for each material, giving three Tuğla, three Gazbeton
        // and three Bims types, each a core plus 3 + 3 cm plaster.
        types.Add(Plastered("Tuğla", "Tuğla", "Kagir Tuğla Yatay Delikli", 13.5));
        types.Add(Plastered("Tuğla", "Tuğla", "Kagir Tuğla Yatay Delikli", 19));
        types.Add(Plastered("Gazbeton", "Gazbeton", "Kagir Gazbeton G3/05", 10));
        types.Add(Plastered("Gazbeton", "Gazbeton", "Kagir Gazbeton G3/05", 15));
        types.Add(Plastered("Gazbeton", "Gazbeton", "Kagir Gazbeton G3/05", 20));
        types.Add(Plastered("Bims", "Bims", "Kagir Bims Blok", 10));
        types.Add(Plastered("Bims", "Bims", "Kagir Bims Blok", 15));
        types.Add(Plastered("Bims", "Bims", "Kagir Bims Blok", 20));

        // Mantolamalı dış duvarlar
        types.Add(Insulated("Tuğla", "Kagir Tuğla Yatay Delikli", 19, 5));
        // Traced for this type: 1 outer plaster + 5 EPS + 20 core + 3 inner plaster = 29 cm, named
        // WF_Gazbeton 20 - Mantolama EPS 5.
        types.Add(Insulated("Gazbeton", "Kagir Gazbeton G3/05", 20, 5));

        // Gazbeton + dış sıva tipi
        types.Add(new WallTypeDefinition("Dış Duvar", "WF_Gazbeton 25 - Dış Sıva 3", new[]
        {
            Finish("Sıva Kireç-Çimento", 3),
            Core("Kagir Gazbeton G3/05", 25),
            Plaster(),
        }, WallUse.Exterior));

        // Betonarme perdeler — tüm kalınlık × tüm beton kalitesi
        types.AddRange(new[] { 20.0, 25, 30, 35, 40 }.SelectMany(cm => Grades.Select(g => ShearWall(cm, g, false))));
        // Shear walls give 5 × 4 = 20 types; basement walls start at 25 cm and give 4 × 4 = 16,
        // named like WF_Bodrum Perde 25 C30 in group Bodrum Perdesi.
        types.AddRange(new[] { 25.0, 30, 35, 40 }.SelectMany(cm => Grades.Select(g => ShearWall(cm, g, true))));

        // All holds 2 nominal, 9 plastered, 3 exterior and 36 concrete types, 50 in total.
        All = types;
    }
}
