/*
 * Holds the project's information as editable settings, mostly strings with Turkish and English
 * labels given through attributes. A SettingSection attribute on the first property of each group
 * names that group and can carry notes. SettingIdNumber ties an ID field to the property, named as
 * a string, that holds its person kind. Most numbers, such as areas, ratios and shares, stay as
 * raw text. Only Zoning, Contract and Shares hand them to the calculators, and they do so again on
 * each call.
 */
using System;
using System.Collections.Generic;
using GalveTec.Contracts.Commands;

namespace GalveTec.Core.ProjectInfo;

/// Marks an ID / tax number field; the named property tells what kind of person it belongs to.
[AttributeUsage(AttributeTargets.Property)]
public sealed class SettingIdNumberAttribute(string kindProperty) : Attribute
{
    /// The property to read the person kind from.
    public string KindProperty { get; } = kindProperty;
}

/// Bodies, site, zoning, contract and employer.
public sealed class ProjectInfoSettings
{
    [SettingSection("Proje", "Project")]
    [SettingLabel("Proje adı", "Project name")]
    public string ProjeAdi { get; set; } = "";

    [SettingLabel("Proje numarası", "Project number")]
    public string ProjeNo { get; set; } = "";

    [SettingLabel("Mal sahibi / işveren", "Client")]
    public string MalSahibi { get; set; } = "";

    /// <summary>
    /// nameof keeps the link to MalSahibiTuru correct if that property is renamed. A plain string
    /// would silently point at nothing.
    /// </summary>
    [SettingLabel("Mal sahibi TC kimlik / vergi no", "Client ID / tax number")]
    [SettingIdNumber(nameof(MalSahibiTuru))]
    public string MalSahibiKimlikNo { get; set; } = "";

    [SettingLabel("Mal sahibi vergi dairesi", "Client tax office")]
    [SettingInline("/")]
    public string MalSahibiVergiDairesi { get; set; } = "";

    /// <summary>
    /// Without an initializer the client kind starts at the enum's default value, while the
    /// contractor kind below is set to Tuzel explicitly.
    /// </summary>
    [SettingLabel("Mal sahibi türü", "Client type")]
    public PersonKind MalSahibiTuru { get; set; }

    /// <summary>
    /// The list starts empty rather than null, so Shares can total it before any shareholder is
    /// added.
    /// </summary>
    [SettingLabel("Hissedarlar", "Shareholders")]
    public List<Shareholder> Hissedarlar { get; set; } = new();

    [SettingLabel("Müteahhit", "Contractor")]
    public string Muteahhit { get; set; } = "";

    [SettingLabel("Müteahhit türü", "Contractor type")]
    public PersonKind MuteahhitTuru { get; set; } = PersonKind.Tuzel;

    /// <summary>
    /// Like the client ID, this field takes its person kind from a sibling property, here
    /// MuteahhitTuru.
    /// </summary>
    [SettingLabel("Müteahhit TC kimlik / vergi no", "Contractor ID / tax number")]
    [SettingIdNumber(nameof(MuteahhitTuru))]
    public string MuteahhitKimlikNo { get; set; } = "";

    [SettingLabel("Müteahhit vergi dairesi", "Contractor tax office")]
    [SettingInline("/")]
    public string MuteahhitVergiDairesi { get; set; } = "";

    [SettingLabel("Müteahhit YAMBİS yetki belge no", "Contractor YAMBİS licence no")]
    public string MuteahhitYambisNo { get; set; } = "";

    [SettingLabel("Mimar", "Architect")]
    public string Mimar { get; set; } = "";

    [SettingLabel("Yapı adı", "Building name")]
    public string YapiAdi { get; set; } = "";

    [SettingLabel("Proje durumu", "Project status")]
    public string Durum { get; set; } = "";

    /// Free text, never parsed.
    [SettingLabel("Tarih", "Issue date")]
    public string Tarih { get; set; } = "";

    [SettingSection("Yer", "Location",
        NoteTr = "Ada/Parsel komutu çalıştığında kendiliğinden dolar; elle de değiştirilebilir.",
        NoteEn = "Filled automatically by the Block/Parcel command; editable here.")]
    [SettingLabel("İl", "Province")]
    public string Il { get; set; } = "";

    [SettingLabel("İlçe", "District")]
    public string Ilce { get; set; } = "";

    [SettingLabel("Mahalle", "Neighbourhood")]
    public string Mahalle { get; set; } = "";

