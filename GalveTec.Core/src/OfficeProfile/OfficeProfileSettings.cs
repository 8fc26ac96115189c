using System;
using System.Collections.Generic;
using System.Linq;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Services;

namespace GalveTec.Core.OfficeProfile;

/// <summary>
/// Office + author identity block, set once. The same values flow into the title
/// blocks (DÜKKANLAR, KAPILAR, ÇATI PENCERESİ, EVDARIO FORM), so editing here changes
/// them all; per-drawing values (codes, PAGE, ISSUE) are not included here.
/// </summary>
public sealed class OfficeProfileSettings
{
    /// <summary>Value-store key.</summary>
    public const string CommandId = "galvetec.office-profile";

    /// <summary>Office name.</summary>
    [SettingLabel("Ofis adı", "Office name")]
    public string OfficeName { get; set; } = string.Empty;

    /// <summary>Office subtitle, e.g. ARCHITECTURE & CONSULTING.</summary>
    [SettingLabel("Ofis alt başlığı (ör. MİMARLIK & DANIŞMANLIK)", "Office subtitle (e.g. ARCHITECTURE & CONSULTING)")]
    public string OfficeSubtitle { get; set; } = string.Empty;

    /// <summary>Office address (multi-line).</summary>
    [SettingLabel("Ofis adresi", "Office address", Multiline = true)]
    public string OfficeAddress { get; set; } = string.Empty;

    /// <summary>Office phone.</summary>
    [SettingLabel("Telefon", "Phone")]
    public string OfficePhone { get; set; } = string.Empty;

    /// <summary>Office e-mail.</summary>
    [SettingLabel("E-posta", "E-mail")]
    public string OfficeEmail { get; set; } = string.Empty;

    /// <summary>Bureau registration number.</summary>
    [SettingLabel("Büro tescil no", "Bureau registration no")]
    public string BureauRegistrationNo { get; set; } = string.Empty;

    /// <summary>Author name.</summary>
    [SettingLabel("Müellif adı soyadı", "Author name")]
    public string AuthorName { get; set; } = string.Empty;

    /// <summary>Author title, e.g. Architect.</summary>
    [SettingLabel("Müellif unvanı (ör. Mimar)", "Author title (e.g. Architect)")]
    public string AuthorTitle { get; set; } = string.Empty;

    /// <summary>Chamber registration number.</summary>
    [SettingLabel("Oda sicil no", "Chamber registration no")]
    public string AuthorChamberNo { get; set; } = string.Empty;

    /// <summary>Default "Çizen" (drawn by).</summary>
    [SettingLabel("Çizen", "Drawn by")]
    public string DrawnBy { get; set; } = string.Empty;

    /// <summary>Default "Kontrol eden" (checked by).</summary>
    [SettingLabel("Kontrol eden", "Checked by")]
    public string CheckedBy { get; set; } = string.Empty;

    /// <summary>Default "Onaylayan" (approved by).</summary>
    [SettingLabel("Onaylayan", "Approved by")]
    public string ApprovedBy { get; set; } = string.Empty;

    /// <summary>
    /// Backing field so every write, including one from the settings store, passes through
    /// CleanPath.
    /// </summary>
    private string _logoPath = string.Empty;

    /// <summary>
    /// Logo file path. A path pasted with surrounding quotes or angle brackets is
    /// cleaned when it is set.
    /// </summary>
    [SettingLabel(
        "Logo dosyası — DWG, DXF veya SVG keskin basar; PNG/JPG bulanıklaşır",
        "Logo file — DWG, DXF or SVG prints crisply; PNG/JPG will look soft")]
    public string LogoPath
    {
        get => _logoPath;
        // A null assignment is stored as an empty string, so the getter never returns null.
        set => _logoPath = CleanPath(value);
    }

    /// <summary>Strip the whitespace and quote/angle-bracket wrapping a copied path arrives with.</summary>
    internal static string CleanPath(string? value) =>
        value?.Trim().Trim('"', '\'', '<', '>').Trim() ?? string.Empty;

    /// <summary>Load the saved profile from the settings store.</summary>
    public static OfficeProfileSettings Load(ISettingsStore store) =>
        (OfficeProfileSettings)store.Load(typeof(OfficeProfileSettings), CommandId);

    /// <summary>True when office name, author name and bureau registration number are all blank.</summary>
    public bool IsEmpty =>
        string.IsNullOrWhiteSpace(OfficeName)
        && string.IsNullOrWhiteSpace(AuthorName)
        && string.IsNullOrWhiteSpace(BureauRegistrationNo);

    /// <summary>
    /// Flatten to a field-key map. Only non-blank values are included, trimmed.
    /// "AuthorContact" is composed as "Name   email".
    /// </summary>
    public IReadOnlyDictionary<string, string> ToFieldValues()
    {
        // Keys absent from the map mean "leave blank"; a later Add with the same key would
        // overwrite, not throw.
        var values = new Dictionary<string, string>();
        void Add(string key, string? value)
        {
            // Whitespace-only values are dropped rather than written as blanks, so a cleared field
            // removes the key instead of printing spaces.
            if (!string.IsNullOrWhiteSpace(value))
                values[key] = value.Trim();
        }

        Add("OfficeName", OfficeName);
        Add("OfficeSubtitle", OfficeSubtitle);
        Add("OfficeAddress", OfficeAddress);
        Add("OfficePhone", OfficePhone);
        Add("OfficeEmail", OfficeEmail);
        Add("BureauRegistrationNo", BureauRegistrationNo);
        Add("AuthorName", AuthorName);
        Add("AuthorTitle", AuthorTitle);
        Add("AuthorChamberNo", AuthorChamberNo);
        Add("DrawnBy", DrawnBy);
        Add("CheckedBy", CheckedBy);
        Add("ApprovedBy", ApprovedBy);
        // The three-space separator is only used when both parts are present: name and email give
        // "Name   email", and either alone gives just that part.
        var contact = string.Join("   ",
            new[] { AuthorName, OfficeEmail }
                .Where(part => !string.IsNullOrWhiteSpace(part))
                .Select(part => part.Trim()));
        // If both parts are blank the joined string is empty and Add skips it, so AuthorContact is
        // then absent.
        Add("AuthorContact", contact);
        return values;
    }
}
