/*
 * Computes a quantity takeoff from a model of rooms and elements, one section per recipe key in
 * the query. Run looks each key up in the recipe catalog and sends it down a room path or an
 * element path, depending on the recipe's source. Both paths filter items by level and unit scope,
 * turn each item into a quantity and a list of group labels, and add it to buckets keyed by those
 * labels. Build then sorts, rounds and totals the buckets into rows. Every recipe run gets its own
 * buckets and warning collector, so sections share no state. Items whose measure can't be read are
 * collected per warning code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GalveTec.Core.Quantity;

// QuantityEngine — metraj motoru.
// Statik fonksiyon: model mahal ve elemanları verir, reçeteler metrajı üretir.
// Ölçüsü okunamayan kalem sessizce düşmez, uyarı olarak raporlanır.
public static class QuantityEngine
{
    /// <summary>
    /// Modeli, istenen reçetelerle metrajlar.
    /// </summary>
    /// <param name="model">Metrajlanacak mahal ve elemanlar.</param>
    /// <param name="query">Hangi reçetelerin, hangi kapsam ve gruplamayla metrajlanacağı.</param>
    /// <param name="recipes">Reçete kataloğu.</param>
    public static QuantityResult Run(
        QuantityModel model,
        QuantityQuery query,
        IReadOnlyList<QuantityRecipe> recipes)
    {
        var sections = new List<QuantitySection>();
        foreach (var key in query.RecipeKeys)
        {
            // The first ordinal match wins if the catalog repeats a key. An unknown key yields no
            // section and no warning. A key listed twice in the query produces two sections.
            var recipe = recipes.FirstOrDefault(r => string.Equals(r.Key, key, StringComparison.Ordinal));
            if (recipe == null) continue;
            sections.Add(recipe.Source == QuantitySource.Room
                ? RunRoomRecipe(model, query, recipe)
                : RunElementRecipe(model, query, recipe));
        }

        // The scope label only describes the query's level and unit filter; it is not derived from
        // the results.
        return new QuantityResult(sections, ScopeLabel(query));
    }

    // ─── Mahal reçeteleri (boya, kaplama) ────────────────────────────────────

    private static QuantitySection RunRoomRecipe(QuantityModel model, QuantityQuery query, QuantityRecipe recipe)
    {
        var buckets = new Dictionary<string, Bucket>(StringComparer.Ordinal);
        var warnings = new WarningCollector();
        // A non-null query grouping replaces the recipe's grouping entirely rather than merging
        // with it.
        var groupBy = query.GroupBy ?? recipe.GroupBy;

        // Without a surface, nothing can be measured, so the section comes back with no rows, a
        // zero total and this one warning.
        if (recipe.Surface == RoomSurface.Unspecified)
        {
            warnings.Add("tarif-hatali", recipe.Label + ": tarif hangi yüzeyi metrajladığını söylemiyor.", null);
            return Build(recipe, buckets, warnings, model);
        }

        foreach (var room in model.Rooms)
        {
            if (!InScope(query, room.LevelName, room.UnitKey)) continue;

            var finish = room.FinishOf(recipe.Surface);

            // With IgnoreFinish set, an empty finish is accepted and none of the include or
            // exclude lists apply.
            if (!recipe.IgnoreFinish)
            {
                if (string.IsNullOrWhiteSpace(finish))
                {
                    // Sessizce düşmek = eksik metraj; uyarı olarak raporlanır.
                    warnings.Add("kaplama-bos", RoomLabel(room), room.Key);
                    continue;
                }

                // Exclusions are checked first, so a finish matching both lists is dropped. An
                // empty FinishContains admits every finish that isn't excluded.
                if (TurkishText.ContainsAny(finish, recipe.FinishExcludes)) continue;
                if (recipe.FinishContains.Count > 0 && !TurkishText.ContainsAny(finish, recipe.FinishContains)) continue;
            }

            // This check runs for every measure, even wall area and length, which are computed
            // from perimeter rather than AreaM2.
            if (room.AreaM2 <= 0)
            {
                warnings.Add("alan-sifir", RoomLabel(room), room.Key);
                continue;
            }

            var quantity = RoomQuantity(room, recipe, warnings);
            // A null quantity means RoomQuantity has already recorded the reason as a warning.
            if (quantity is null) continue;

            var labels = groupBy.Select(g => RoomGroupValue(room, finish, g)).ToList();
            Accumulate(buckets, labels, LevelIndex(model, room.LevelName), quantity.Value, room.Key);
        }

        return Build(recipe, buckets, warnings, model);
    }

    private static double? RoomQuantity(QuantityRoom room, QuantityRecipe recipe, WarningCollector warnings)
    {
        switch (recipe.Measure)
        {
            case QuantityMeasure.Count:
                return 1d;

            // Floor and ceiling area is the room's own area, with no opening deductions.
            case QuantityMeasure.Area when recipe.Surface is RoomSurface.Floor or RoomSurface.Ceiling:
                return room.AreaM2;

            case QuantityMeasure.Area when recipe.Surface is RoomSurface.Wall:
                if (room.FinishHeightMm <= 0)
                {
                    warnings.Add("yukseklik-yok", RoomLabel(room), room.Key);
                    return null;
                }
                // For example, a 18000 mm perimeter at a 2700 mm finish height gives 18 × 2.7 =
                // 48.6 m². A 2.1 m² opening that the deduction rule accepts leaves 46.5 m². The
                // result is clamped at zero.
                var gross = room.PerimeterMm / 1000d * (room.FinishHeightMm / 1000d);
                var deducted = room.Openings.Where(recipe.Deduction.Applies).Sum(o => o.AreaM2);
                return Math.Max(0d, gross - deducted);

            // Only windows are deducted here, by width. For example, an 18000 mm perimeter with
            // one 1200 mm window gives 16.8 m. This case applies whatever the recipe's surface is.
            case QuantityMeasure.Length:
                var perimeter = room.PerimeterMm / 1000d;
                var openingWidth = room.Openings
                    .Where(o => o.Kind == OpeningKind.Window && recipe.Deduction.Applies(o))
                    .Sum(o => o.WidthMm / 1000d);
                return Math.Max(0d, perimeter - openingWidth);

            // This fires once per room, but the collector keeps labels unique, so the report shows
            // the message once.
            default:
                warnings.Add("tarif-hatali",
                    recipe.Label + ": mahalden " + recipe.Measure + " ölçüsü alınamaz.", null);
                return null;
        }
    }

    /// <summary>
    /// Type and Material both yield the upper-cased finish, so for rooms the two groupings give the
    /// same label. An unknown grouping gives an empty string, which Build leaves out of the row
    /// label but keeps in GroupValues.
    /// </summary>
    private static string RoomGroupValue(QuantityRoom room, string finish, QuantityGrouping grouping) => grouping switch
    {
        QuantityGrouping.Level => Fallback(room.LevelName, "Kat belirsiz"),
        QuantityGrouping.Unit => Fallback(room.UnitKey, "Ortak alan"),
        QuantityGrouping.Room => RoomLabel(room),
        QuantityGrouping.Type => TurkishText.Upper(finish),
        QuantityGrouping.Material => TurkishText.Upper(finish),
        _ => string.Empty,
    };

    /// <summary>
    /// For example, name "Salon" with number "101" gives "Salon (101)". A blank name falls back to
    /// "Adsız mahal".
    /// </summary>
    private static string RoomLabel(QuantityRoom room)
    {
        if (!string.IsNullOrWhiteSpace(room.Number))
        {
            return Fallback(room.Name, "Adsız mahal") + " (" + room.Number + ")";
        }
        return Fallback(room.Name, "Adsız mahal");
    }

    // ─── Eleman reçeteleri (beton imalatları) ────────────────────────────────

    private static QuantitySection RunElementRecipe(QuantityModel model, QuantityQuery query, QuantityRecipe recipe)
    {
        var buckets = new Dictionary<string, Bucket>(StringComparer.Ordinal);
        var warnings = new WarningCollector();
        var groupBy = query.GroupBy ?? recipe.GroupBy;

        foreach (var element in model.Elements)
        {
            if (!InScope(query, element.LevelName, element.UnitKey)) continue;

            // Reçete belli tür(ler)i hedefliyorsa geri kalanını uyarısız düşür:
            // perde betonu için bütün duvarlar "ölçüsü okunamadı" yazmamalı.
            if (recipe.Categories.Count > 0 && !recipe.Categories.Any(c => string.Equals(c, element.CategoryKey, StringComparison.Ordinal)))
            {
                continue;
            }

            var materials = MatchingMaterials(element, recipe);
            // When a material filter is set and no material matches, the element is skipped
            // without a warning.
            if (recipe.MaterialContains.Count > 0 && materials.Count == 0) continue;

            // Hacim/alan malzemeye göre gruplanıyorsa her malzeme kendi satırına yazılır.
            if (recipe.Measure is QuantityMeasure.Area or QuantityMeasure.Volume
                && groupBy.Contains(QuantityGrouping.Material)
                && materials.Count > 0)
            {
                var anyMaterial = false;
                foreach (var material in materials)
                {
                    var perMaterial = recipe.Measure == QuantityMeasure.Volume
                        ? material.VolumeM3
                        : material.AreaM2;
                    if (perMaterial <= 0) continue;
                    anyMaterial = true;

                    var labelsByMaterial = groupBy.Select(g => ElementGroupValue(element, material.Name, g)).ToList();
                    Accumulate(buckets, labelsByMaterial, LevelIndex(model, element.LevelName), perMaterial, element.Key);
                }
                // If no material had a positive value, the element falls through to the
                // whole-element measure below, which then uses the element's own value.
                if (anyMaterial) continue;
            }

            var quantity = ElementQuantity(element, recipe, materials);
            // Count always gives 1, so this warning only comes from length, volume or area values
            // that are missing or not positive.
            if (quantity is null or <= 0)
            {
                warnings.Add("olcu-yok", ElementLabel(element), element.Key);
                continue;
            }

            // With exactly one matched material, its name becomes the material label. Otherwise
            // the label is empty and groups as "Malzemesiz".
            var labels = groupBy.Select(g => ElementGroupValue(element, MaterialLabel(materials), g)).ToList();
            Accumulate(buckets, labels, LevelIndex(model, element.LevelName), quantity.Value, element.Key);
        }

        return Build(recipe, buckets, warnings, model);
    }

    private static IReadOnlyList<ElementMaterial> MatchingMaterials(QuantityElement element, QuantityRecipe recipe)
    {
        if (recipe.MaterialContains.Count == 0) return element.Materials;

        // A material matches when either its name or its material class contains any of the
        // recipe's terms.
        return element.Materials
            .Where(m => TurkishText.ContainsAny(m.Name, recipe.MaterialContains)
                     || TurkishText.ContainsAny(m.MaterialClass, recipe.MaterialContains))
            .ToList();
    }

    /// <summary>
    /// Length is converted from mm to m and is null unless positive. Volume and area prefer the
    /// summed material values when that sum is positive, and otherwise fall back to the element's
    /// value. That value may itself be zero, which triggers the "olcu-yok" warning.
    /// </summary>
    private static double? ElementQuantity(
        QuantityElement element,
        QuantityRecipe recipe,
        IReadOnlyList<ElementMaterial> materials) => recipe.Measure switch
    {
        QuantityMeasure.Count => 1d,
        QuantityMeasure.Length => element.LengthMm is > 0 ? element.LengthMm / 1000d : null,

        // Malzemeden okunduysa onu; okunamadıysa elemanın kendi değeri.
        QuantityMeasure.Volume => materials.Sum(m => m.VolumeM3) is > 0 and var materialVolume ? materialVolume : element.VolumeM3,
        QuantityMeasure.Area => materials.Sum(m => m.AreaM2) is > 0 and var materialArea ? materialArea : element.AreaM2,
        _ => null,
    };

    /// <summary>
    /// Elements have no room, so Room grouping puts them all under the same dash value.
    /// </summary>
    private static string ElementGroupValue(QuantityElement element, string materialName, QuantityGrouping grouping)
        => grouping switch
        {
            QuantityGrouping.Level => Fallback(element.LevelName, "Kat belirsiz"),
            QuantityGrouping.Unit => Fallback(element.UnitKey, "Ortak alan"),
            QuantityGrouping.Type => ElementLabel(element),
            QuantityGrouping.Material => Fallback(materialName, "Malzemesiz"),
            QuantityGrouping.Room => "—",
            _ => string.Empty,
        };

    private static string ElementLabel(QuantityElement element)
    {
        // The name is the type name, else the family name, else "Tipsiz", and a non-empty size
        // label is appended after a space.
        var name = Fallback(element.TypeName, Fallback(element.FamilyName, "Tipsiz"));
        var size = element.SizeLabel;
        return size.Length > 0 ? name + " " + size : name;
    }

    private static string MaterialLabel(IReadOnlyList<ElementMaterial> materials)
        => materials.Count == 1 ? materials[0].Name : string.Empty;

    // ─── Bucket + kapsam + uyarılar ──────────────────────────────────────────

    private static bool InScope(QuantityQuery query, string levelName, string unitKey)
    {
        // A blank level or unit in the query means no restriction on that axis.
        if (!string.IsNullOrWhiteSpace(query.LevelName) && !TurkishText.Equals(levelName, query.LevelName)) return false;
        if (!string.IsNullOrWhiteSpace(query.UnitKey) && !TurkishText.Equals(unitKey, query.UnitKey)) return false;
        return true;
    }

    /// <summary>
    /// Levels not found in the model's list get int.MaxValue, so their rows sort after every known
    /// level.
    /// </summary>
    private static int LevelIndex(QuantityModel model, string levelName)
    {
        for (var i = 0; i < model.LevelNames.Count; i++)
        {
            if (TurkishText.Equals(model.LevelNames[i], levelName)) return i;
        }
        return int.MaxValue;
    }

    private static void Accumulate(
        Dictionary<string, Bucket> buckets, List<string> labels, int levelIndex, double quantity, string key)
    {
        // Items with identical label lists share a bucket. The first item to create it fixes its
        // LevelIndex, even if later items in that bucket sit on other levels.
        var composite = string.Join('\u001F', labels);
        if (!buckets.TryGetValue(composite, out var bucket))
        {
            bucket = new Bucket { Labels = labels, LevelIndex = levelIndex };
            buckets[composite] = bucket;
        }

        bucket.Quantity += quantity;
        // The quantity is added on every call, but ItemCount grows only for a new key. So two
        // same-named materials of one element add both amounts yet count the element once.
        if (bucket.Keys.Add(key)) bucket.ItemCount++;   // aynı kalem bir satırda iki kez sayılmasın
    }

    private static QuantitySection Build(
        QuantityRecipe recipe, Dictionary<string, Bucket> buckets, WarningCollector warnings, QuantityModel model)
    {
        // Rows are ordered by level position, then by their joined labels using case-sensitive
        // Turkish culture comparison.
        var rows = buckets.Values
            .OrderBy(b => b.LevelIndex)
            .ThenBy(b => string.Join(" · ", b.Labels), StringComparer.Create(new CultureInfo("tr-TR"), false))
            .Select(b => new QuantityRow(
                Label: string.Join(" · ", b.Labels.Where(l => l.Length > 0)),
                GroupValues: b.Labels,
                Quantity: Math.Round(b.Quantity, recipe.Decimals, MidpointRounding.AwayFromZero),
                Unit: recipe.Unit,
                ItemCount: b.ItemCount,
                Keys: b.Keys.ToList()))
            .ToList();

        // The total sums the already rounded row values, so it matches the printed rows. With 1
        // decimal, two rows of 0.25 each show 0.3, giving 0.6 rather than a rounded raw 0.5.
        var total = Math.Round(rows.Sum(r => r.Quantity), recipe.Decimals, MidpointRounding.AwayFromZero);

        return new QuantitySection(
            recipe.Key, recipe.Label, recipe.Unit, recipe.PozNo, rows, total, warnings.Build());
    }

    private static string ScopeLabel(QuantityQuery query)
    {
        var parts = new List<string>
        {
            string.IsNullOrWhiteSpace(query.LevelName) ? "Tüm katlar" : query.LevelName,
        };
        // A unit filter is appended with a "BB " prefix, e.g. "Tüm katlar · BB 12".
        if (!string.IsNullOrWhiteSpace(query.UnitKey)) parts.Add("BB " + query.UnitKey);
        return string.Join(" · ", parts);
    }

    /// <summary>
    /// Whitespace-only values count as empty and take the fallback text.
    /// </summary>
    private static string Fallback(string? value, string whenEmpty)
        => string.IsNullOrWhiteSpace(value) ? whenEmpty : value;

    /// <summary>
    /// One output row in the making. Labels hold the group values in grouping order, and Keys keep
    /// each item's key once for ItemCount.
    /// </summary>
    private sealed class Bucket
    {
        public List<string> Labels { get; init; } = new();
        public int LevelIndex { get; init; }
        public double Quantity { get; set; }
        public int ItemCount { get; set; }
        public HashSet<string> Keys { get; } = new(StringComparer.Ordinal);
    }

    private sealed class WarningCollector
    {
        /// <summary>
        /// Groups labels and keys by warning code so each code becomes one warning per section.
        /// </summary>
        private readonly Dictionary<string, (List<string> Labels, List<string> Keys)> _items = new(StringComparer.Ordinal);

        public void Add(string code, string label, string? key)
        {
            if (!_items.TryGetValue(code, out var item))
            {
                item = (new List<string>(), new List<string>());
                _items[code] = item;
            }

            // Etiketler tekil tutulur: aynı etiket raporda tekrar tekrar basılmasın.
            if (!item.Labels.Contains(label)) item.Labels.Add(label);
            // Keys are stored as given, without the uniqueness applied to labels. Null keys, used
            // for recipe-level problems, are not stored.
            if (key != null) item.Keys.Add(key);
        }

        public IReadOnlyList<QuantityWarning> Build()
            => _items.Select(kv => new QuantityWarning(kv.Key, Message(kv.Key, kv.Value.Labels), kv.Value.Keys)).ToList();

        private static string Message(string code, List<string> labels)
        {
            // At most six labels are listed. With nine, six names are shown followed by " ve 3
            // tane daha", while the leading count uses all nine unique labels.
            var sample = string.Join(", ", labels.Take(6));
            if (labels.Count > 6) sample += " ve " + (labels.Count - 6) + " tane daha";
            // Codes without a template, such as "tarif-hatali", produce just the joined label
            // texts.
            return code switch
            {
                "kaplama-bos" => labels.Count + " mahalin kaplaması boş: " + sample,
                "alan-sifir" => labels.Count + " mahalin alanı sıfır: " + sample,
                "yukseklik-yok" => labels.Count + " mahalde kaplama yüksekliği yok: " + sample,
                "olcu-yok" => labels.Count + " elemanın ölçüsü okunamadı: " + sample,
                _ => sample,
            };
        }
    }
}

/// <summary>
/// Pairs a display label with the recipe key it selects.
/// </summary>
public sealed record QuantityOption(string Label, string RecipeKey);

public sealed record QuantityQuestion(string Text, IReadOnlyList<QuantityOption> Options);

public sealed record QuantityIntent(QuantityQuery Query, QuantityQuestion? Question, string Message)
{
    /// <summary>
    /// A query is runnable only with no open question and at least one recipe key. With no question
    /// and no keys, both CanRun and NeedsAnswer are false.
    /// </summary>
    public bool CanRun => Question is null && Query.RecipeKeys.Count > 0;
    public bool NeedsAnswer => Question is not null;
}
