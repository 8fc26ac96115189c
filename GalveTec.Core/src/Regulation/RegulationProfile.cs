/*
 * Describes one editable set of area-classification and limit rules, round-tripped through JSON
 * with shared options so enums travel as names and the file stays readable. Property initializers
 * keep their values for any member the JSON omits, while Default builds a fully populated
 * instance. Kind and IsResidential do case-insensitive lookups against the lists loaded here, and
 * FromJson turns a JSON null into an InvalidDataException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalveTec.Core.Regulation;

/// <summary>Yönetmelik kural profili: alan türleri, anahtar sözcükler, oranlar ve eşikler; kullanıcı düzenleyebilir.</summary>
public sealed class RegulationProfile
{
    /// <summary>
    /// The store names its file after the requested id or the default's id, so this value need not
    /// match the file it was read from.
    /// </summary>
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string ValidFrom { get; set; } = "";
    public string Source { get; set; } = "";
    /// <summary>
    /// Kind searches this list in order, and an empty list makes every lookup return null.
    /// </summary>
    public List<AreaKind> Kinds { get; set; } = new();

    /// <summary>Hiçbir anahtar sözcüğe uymayan alanlar bu isimle.</summary>
    public string DefaultCommonKind { get; set; } = "ortak_alan";

    /// <summary>"Mesken" sayılan bina birim kullanımları.</summary>
    public List<string> ResidentialUnitKinds { get; set; } = new() { "mesken" };

    public List<string> BedroomKeywords { get; set; } = new();
    public List<string> NotBedroomKeywords { get; set; } = new();
    public List<string> UnnamedRoomNames { get; set; } = new();
    /// <summary>
    /// A fraction rather than a percentage: 0.30 stands for thirty percent.
    /// </summary>
    public double ThirtyPercentRatio { get; set; } = 0.30;

    public bool BasementWithoutUnitsExcludedFromEmsal { get; set; } = true;
    /// <summary>
    /// Stored as a fraction, like ThirtyPercentRatio.
    /// </summary>
    public double BalconyMaxRatioOfNet { get; set; } = 0.20;
    public double OutbuildingMaxM2 { get; set; } = 150;
    public double M2PerTree { get; set; } = 30;

    /// <summary>
    /// Has no initializer and Default does not set it, so it holds the enum's zero value unless the
    /// JSON names one.
    /// </summary>
    public CommonAreaSharing CommonAreaSharing { get; set; }

    /// <summary>
    /// Parking, Shelter and WaterTank start as new rule objects, so JSON that omits them still
    /// yields non-null rules.
    /// </summary>
    public ParkingRule Parking { get; set; } = new();
    public ShelterRule Shelter { get; set; } = new();
    public WaterTankRule WaterTank { get; set; } = new();

    /// <summary>
    /// A null or empty key returns null without scanning; otherwise the first kind whose Key
    /// matches ignoring case wins, so with duplicate keys the later entries are never returned, and
    /// no match gives null.
    /// </summary>
    public AreaKind? Kind(string? key) =>
        string.IsNullOrEmpty(key) ? null
            : Kinds.FirstOrDefault(k => string.Equals(k.Key, key, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Matches ignoring case, so "MESKEN" counts when the list holds "mesken"; a null unitKind
    /// matches only a null list entry, and an empty list makes every unit non-residential.
    /// </summary>
    public bool IsResidential(string? unitKind) =>
        ResidentialUnitKinds.Any(k => string.Equals(k, unitKind, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// ToJson and FromJson share these options so that a saved file reads back under the same
    /// rules; the enum converter writes enum values by name, such as the EmsalStatus of each kind.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        // Türkçe karakterler dosyada kaçışsız, okunur halde kalsın.
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        Converters = { new JsonStringEnumConverter() },
    };

    public string ToJson() => JsonSerializer.Serialize(this, Options);

    /// <summary>
    /// Malformed text throws JsonException from the deserializer; the literal null deserializes to
    /// null and becomes an InvalidDataException here, and the store catches both.
    /// </summary>
    public static RegulationProfile FromJson(string json) =>
        JsonSerializer.Deserialize<RegulationProfile>(json, Options)
        ?? throw new InvalidDataException("Kural profili okunamadı.");

    /// <summary>Varsayılan profil — örnek ruhsat paftasındaki hesap kutularından oluşturulmuştur.
    /// <b>Bu sayılar yönetmelik maddeleriyle doğrulanmamıştır</b>; kullanıcı kendi hükümlerine göre düzenler.</summary>
    public static RegulationProfile Default() => new()
    {
        Id = "planli-alanlar-ornek-2026",
        Name = "Planlı Alanlar (Yalova örnek paftası)",
        ValidFrom = "2026-01-01",
        Source = "Yalova/Çiftlikköy onaylı ruhsat paftası hesap kutuları; yönetmelik maddeleriyle doğrulanmadı.",
        Kinds = new List<AreaKind>
        {
            new() { Key = "asansor", Label = "Asansör", Emsal = EmsalStatus.Haric, ExcludedFromFootprint = true, Keywords = new() { "ASANSÖR", "ASANSOR" } },
            new() { Key = "kablo_bacasi", Label = "Kablo bacası", Emsal = EmsalStatus.Haric, ExcludedFromFootprint = true, Keywords = new() { "KABLO", "K.B" } },
            new() { Key = "hava_bacasi", Label = "Hava bacası", Emsal = EmsalStatus.Haric, Keywords = new() { "HAVA BACASI", "H.B", "HAVALIK" } },
            new() { Key = "merdiven_evi", Label = "Merdiven evi", Emsal = EmsalStatus.Haric, Keywords = new() { "MERDİVEN", "MERDIVEN" } },
            new() { Key = "kat_holu", Label = "Kat holü", Emsal = EmsalStatus.Haric, Keywords = new() { "KAT HOLÜ", "KAT HOLU", "Y.K. HOL", "KORİDOR", "KORIDOR" } },
            new() { Key = "balkon", Label = "Balkon", Emsal = EmsalStatus.Haric, IsBalcony = true, Keywords = new() { "BALKON", "TERAS" } },
            new() { Key = "tesisat", Label = "Tesisat", Emsal = EmsalStatus.Diger, CountsTowardsThirtyPercent = false, Keywords = new() { "TESİSAT", "TESISAT", "KAZAN", "ISI MERKEZİ", "JENERATÖR", "SU DEPOSU", "HİDROFOR" } },
            new() { Key = "depo", Label = "Depo", Emsal = EmsalStatus.Haric, IsUnitAnnex = true, Keywords = new() { "DEPO", "KİLER", "KILER" } },
            new() { Key = "cocuk_oyun", Label = "Çocuk oyun alanı", Emsal = EmsalStatus.Haric, Keywords = new() { "ÇOCUK", "COCUK", "OYUN" } },
            new() { Key = "siginak", Label = "Sığınak", Emsal = EmsalStatus.Diger, CountsTowardsThirtyPercent = false, IsShelter = true, Keywords = new() { "SIĞINAK", "SIGINAK" } },
            new() { Key = "otopark", Label = "Otopark", Emsal = EmsalStatus.Diger, CountsTowardsThirtyPercent = false, Keywords = new() { "OTOPARK", "GARAJ" } },
            new() { Key = "mustemilat", Label = "Müştemilat", Emsal = EmsalStatus.Haric, IsOutbuilding = true, Keywords = new() { "MÜŞTEMİLAT", "MUSTEMILAT" } },
            new() { Key = "ortak_alan", Label = "Ortak alan", Emsal = EmsalStatus.Haric, Keywords = new() { "GİRİŞ", "GIRIS", "HOL", "SAHANLIK", "KAPICI" } },
        },
        DefaultCommonKind = "ortak_alan",
        ResidentialUnitKinds = new() { "mesken" },
        BedroomKeywords = new() { "YATAK", "ODA", "EBEVEYN", "ÇOCUK", "COCUK", "MİSAFİR", "MISAFIR" },
        NotBedroomKeywords = new() { "SALON", "OTURMA", "YEMEK", "ÇALIŞMA", "CALISMA", "ÇAMAŞIR", "CAMASIR", "BANYO", "WC", "GİYİNME", "GIYINME", "SOYUNMA", "KAZAN", "MUTFAK", "KİLER", "KILER" },
        UnnamedRoomNames = new() { "ODA", "MAHAL", "ROOM" },
        ThirtyPercentRatio = 0.30,
        BasementWithoutUnitsExcludedFromEmsal = true,
        BalconyMaxRatioOfNet = 0.20,
        OutbuildingMaxM2 = 150,
        M2PerTree = 30,
        Parking = new ParkingRule
        {
            Residential = new() { new ParkingTier { MaxGrossM2 = 80, UnitsPerSpace = 3 }, new ParkingTier { MaxGrossM2 = 120, UnitsPerSpace = 2 }, new ParkingTier { MaxGrossM2 = null, UnitsPerSpace = 1 } },
            CommercialM2PerSpace = 50,
            RoundUpTotal = true,
        },
        Shelter = new ShelterRule
        {
            Residential = new() { new ShelterTier { Bedrooms = 1, M2PerUnit = 3 }, new ShelterTier { Bedrooms = 2, M2PerUnit = 4 }, new ShelterTier { Bedrooms = 3, M2PerUnit = 5 } },
            CommercialM2Divisor = 20,
        },
        WaterTank = new WaterTankRule { UnitThreshold = 10, M3PerUnitAbove = 0.5, BaseM3 = 3 },
    };
}
