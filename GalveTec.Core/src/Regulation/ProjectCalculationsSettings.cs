/*
 * Holds the options for the project calculations, each property tagged with a Turkish and an
 * English label; the three output switches start on, and the room breakdown starts off.
 */
using GalveTec.Contracts.Commands;

namespace GalveTec.Core.Regulation;

/// <summary>Settings of the project calculations.</summary>
public sealed class ProjectCalculationsSettings
{
    /// <summary>
    /// Left without an initializer, so it starts at the enum member whose value is zero.
    /// </summary>
    [SettingLabel("Kat brüt alanı kaynağı", "Level gross area source")]
    public LevelGrossSource LevelGross { get; set; }

    [SettingLabel("Önizlemede mahal dökümünü de göster", "Show the room breakdown in the preview")]
    public bool ListRooms { get; set; }

    [SettingLabel("Sonuçları mahallere yaz, bağımsız bölüm listesini kur", "Write results to rooms, build the unit schedule")]
    public bool WriteResults { get; set; } = true;

    [SettingLabel("Hesap kutularını ve kat tablosunu çiz", "Draw calculation boxes and floor table")]
    public bool DrawViews { get; set; } = true;

    [SettingLabel("Alan planlarını üret (emsal, %30, bağımsız bölüm)", "Generate area plans (FAR, 30%, units)")]
    public bool DrawAreas { get; set; } = true;
}
