/*
 * Collects the field values for a roll sheet's cover and for its page title blocks, then builds
 * the fields for each page. Gather fills the cover in layers. Office profile values go in first,
 * and project information overwrites any matching keys. That result is copied as the shared page
 * base before the floor table header fields are added to the cover only. Missing settings, an
 * empty floor list and calculation errors become notes, so the caller still gets a result.
 * PageFields takes that page base and adds the page number, title and scale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalveTec.Contracts.Commands;
using GalveTec.Core.OfficeProfile;
using GalveTec.Core.RollSheet;
using GalveTec.Core.Regulation;
using GalveTec.Revit.Adapter.Commands;
using GalveTec.Revit.Adapter.Framework;
using Autodesk.Revit.DB;

namespace GalveTec.Revit.Adapter.Services;

/// <summary>
/// Kapak ve sayfa antetleri için toplanan alanlar.
/// </summary>
public sealed record GatheredRollFields(
    IReadOnlyDictionary<string, string> Cover,
    IReadOnlyDictionary<string, string> PageBase,
    IReadOnlyList<IReadOnlyDictionary<string, string>> FloorRows,
    string? LogoPath,
    IReadOnlyList<string> Notes);

/// <summary>
/// Rulo kapağı ve sayfa antetleri için alan değerlerini toplar.
/// </summary>
public static class RollSheetFields
{
    /// <summary>
    /// Proje Hesapları'nın ayar kimliği.
    /// </summary>
    private const string CalculationsCommandId = "galvetec.project-calculations";

    public static GatheredRollFields Gather(ICommandContext context, Document document)
    {
        var notes = new List<string>();
        // The Turkish culture is used only when the language is Turkish; otherwise the invariant
        // culture is used. It only affects how floor table rows and header values are formatted.
        var culture = context.Language == Contracts.Localization.AppLanguage.Turkish
            ? System.Globalization.CultureInfo.GetCultureInfo("tr-TR")
            : System.Globalization.CultureInfo.InvariantCulture;
        var settings = GalveTecRuntime.SettingsStore;

        var cover = new Dictionary<string, string>();
        // Starts empty so the log line below can test its Length when the settings store is
        // missing.
        var logoPath = string.Empty;
        if (settings is null)
        {
            notes.Add("Ayar deposu yok; ofis künyesi okunamadı.");
        }
        else
        {
            var office = OfficeProfileSettings.Load(settings);
            foreach (var pair in office.ToFieldValues()) cover[pair.Key] = pair.Value;
            logoPath = office.LogoPath;
            if (office.IsEmpty)
                notes.Add("Ofis künyesi boş (Ayarlar → Ofis Profili); şablon değerleri kalacak.");
        }

        // Proje bilgileri ofis künyesinin üstüne yazılır.
        foreach (var pair in ProjectCoverFields.FromProjectInfo(ProjectInfoCommand.ReadFromModel(document.ProjectInformation)))
            cover[pair.Key] = pair.Value;

        // Sayfa antetleri kat tablosu alanlarını almaz; kopya burada alınır.
        var pageCover = new Dictionary<string, string>(cover);
        var floorRows = new List<IReadOnlyDictionary<string, string>>();
        // Any exception from loading the regulation, collecting or calculating lands in the catch.
        // The cover then keeps only the office and project fields, and floorRows stays empty.
        try
        {
            var regulation = RegulationProfiles.Load(context);
            // Kat brüt alanının kaynağı Proje Hesapları ayarından gelir.
            var source = settings is null
                ? new ProjectCalculationsSettings().LevelGross
                : ((ProjectCalculationsSettings)settings.Load(
                    typeof(ProjectCalculationsSettings), CalculationsCommandId)).LevelGross;
            var collected = RegulationCollector.Collect(document, regulation, source);
            var report = RegulationEngine.Calculate(collected.Input, regulation);
            // With zero levels, the floor rows and the cover header fields are left unfilled.
            if (report.Levels.Count == 0)
            {
                notes.Add("Proje Hesapları kat bulamadı; kat tablosu şablondaki gibi kalacak.");
            }
            else
            {
                floorRows.AddRange(CoverFloorTable.Rows(report.Levels, report.Units, culture));
                // These header keys reach the cover but not the page base, because the page copy
                // was taken before this step.
                foreach (var pair in CoverFloorTable.HeaderFields(report.Levels, report.Units, report.TotalConstructionM2, culture))
                    cover[pair.Key] = pair.Value;
            }
        }
        catch (Exception ex)
        {
            context.LogError("Kapak için proje hesabı yapılamadı; kat tablosu şablondaki gibi kalacak.", ex);
            notes.Add($"Proje hesabı yapılamadı ({ex.Message}); kat tablosu şablondaki gibi kalacak.");
        }

        context.LogInfo($"rulo alanlar: kapak {cover.Count} alan, kat satırı {floorRows.Count}, logo {(logoPath.Length > 0 ? "var" : "yok")}");
        return new GatheredRollFields(cover, pageCover, floorRows, logoPath, notes);
    }

    /// <summary>
    /// Bir rulo sayfasının antet alanları; taban alanların üstüne sayfa numarası,
    /// başlık ve ölçek yazılır.
    /// </summary>
    public static RollPageFields PageFields(RollPage page, Func<string, View?> viewOf, IReadOnlyDictionary<string, string> baseFields)
    {
        // Drawings whose key resolves to no view are dropped, so the title and scale reflect only
        // the views that were found.
        var views = page.Drawings.Select(d => viewOf(d.Key)).Where(v => v is not null).Cast<View>().ToList();
        // Non-positive scales are excluded, duplicates are merged, and the rest are sorted. For
        // example, views at 100, 50 and 100 give "1/50, 1/100".
        var scales = views.Select(v => v.Scale).Where(s => s > 0).Distinct().OrderBy(s => s).ToList();
        // A fresh copy is made so that the shared page base passed to every page is never
        // modified.
        var fields = new Dictionary<string, string>(baseFields.ToDictionary(kv => kv.Key, kv => kv.Value))
        {
            ["PageNumber"] = $"M-{page.Number:00}"
        };
        // With no resolved views, PageTitle and Scale keep whatever the base fields hold. If views
        // exist but none has a positive scale, Scale becomes an empty string.
        if (views.Count > 0)
        {
            // Views named "Plan" and "Kesit" give "PLAN / KESIT".
            fields["PageTitle"] = string.Join(" / ", views.Select(v => v.Name)).ToUpperInvariant();
            fields["Scale"] = string.Join(", ", scales.Select(s => $"1/{s}"));
        }
        return new RollPageFields(page.Number, fields);
    }

}
