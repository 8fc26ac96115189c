/*
 * Holds the settings that say what each quantity reads: where its values come from, how they are
 * measured, which rooms or elements qualify, what openings are subtracted and how rows are
 * grouped. QuantityRecipe is a plain init-only settings record, and QuantityRecipes supplies the
 * built-in list plus a lookup by key. A caller picks recipes from Default, or from its own list,
 * through Find, which matches on Key alone. Each key constant doubles as the Key of one Default
 * entry, so code can refer to a recipe without repeating its string.
 */
using System.Collections.Generic;
using System.Linq;

namespace GalveTec.Core.Quantity;

/// <summary>
/// Okunacak nicelikleri seçen bildirimsel DSL'in maddeleri.
///
/// Yeni bir nicelik eklemek demek burada bir giriş açmak demek.
/// </summary>
public sealed class QuantityRecipe
{
    /// <summary>
    /// Find compares Key ordinally and case-sensitively, so "kapi" finds the door recipe but "Kapi"
    /// or "kapı" does not.
    /// </summary>
    public required string Key { get; init; }
    public required string Label { get; init; }
    /// <summary>
    /// Aliases are not unique across recipes: "seramik" belongs to both ceramic entries and "boya"
    /// to both paint entries, so an alias can point to more than one recipe. Find never looks at
    /// them.
    /// </summary>
    public IReadOnlyList<string> Aliases { get; init; } = System.Array.Empty<string>();
    public string Description { get; init; } = string.Empty;

    /// <summary>
    /// Neither property has an initializer, so an entry that omits one gets the enum's default
    /// value; every Default entry sets both.
    /// </summary>
    public QuantitySource Source { get; init; }
    public QuantityMeasure Measure { get; init; }
    /// <summary>
    /// The defaults fit area recipes: "m²" with 2 decimals. Count entries override them with "adet"
    /// and 0, and Concrete with "m³" and 3.
    /// </summary>
    public string Unit { get; init; } = "m²";
    /// <summary>Satır değerlerinin ondalık hane sayısı.</summary>
    public int Decimals { get; init; } = 2;

    /// <summary>
    /// Default uses three finish setups: a list of required words (ceramic, parquet, paint,
    /// plaster), an empty list (screed, skirting, whose descriptions say every room with a written
    /// floor finish counts), and IgnoreFinish for room area. No default entry sets FinishExcludes.
    /// </summary>
    public IReadOnlyList<string> FinishContains { get; init; } = System.Array.Empty<string>();
    public IReadOnlyList<string> FinishExcludes { get; init; } = System.Array.Empty<string>();
    public bool IgnoreFinish { get; init; }

    /// <summary>
    /// In Default, Categories and MaterialContains are set only on Element-source entries, and
    /// Surface only on Room-source ones, so doors, windows and concrete keep Surface at its
    /// default.
    /// </summary>
    public IReadOnlyList<string> Categories { get; init; } = System.Array.Empty<string>();
    public IReadOnlyList<string> MaterialContains { get; init; } = System.Array.Empty<string>();
    public RoomSurface Surface { get; init; }

    /// <summary>
    /// Defaults to the shared None instance, where Doors and Windows are both false. The All
    /// instance keeps MinAreaM2 at 0.5. Applies tests AreaM2 &gt;= MinAreaM2, so under All a 0.4 m²
    /// window is not subtracted. Skirting sets MinAreaM2 to 0, so a door of any size qualifies.
    /// </summary>
    public OpeningDeduction Deduction { get; init; } = OpeningDeduction.None;

    /// <summary>
    /// Each instance gets its own default array holding only Level. Concrete is the only default
    /// entry that leaves Level out; it groups by Material and then Type.
    /// </summary>
    public IReadOnlyList<QuantityGrouping> GroupBy { get; init; } = new[] { QuantityGrouping.Level };

    /// <summary>
    /// No Default entry sets this, so it is null for every built-in recipe.
    /// </summary>
    public string? PozNo { get; init; }
}

