/*
 * Holds five on/off options for a parcel import, each carrying a Turkish and then an English label
 * through SettingLabel. Overwrite starts as false and the other four start as true, so a fresh
 * instance differs from all-true only in Overwrite.
 */
namespace GalveTec.Core.Parcel;

/// <summary>Ayarlar.</summary>
public sealed class ParcelImportSettings
{
    [GalveTec.Contracts.Commands.SettingLabel("Dolu alanların üzerine yaz", "Overwrite fields that are already filled")]
    public bool Overwrite { get; set; }

    [GalveTec.Contracts.Commands.SettingLabel("Gerçek koordinatı Survey Point'e yaz (paylaşılan koordinat)", "Write the real coordinate to the Survey Point (shared coordinates)")]
    public bool WriteSharedCoordinates { get; set; } = true;

    [GalveTec.Contracts.Commands.SettingLabel("Ada/parsel bilgilerini Proje Bilgileri'ne yaz", "Write the parcel details into Project Information")]
    public bool WriteProjectParameters { get; set; } = true;

    [GalveTec.Contracts.Commands.SettingLabel("Parsel bilgisini vaziyet planına yazı olarak koy", "Place the parcel details on the site plan as a note")]
    public bool WriteSiteNote { get; set; } = true;

    [GalveTec.Contracts.Commands.SettingLabel("Proje Bilgisi → Adres alanını da doldur", "Also fill Project Information → Address")]
    public bool WriteProjectAddress { get; set; } = true;
}