    [SettingLabel("Mevkii", "Locality")]
    public string Mevkii { get; set; } = "";

    [SettingLabel("Ada", "Block")]
    public string Ada { get; set; } = "";

    [SettingLabel("Parsel", "Parcel")]
    public string Parsel { get; set; } = "";

    [SettingLabel("Pafta", "Sheet")]
    public string Pafta { get; set; } = "";

    [SettingLabel("Nitelik", "Nature")]
    public string Nitelik { get; set; } = "";

    /// <summary>
    /// The parcel area stays as text and is parsed only inside ZoningCalculator, together with Taks
    /// and Kaks, when Zoning runs.
    /// </summary>
    [SettingLabel("Parsel alanı (m²)", "Parcel area (m²)")]
    public string ParselAlani { get; set; } = "";

    [SettingLabel("Adres", "Address", Multiline = true)]
    public string Adres { get; set; } = "";

    /// <summary>
    /// This is the raw ratio text that Zoning passes on. A blank value is handed over as it is.
    /// </summary>
    [SettingLabel("TAKS — taban alanı kat sayısı", "Site coverage ratio")]
    public string Taks { get; set; } = "";

    [SettingLabel("KAKS / Emsal", "Floor area ratio")]
    public string Kaks { get; set; } = "";

    [SettingSection("İmar durumu", "Zoning",
        NoteTr = "TAKS ve KAKS girilince izin verilen alanlar önizlemede hesaplanır.",
        NoteEn = "Entering the ratios computes the permitted areas in the preview.")]
    [SettingLabel("Yapı nizamı", "Building order")]
    public BuildingOrder Nizam { get; set; }

    /// <summary>
    /// Height, storeys and setbacks are kept as plain text, and no method here reads them.
    /// </summary>
    [SettingLabel("Hmax (m)", "Max height (m)")]
    public string HMax { get; set; } = "";

    [SettingLabel("Kat adedi", "Storeys")]
    public string KatAdedi { get; set; } = "";

    [SettingLabel("Ön bahçe çekme (m)", "Front setback (m)")]
    public string OnCekme { get; set; } = "";

    [SettingLabel("Yan bahçe çekme (m)", "Side setback (m)")]
    public string YanCekme { get; set; } = "";

    [SettingLabel("Arka bahçe çekme (m)", "Rear setback (m)")]
    public string ArkaCekme { get; set; } = "";

    [SettingLabel("İmar durumu no", "Zoning certificate no")]
    public string ImarDurumuNo { get; set; } = "";

    [SettingLabel("İmar durumu tarihi", "Zoning certificate date")]
    public string ImarDurumuTarihi { get; set; } = "";

    [SettingSection("Sözleşme", "Contract",
        NoteTr = "Kat karşılığı sözleşme tasarısının besleneceği alanlar. Paylar kesir (1/2) ya da yüzde (%50) yazılabilir.",
        NoteEn = "Fields the construction contract draft will draw on. Shares accept fractions (1/2) or percentages (50%).")]
    [SettingLabel("Sözleşme türü", "Contract type")]
    public ContractKind SozlesmeTuru { get; set; }

    /// <summary>
    /// This text goes to ContractShareCalculator.Fraction, which reads "a/b" forms and otherwise
    /// tries a ratio, so a mistyped value shows up as ShareUnreadable rather than an exception.
    /// </summary>
    [SettingLabel("Arsa sahibi payı", "Owner's share")]
    public string ArsaSahibiPayi { get; set; } = "";

    [SettingLabel("Müteahhit payı", "Contractor's share")]
    public string MuteahhitPayi { get; set; } = "";

    [SettingLabel("Sözleşme tarihi", "Contract date")]
    public string SozlesmeTarihi { get; set; } = "";

    [SettingLabel("Noter", "Notary")]
    public string Noter { get; set; } = "";

    [SettingLabel("Yevmiye no", "Notary record no")]
    public string YevmiyeNo { get; set; } = "";

    /// Permitted areas from the parcel area, TAKS and KAKS.
    public ZoningResult Zoning() => ZoningCalculator.Calculate(ParselAlani, Taks, Kaks);

    /// <summary>
    /// Each call parses the current share texts again, so the result follows any edit with no
    /// cached state to clear.
    /// </summary>
    public ContractSplit Contract() => ContractShareCalculator.Calculate(SozlesmeTuru, ArsaSahibiPayi, MuteahhitPayi);

    /// The shareholders' shares added up.
    public ShareTotal Shares() => ShareMath.Total(Hissedarlar);
}
