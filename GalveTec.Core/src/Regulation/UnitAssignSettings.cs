/*
 * Holds the choices for assigning block, entrance, unit number, unit kind and an optional bedroom
 * count to rooms or areas. Each property carries a Turkish and an English label through
 * SettingLabel, and AreaKind takes its choices from AreaKindOptions.
 */
using System.Text.Json.Serialization;
using GalveTec.Contracts.Commands;

namespace GalveTec.Core.Regulation;

/// <summary>Seçili mahallere/alanlara blok-giriş-bölüm-tür (opsiyonel oda sayısı) ata.</summary>
public sealed class UnitAssignSettings
{
    [SettingLabel("Bu numaranın bütün mahallerine uygula", "Apply to every room of this unit")]
    public bool WholeUnit { get; set; }

    [SettingLabel("Nitelik", "Unit kind")]
    public UnitKindOption UnitKind { get; set; }

    [SettingLabel("Oda sayısı — yatak odası (0: adlardan say)", "Bedrooms (0: count from names)")]
    public int Bedrooms { get; set; }

    /// <summary>
    /// Defaults to true, so a new instance acts on the selected rooms unless this is changed.
    /// </summary>
    [SettingLabel("Yalnız seçili mahaller", "Only selected rooms")]
    public bool OnlySelected { get; set; } = true;

    [SettingLabel("Blok (tek blokta boş)", "Block (blank if single block)")]
    public string Block { get; set; } = "";

    [SettingLabel("Giriş (kullanılmıyorsa boş)", "Entrance (blank if unused)")]
    public string Entrance { get; set; } = "";

    [SettingLabel("Bağımsız bölüm no (boş: ortak alan)", "Unit number (blank: common area)")]
    public string UnitNo { get; set; } = "";

    [SettingLabel("Alan türü (boş: adına göre öner)", "Area kind (blank: suggest from name)")]
    [SettingOptionsFrom(nameof(AreaKindOptions))]
    public string AreaKind { get; set; } = "";

    /// <summary>
    /// JsonIgnore keeps this list out of serialized settings, so a deserialized instance has an
    /// empty list until it is set again.
    /// </summary>
    [JsonIgnore] public IReadOnlyList<string> AreaKindOptions { get; set; } = [];
}