/// <summary>
/// Okunacak nicelikleri seçen bildirimsel DSL — varsayılan maddeler.
/// </summary>
public static class QuantityRecipes
{
    /// <summary>
    /// Each value is lowercase ASCII with underscores. Pass these constants to Find instead of
    /// retyping the strings, because Find's ordinal match fails on any other spelling.
    /// </summary>
    public const string Door = "kapi";
    public const string Window = "pencere";
    public const string CeramicFloor = "seramik_doseme";
    public const string CeramicWall = "seramik_duvar";
    public const string Parquet = "parke";
    public const string Screed = "sap";
    public const string PaintWall = "boya_duvar";
    public const string PaintCeiling = "boya_tavan";
    public const string PlasterWall = "siva_duvar";
    public const string Skirting = "supurgelik";
    public const string Concrete = "beton";
    public const string RoomArea = "mahal_alani";

    /// <summary>
    /// These names are in Turkish upper case with dotted "İ". TurkishText.Upper uses tr-TR, so
    /// "seramik" becomes "SERAMİK" and matches. The same array instance is shared by both ceramic
    /// recipes, so changing it affects both.
    /// </summary>
    private static readonly string[] CeramicNames = { "SERAMİK", "FAYANS", "KARO", "GRANİT SERAMİK" };

