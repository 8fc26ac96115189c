/*
 * Holds the user-editable settings for the grid interval dimension command. Each property carries
 * a Turkish and an English label through SettingLabel. Unset enum properties start at their zero
 * value, while the others default to both sides, a 1500 mm offset, an 800 mm row spacing, all
 * three rows on and replacement of earlier dimensions. AvailableDimensionTypes is runtime-only and
 * supplies the options for DimensionTypeName.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using GalveTec.Contracts.Commands;

namespace GalveTec.Core.GridDimensioning;

/// <summary>Aks aralık ölçüsü komutunun ayarları.</summary>
public sealed class GridDimensionSettings
{
    [SettingLabel("Aks grubu", "Grid group")]
    public DimensionGroupFilter Group { get; set; }

    [SettingLabel("Kapı ve pencereye nereden ölçü verilsin", "Where to dimension doors and windows")]
    public OpeningReferenceKind OpeningReference { get; set; }

    [SettingLabel("Duvar ölçüsü hangi yüzden alınsın (köşeler dâhil)", "Which wall face to dimension (corners included)")]
    public WallReferenceKind DetailWallReference { get; set; }

    [SettingLabel("Cepheye saplanan iç duvarları da boşluk sırasına ekle", "Add partition walls meeting the facade to the opening row")]
    public bool IncludePartitionWalls { get; set; }

    [SettingLabel("Toplam ölçü nereden nereye", "Overall dimension measured between")]
    public TotalReferenceKind TotalReference { get; set; }

    [SettingLabel("Yerleşim tarafı", "Placement side")]
    public DimensionSide Side { get; set; } = DimensionSide.BothSides;

    [SettingLabel("Ölçü sıralarının uzaklığı (mm)", "Dimension row offset (mm)")]
    public double OffsetMm { get; set; } = 1500d;

    [SettingLabel("Sıralar arası mesafe (mm)", "Row spacing (mm)")]
    public double RowSpacingMm { get; set; } = 800d;

    [SettingLabel("Boşluk sırası (köşe / kapı / pencere)", "Opening row (corners/doors/windows)")]
    public bool IncludeDetail { get; set; } = true;

    [SettingLabel("Aks aralık sırası", "Grid interval row")]
    public bool IncludeGridChain { get; set; } = true;

    [SettingLabel("Toplam ölçü", "Overall dimension")]
    public bool IncludeTotal { get; set; } = true;

    /// <summary>
    /// The options source is named by a string, so renaming AvailableDimensionTypes means updating
    /// this argument too.
    /// </summary>
    [SettingLabel("Ölçü tipi", "Dimension type")]
    [SettingOptionsFrom("AvailableDimensionTypes")]
    public string DimensionTypeName { get; set; } = "";

    [SettingLabel("Önceki GalveTec aks ölçülerini sil", "Delete previous GalveTec grid dimensions")]
    public bool ReplaceExisting { get; set; } = true;

    /// <summary>
    /// JsonIgnore keeps this runtime list out of saved settings; it starts empty until filled.
    /// </summary>
    [JsonIgnore]
    public IReadOnlyList<string> AvailableDimensionTypes { get; set; } = Array.Empty<string>();
}
