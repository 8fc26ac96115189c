/*
 * Settings for the interior dimensioning command, labelled in Turkish and English for the settings
 * UI and saved as JSON.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using GalveTec.Contracts.Commands;

namespace GalveTec.Core.InteriorDimensioning;

public sealed class InteriorDimensionSettings
{
    /// <summary>
    /// Without a saved value, Mode and Face start as the first member of their enums.
    /// </summary>
    [SettingLabel("Ölçü düzeni", "Layout")]
    public InteriorDimensionMode Mode { get; set; }

    [SettingLabel("Ölçü duvarın hangi yüzünden alınsın",
        "Which wall face to dimension")]
    public InteriorFaceKind Face { get; set; }

    [SettingLabel("Ölçü çizgisinin duvardan uzaklığı (mm)",
        "Dimension line distance from the wall (mm)")]
    public double OffsetMm { get; set; } = 600.0;

    [SettingLabel("Kapı/pencere detay sırası (köşe – duvar – boşluk – duvar)",
        "Door/window detail row (corner – wall – opening – wall)")]
    public bool IncludeOpeningDetail { get; set; } = true;

    [SettingLabel("Detay ve toplam sıraları arası mesafe (mm)",
        "Spacing between detail and total rows (mm)")]
    public double RowSpacingMm { get; set; } = 300.0;

    [SettingLabel("Yalnız seçili odalar (seçim yoksa görünümdeki bütün odalar)",
        "Selected rooms only (all rooms in view if none selected)")]
    public bool OnlySelectedRooms { get; set; } = true;

    /// <summary>
    /// The choices offered for this field come from AvailableDimensionTypes.
    /// </summary>
    [SettingLabel("Ölçü tipi", "Dimension type")]
    [SettingOptionsFrom(nameof(AvailableDimensionTypes))]
    public string DimensionTypeName { get; set; } = "";

    [SettingLabel("Önceki GalveTec iç ölçülerini sil",
        "Delete previous GalveTec interior dimensions")]
    public bool ReplaceExisting { get; set; } = true;

    /// <summary>
    /// Filled in at run time and left out of the JSON, so a saved file never holds a stale list.
    /// </summary>
    [JsonIgnore]
    public IReadOnlyList<string> AvailableDimensionTypes { get; set; } = Array.Empty<string>();
}