    /// <summary>
    /// The list is built once, when the type initializes, and every caller gets the same recipe
    /// instances. Their properties are init-only, but arrays placed in them can still be modified.
    /// </summary>
    public static IReadOnlyList<QuantityRecipe> Default { get; } = new[]
    {
        new QuantityRecipe
        {
            // Count recipes use Decimals 0 and group by Level and then Type, so each row counts
            // the doors of one type on one level.
            Key = Door, Label = "Kapı", Aliases = new[] { "kapı", "kapi" },
            Description = "Kapı adedi; aile/tip ve ölçüye göre kırılır.",
            Source = QuantitySource.Element, Measure = QuantityMeasure.Count,
            Categories = new[] { "doors" },
            GroupBy = new[] { QuantityGrouping.Level, QuantityGrouping.Type },
            Unit = "adet", Decimals = 0,
        },
        new QuantityRecipe
        {
            Key = Window, Label = "Pencere", Aliases = new[] { "pencere", "cam" },
            Description = "Pencere adedi; aile/tip ve ölçüye göre kırılır.",
            Source = QuantitySource.Element, Measure = QuantityMeasure.Count,
            Categories = new[] { "windows" },
            GroupBy = new[] { QuantityGrouping.Level, QuantityGrouping.Type },
            Unit = "adet", Decimals = 0,
        },
        new QuantityRecipe
        {
            Key = CeramicFloor, Label = "Seramik döşeme kaplaması", Aliases = new[] { "seramik", "fayans", "karo" },
            Description = "Döşeme kaplaması seramik olan mahallerin alanı.",
            Source = QuantitySource.Room, Measure = QuantityMeasure.Area, Surface = RoomSurface.Floor,
            FinishContains = CeramicNames,
            GroupBy = new[] { QuantityGrouping.Level, QuantityGrouping.Room },
            Unit = "m²",
        },
        new QuantityRecipe
        {
            Key = CeramicWall, Label = "Seramik duvar kaplaması", Aliases = new[] { "seramik", "fayans", "karo" },
            Description = "Duvar kaplaması seramik olan mahallerde çevre × kaplama yüksekliği; 0,5 m²'den büyük kapı ve pencere açıklıkları düşülür.",
            Source = QuantitySource.Room, Measure = QuantityMeasure.Area, Surface = RoomSurface.Wall,
            FinishContains = CeramicNames, Deduction = OpeningDeduction.All,
            GroupBy = new[] { QuantityGrouping.Level, QuantityGrouping.Room },
            Unit = "m²",
        },
        new QuantityRecipe
        {
            Key = Parquet, Label = "Parke kaplama", Aliases = new[] { "parke", "laminat" },
            Description = "Döşeme kaplaması parke/laminat olan mahallerin alanı.",
            Source = QuantitySource.Room, Measure = QuantityMeasure.Area, Surface = RoomSurface.Floor,
            FinishContains = new[] { "PARKE", "LAMİNAT" },
            GroupBy = new[] { QuantityGrouping.Level, QuantityGrouping.Room },
            Unit = "m²",
        },
        new QuantityRecipe
        {
            Key = Screed, Label = "Şap", Aliases = new[] { "şap", "sap" },
            Description = "Şap her döşeme kaplamasının altına gider: kaplaması yazılmış bütün mahaller sayılır, kaplama türüne bakılmaz. Kaplaması boş mahaller (şaft, asansör) kendiliğinden dışarıda kalır.",
            Source = QuantitySource.Room, Measure = QuantityMeasure.Area, Surface = RoomSurface.Floor,
            GroupBy = new[] { QuantityGrouping.Level },
            Unit = "m²",
        },
        new QuantityRecipe
        {
            Key = PaintWall, Label = "Duvar boyası", Aliases = new[] { "boya" },
            Description = "Duvar kaplaması boya olan mahallerde çevre × kaplama yüksekliği; açıklıklar düşülür.",
            Source = QuantitySource.Room, Measure = QuantityMeasure.Area, Surface = RoomSurface.Wall,
            FinishContains = new[] { "BOYA" }, Deduction = OpeningDeduction.All,
            GroupBy = new[] { QuantityGrouping.Level, QuantityGrouping.Room },
            Unit = "m²",
        },
        new QuantityRecipe
        {
            Key = PaintCeiling, Label = "Tavan boyası", Aliases = new[] { "boya" },
            Description = "Tavan kaplaması boya olan mahallerin alanı.",
            Source = QuantitySource.Room, Measure = QuantityMeasure.Area, Surface = RoomSurface.Ceiling,
            FinishContains = new[] { "BOYA" },
            GroupBy = new[] { QuantityGrouping.Level, QuantityGrouping.Room },
            Unit = "m²",
        },
        new QuantityRecipe
        {
            Key = PlasterWall, Label = "Duvar sıvası", Aliases = new[] { "sıva", "siva" },
            Description = "Duvar kaplaması sıva olan mahallerde çevre × kaplama yüksekliği; açıklıklar düşülür.",
            Source = QuantitySource.Room, Measure = QuantityMeasure.Area, Surface = RoomSurface.Wall,
            FinishContains = new[] { "SIVA" }, Deduction = OpeningDeduction.All,
            GroupBy = new[] { QuantityGrouping.Level, QuantityGrouping.Room },
            Unit = "m²",
        },
        new QuantityRecipe
        {
            Key = Skirting, Label = "Süpürgelik", Aliases = new[] { "süpürgelik", "supurgelik" },
            Description = "Mahal çevresinden kapı genişlikleri düşülür. Döşeme kaplaması yazılmış bütün mahaller sayılır.",
            Source = QuantitySource.Room, Measure = QuantityMeasure.Length, Surface = RoomSurface.Floor,
            Deduction = new OpeningDeduction { Doors = true, MinAreaM2 = 0 },
            GroupBy = new[] { QuantityGrouping.Level, QuantityGrouping.Room },
            Unit = "m",
        },
        new QuantityRecipe
        {
            Key = Concrete, Label = "Beton", Aliases = new[] { "beton", "betonarme" },
            Description = "Statik elemanlardaki beton hacmi, malzemeden okunur; beton sınıfına göre kırılır.",
            Source = QuantitySource.Element, Measure = QuantityMeasure.Volume,
            Categories = new[]
            {
                "structural_columns", "structural_framing", "structural_foundation",
                "floors", "walls"
            },
            MaterialContains = new[] { "BETON", "CONCRETE" },
            GroupBy = new[] { QuantityGrouping.Material, QuantityGrouping.Type },
            Unit = "m³", Decimals = 3,
        },
        new QuantityRecipe
        {
            Key = RoomArea, Label = "Mahal alanı", Aliases = new[] { "mahal", "oda", "alan" },
            Description = "Mahallerin net alanı; kaplamaya bakılmaz.",
            Source = QuantitySource.Room, Measure = QuantityMeasure.Area, Surface = RoomSurface.Floor,
            IgnoreFinish = true,
            GroupBy = new[] { QuantityGrouping.Level, QuantityGrouping.Room },
            Unit = "m²",
        },
    };

    /// <summary>
    /// Returns the first entry whose Key matches and null when none does. Duplicate keys in a
    /// caller's list therefore resolve to the earliest entry, and a null key returns null because
    /// it equals no entry's Key.
    /// </summary>
    public static QuantityRecipe? Find(IReadOnlyList<QuantityRecipe> recipes, string key) =>
        recipes.FirstOrDefault(r => string.Equals(r.Key, key, System.StringComparison.Ordinal));
}
