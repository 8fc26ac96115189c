/*
 * Holds the user options for grid renaming, each labelled in two languages through SettingLabel.
 */
namespace GalveTec.Core.GridNaming;

using GalveTec.Contracts.Commands;

public sealed class GridNamingSettings
{
    [SettingLabel("Aks grubu", "Grid group")]
    public GridGroup Group { get; set; }

    [SettingLabel("Sıralama yönü", "Sort direction")]
    public SortDirection Direction { get; set; }

    [SettingLabel("Yalnızca seçili akslar", "Only selected grids")]
    public bool OnlySelected { get; set; }

    /// <summary>
    /// A start made only of digits gives numbered names, while letters give lettered names.
    /// </summary>
    [SettingLabel("Başlangıç değeri (A veya 1)", "Start value (A or 1)")]
    public string StartValue { get; set; } = "1";

    /// <summary>
    /// Only ASCII letters are kept when this is parsed, so commas and spaces act as separators.
    /// </summary>
    [SettingLabel("Atlanacak harfler", "Letters to skip")]
    public string SkippedLetters { get; set; } = "I,O";

    [SettingLabel(
        "Çakışan akslara '_eski' son eki ver",
        "Rename conflicting grids with '_eski' suffix")]
    public bool SuffixConflicting { get; set; } = true;
}
