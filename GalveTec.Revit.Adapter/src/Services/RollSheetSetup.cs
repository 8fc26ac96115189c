using System.Collections.Generic;
using GalveTec.Contracts.Commands;
using GalveTec.Core.RollSheet;
using GalveTec.Revit.Adapter.Framework;

namespace GalveTec.Revit.Adapter.Services;

/// <summary>
/// Rulo paftanın kayıtlı ve şablonla düzeltilmiş ayarları.
/// </summary>
public static class RollSheetSetup
{
    /// <summary>
    /// Rulo ayarlarının ayar deposundaki kimliği.
    /// </summary>
    public const string RollSheetCommandId = "galvetec.roll-sheet";

    /// <summary>
    /// Kullanıcının kayıtlı ayarı (şablon çözümlenmeden, yalnız kullanıcının
    /// kaydettiği).
    /// </summary>
    public static RollSheetSettings SavedUserSettings()
    {
        // With no settings store the defaults are returned, so callers always get an instance.
        var settings = GalveTecRuntime.SettingsStore;
        return settings is null
            ? new RollSheetSettings()
            : (RollSheetSettings)settings.Load(typeof(RollSheetSettings), RollSheetCommandId);
    }

    /// <summary>
    /// Kullanıcının kayıtlı ayarından yola çıkarak şablondaki gerçek
    /// ölçülerle çalışan bir RollSheetSettings verir: antet eni ve kapak eni
    /// şablonlarından alınır. <paramref name="problems"/> şablon okunamazsa
    /// sorunu toplar.
    /// </summary>
    public static RollSheetSettings Effective(RollSheetSettings user, List<string> problems, ICommandContext? log = null)
    {
        // Works on a clone so the caller's saved settings stay untouched by template widths.
        var settings = user.Clone();

        // A failed template read is only recorded in problems; the user's width then stays in
        // effect.
        var template = RollSheetFamilyBuilder.TryLoadTemplate("titleblock.json", out var sizeProblem, out var templatePath);
        if (sizeProblem is not null) problems.Add(sizeProblem);
        else log?.LogInfo($"rulo şablonu okundu: {templatePath}");
        // With bottom placement the user's title block width is kept even if the template loaded.
        if (template is not null && settings.TitleBlockPlacement != TitleBlockPlacement.Bottom)
        {
            // Antet eni şablondaki titleblock.json'dan alınır.
            settings.TitleBlockSizeMm = template.Width;
        }
        // The cover template is read only when a cover is wanted, so a missing cover.json gives no
        // problem otherwise.
        if (settings.IncludeCover)
        {
            var coverTemplate = RollSheetFamilyBuilder.TryLoadTemplate("cover.json", out var coverSizeProblem, out var coverTemplatePath);
            if (coverSizeProblem is not null) problems.Add(coverSizeProblem);
            else log?.LogInfo($"rulo şablonu okundu: {coverTemplatePath}");
            if (coverTemplate is not null) settings.CoverWidthMm = coverTemplate.Width;
        }

        return settings;
    }
}
