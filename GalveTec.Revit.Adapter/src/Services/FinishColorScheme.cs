/*
 * Colours the rooms of a view by a floor finish parameter and writes the colour, hatch and
 * visibility of each planned material value into a room colour fill scheme. Apply picks the view's
 * current scheme when its name starts with SchemeName, otherwise CreateIsolated duplicates an
 * existing room scheme under a unique name. Apply then upserts one entry per spelling plus grey
 * hidden entries, and finally ApplyToView assigns the scheme to floor plans. All helpers append to
 * the same changes and warnings lists through the localising L function. The caller needs an open
 * Revit transaction, since elements are modified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using GalveTec.Contracts.Localization;
using GalveTec.Core.RoomFinishes;

namespace GalveTec.Revit.Adapter.Services;

/// <summary>
/// Kat planında mahalleri kaplama cinsine göre renk şemasıyla tarar.
/// Görünüm başına ayrı şema kopyalanır ve renkler oraya yazılır.
/// </summary>
public static class FinishColorScheme
{
    public const string SchemeName = "WF_Döşeme Kaplaması";

    public sealed record Outcome(IReadOnlyList<string> Changes, IReadOnlyList<string> Warnings);

    /// <summary>
    /// Colours the view's rooms by the floor parameter: the view's own finish scheme is kept,
    /// otherwise an isolated copy is made. Each spelling of a planned material gets its colour and
    /// hatch (None draws nothing); unmatched values are written hidden.
    /// </summary>
    public static Outcome Apply(Document document, View? view, BuiltInParameter floorParameter,
        FinishPatternPlan? plan, FinishHatchMode mode, AppLanguage language)
    {
        // Only AppLanguage.Turkish selects the first text; every other language gets the English
        // one.
        string L(string tr, string en) => language == AppLanguage.Turkish ? tr : en;
        var changes = new List<string>();
        var warnings = new List<string>();
        // Off mode or a missing plan returns an empty outcome with no warning, leaving the
        // document untouched.
        if (mode == FinishHatchMode.Off || plan is null) return new Outcome(changes, warnings);
        if (view is null)
        {
            warnings.Add(L("Etkin görünüm yok; kaplama taraması uygulanmadı.", "No active view; the finish hatch was not applied."));
            return new Outcome(changes, warnings);
        }

        var roomsCategory = new ElementId(BuiltInCategory.OST_Rooms);
        // Copies made by CreateIsolated start with SchemeName, so a second run on the same view
        // reuses its copy. Any other current scheme, or none at all, leads to a new copy. The
        // ordinal comparison makes the prefix match exact and case-sensitive.
        var scheme = document.GetElement(view.GetColorFillSchemeId(roomsCategory)) is ColorFillScheme own
                     && own.Name.StartsWith(SchemeName, StringComparison.Ordinal)
            ? own
            : CreateIsolated(document, view, roomsCategory, changes, warnings, L);
        // Null only comes from CreateIsolated, which has already recorded the reason as a warning.
        if (scheme is null) return new Outcome(changes, warnings);
        var parameterId = new ElementId(floorParameter);
        // Writes the parameter only when it differs, so a reused scheme keeps its setting without
        // a needless write.
        if (scheme.ParameterDefinition != parameterId) scheme.ParameterDefinition = parameterId;

        // Grouping by string value keeps the first of any duplicate entries, so ToDictionary
        // cannot throw on repeated values.
        var existing = scheme.GetEntries().GroupBy(e => e.GetStringValue()).ToDictionary(g => g.Key, g => g.First());
        // Without a solid drafting fill, InvalidElementId is passed as the pattern for hidden
        // values and for hatches without a pattern.
        var solid = MaterialWriter.SolidDraftingFill(document)?.Id ?? ElementId.InvalidElementId;
        var patterns = new Dictionary<FinishHatch, ElementId>();
        var written = 0;
        foreach (var entry in plan.Entries)
        {
            // After the warning the entry is still written, using the rgb that TryResolve
            // produced.
            if (!FinishColors.TryResolve(entry.Color, out var rgb))
                warnings.Add(L($"'{entry.Material}' rengi '{entry.Color}' okunamadı; varsayılan gri kullanıldı.",
                    $"The colour '{entry.Color}' of '{entry.Material}' could not be read; default grey used."));
            // Caches one pattern id per hatch kind. For example, five entries sharing two hatch
            // kinds call PatternId twice.
            if (!patterns.TryGetValue(entry.Hatch, out var patternId))
                patterns[entry.Hatch] = patternId = PatternId(document, entry.Hatch, solid, scheme.Id);
            // Every spelling becomes its own entry with the same colour and pattern. A None hatch
            // is written invisible, so it draws nothing.
            foreach (var spelling in entry.Spellings)
                if (Upsert(scheme, existing, spelling, new Color(rgb.R, rgb.G, rgb.B), patternId,
                        entry.Hatch != FinishHatch.None, warnings, L)) written++;
        }
        var grey = FinishColors.Default;
        // Values outside the plan are written grey, solid and invisible, so they stay in the
        // scheme without drawing.
        foreach (var value in plan.HiddenValues)
            if (Upsert(scheme, existing, value, new Color(grey.R, grey.G, grey.B), solid, false, warnings, L)) written++;
        // Only added or updated entries are counted, so a rerun with an unchanged plan reports no
        // change here.
        if (written > 0)
            changes.Add(L($"'{SchemeName}' şemasına {written} girdi yazıldı.", $"{written} entries written to '{SchemeName}'."));

        // Exceptions from ApplyToView propagate out of Apply after the scheme edits above are
        // already made.
        ApplyToView(document, view, scheme, roomsCategory, changes, warnings, L);
        return new Outcome(changes, warnings);
    }

    private static ColorFillScheme CreateIsolated(
        Document document,
        View view,
        ElementId roomsCategory,
        List<string> changes,
        List<string> warnings,
        Func<string, string, string> L)
    {
        // Gathers all room-category schemes, because a new scheme can only come from duplicating
        // one of these.
        var existingSchemes = new FilteredElementCollector(document)
            .OfClass(typeof(ColorFillScheme))
            .Cast<ColorFillScheme>()
            .Where(scheme => scheme.CategoryId == roomsCategory)
            .ToList();

        // Kopyalanacak şablon: görünümün mevcut şeması, yoksa kategorinin ilk şeması.
        var current = view.GetColorFillSchemeId(roomsCategory);
        // The collector order decides which scheme is "first" when the view has none assigned.
        var template = existingSchemes.FirstOrDefault(scheme => scheme.Id == current)
                       ?? existingSchemes.FirstOrDefault();
        if (template is null)
        {
            warnings.Add(L(
                "Projede mahaller için hiç renk şeması yok ve Revit API sıfırdan şema kuramıyor. Bir kez Mimari > Oda ve Alan > Renk Şemaları ile bir şema ekleyip yeniden çalıştırın.",
                "The project has no color scheme for rooms and the Revit API cannot create one from scratch. Add one once via Architecture > Room & Area > Color Schemes and run again."));
            return null;
        }

        // Benzersiz isim: şema adı + görünüm Id + GUID.
        var name = $"{SchemeName} - {view.Id.Value} - {Guid.NewGuid():N}";
        var copy = document.GetElement(template.Duplicate(name)) as ColorFillScheme;
        if (copy is null)
        {
            warnings.Add(L("Renk şeması oluşturulamadı.", "The color scheme could not be created."));
            return null;
        }
        // Sets the localised legend heading on the copy only; the template keeps its own title.
        copy.Title = L("DÖŞEME KAPLAMASI", "FLOOR FINISH");
        changes.Add(L(
            $"'{view.Name}' için ayrı kaplama şeması oluşturuldu.",
            $"Created an isolated finish scheme for '{view.Name}'."));
        return copy;
    }

    private static ElementId PatternId(
        Document document,
        FinishHatch hatch,
        ElementId solid,
        ElementId schemeId)
    {
        // A hatch without a pattern definition falls back to the solid fill id passed in.
        var pattern = FinishHatches.PatternFor(hatch);
        if (pattern is null)
        {
            return solid;
        }
        // Şemaya özgü benzersiz desen adı verilir.
        var uniqueName = $"{pattern.Name} - {schemeId.Value}";
        return MaterialWriter.EnsureHatch(document, pattern with { Name = uniqueName }).Id;
    }

    /// <summary>Mevcut girdiyle aynıysa yazmaz; farklıysa öncekinin başlığını koruyarak günceller.</summary>
    private static bool Upsert(
        ColorFillScheme scheme,
        Dictionary<string, ColorFillSchemeEntry> existing,
        string value,
        Color color,
        ElementId patternId,
        bool visible,
        List<string> warnings,
        Func<string, string, string> L)
    {
        try
        {
            // The entry is built before the lookup because both the update path and the add path
            // use it.
            var entry = new ColorFillSchemeEntry(StorageType.String)
            {
                Color = color,
                FillPatternId = patternId,
                IsVisible = visible
            };
            entry.SetStringValue(value);

            // Matches on the exact string value with the dictionary's default case-sensitive
            // comparer.
            if (existing.TryGetValue(value, out var current))
            {
                // Only pattern, visibility and RGB are compared; a changed caption alone never
                // triggers an update.
                var unchanged = current.FillPatternId == patternId
                                && current.IsVisible == visible
                                && current.Color.Red == color.Red
                                && current.Color.Green == color.Green
                                && current.Color.Blue == color.Blue;
                if (unchanged)
                {
                    return false;
                }
                // Mevcut girdinin başlığı korunur.
                entry.Caption = current.Caption;
                scheme.UpdateEntry(entry);
                return true;
            }

            scheme.AddEntry(entry);
            return true;
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException exception)
        {
            // A value Revit rejects becomes a warning and is not counted, and the caller's loop
            // goes on to the next value.
            warnings.Add(L(
                $"'{value}' taraması yazılamadı: {exception.Message}",
                $"Could not write hatch for '{value}': {exception.Message}"));
            return false;
        }
    }

    private static void ApplyToView(
        Document document,
        View view,
        ColorFillScheme scheme,
        ElementId roomsCategory,
        List<string> changes,
        List<string> warnings,
        Func<string, string, string> L)
    {
        // Ceiling plans, sections and other views only get a warning; the scheme edits remain.
        if (view is not ViewPlan || view.ViewType != ViewType.FloorPlan)
        {
            warnings.Add(L(
                "Etkin görünüm kat planı değil; şema güncellendi ama bir görünüme uygulanmadı. Bir kat planında yeniden çalıştırın.",
                "The active view is not a floor plan; the scheme was updated but not applied to a view. Run again in a floor plan."));
            return;
        }

        var existing = view.GetColorFillSchemeId(roomsCategory);
        // An already assigned scheme returns without a change line.
        if (existing == scheme.Id)
        {
            return;
        }

        try
        {
            view.SetColorFillSchemeId(roomsCategory, scheme.Id);
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException exception)
        {
            // Wraps Revit's error in a localised InvalidOperationException, which ends the whole
            // Apply call.
            throw new InvalidOperationException(L(
                $"Şema '{view.Name}' görünümüne uygulanamadı; görünüm şablonu renk şemasını kilitliyor olabilir. ({exception.Message})",
                $"The scheme could not be applied to '{view.Name}'; its view template may lock the color scheme. ({exception.Message})"));
        }

        // Atama geri okunur; aynı değilse uygulanmadığı bildirilir.
        if (view.GetColorFillSchemeId(roomsCategory) != scheme.Id)
        {
            // A set call that returns normally but does not take effect is treated as a failure
            // too.
            throw new InvalidOperationException(L(
                $"'{view.Name}' görünümünün renk şeması şablon tarafından yönetiliyor; tarama uygulanmadı.",
                $"The color scheme of '{view.Name}' is controlled by its template; the hatch was not applied."));
        }

        // InvalidElementId means no scheme was assigned before, which selects the shorter change
        // message.
        var before = existing != ElementId.InvalidElementId
            ? document.GetElement(existing)
            : null;
        changes.Add(before is not null
            ? L(
                $"'{view.Name}' görünümünde '{before.Name}' renk şeması '{SchemeName}' ile değiştirildi.",
                $"In '{view.Name}', color scheme '{before.Name}' was replaced by '{SchemeName}'.")
            : L(
                $"'{view.Name}' görünümüne kaplama taraması uygulandı.",
                $"Finish hatch applied to '{view.Name}'."));
    }
}
