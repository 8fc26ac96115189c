/*
 * Two option holders whose properties carry Turkish and English SettingLabel texts:
 * ProjectStandardsSettings has two yes/no choices for the project standards command, both false by
 * default, and StandardsExportSettings has one prefix string.
 */
using GalveTec.Contracts.Commands;

namespace GalveTec.Core.Standards;

/// <summary>Proje standartları komutunun açılırken sorduğu seçenekler.</summary>
public sealed class ProjectStandardsSettings
{
    [SettingLabel("Projede aynı adlı aile varsa kaynak dosyadakiyle güncelle",
                  "Update families that already exist in the project from the source file")]
    public bool OverwriteFamilies { get; set; } = false;

    [SettingLabel("Mevcut kotları, aksları ve kesitleri GalveTec tipine çevir",
                  "Switch existing levels, grids and sections to the GalveTec types")]
    public bool ConvertExisting { get; set; } = false;
}

public sealed class StandardsExportSettings
{
    /// <summary>
    /// Default is SC_; per its label, items with this prefix are written with WF_ instead.
    /// </summary>
    [SettingLabel("Bu projede standart öğelerin ön eki (dosyada WF_ yapılır)",
                  "Prefix of the standard items in this project (becomes WF_ in the file)")]
    public string SourcePrefix { get; set; } = "SC_";
}
