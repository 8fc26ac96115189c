/*
 * Defines the built-in permit document checklists as static data. A template holds ordered groups,
 * and each group holds ordered items with a dotted id and a Turkish title. Only one template, for
 * Yalova, is defined, and Find looks it up by id. Items leave most options at their defaults and
 * set only what differs: document form, extra integer values, copy count, a condition, a signature
 * requirement or a drawing flag.
 */
namespace GalveTec.Core.PermitDocuments;

/// <summary>
/// Hazır evrak listeleri.
/// </summary>
public static class PermitTemplates
{
    /// <summary>
    /// The match is an exact, case-sensitive string comparison against Yalova.Id, so "Yalova" or "
    /// yalova" returns null, as does any other id. A null id also returns null rather than
    /// throwing.
    /// </summary>
    public static PermitTemplate? Find(string id) => id == Yalova.Id ? Yalova : null;

    /// <summary>
    /// The static initializer builds this once, so every access returns the same instance. It has
    /// eight groups and 55 items. Each item id begins with its group id and a dot, as in
    /// "owner.deed_copy", which keeps same-named items such as the three residence entries apart.
    /// Forms set explicitly are Copy, Original, Notarized and Any, and zoning_status and
    /// setting_out_sketch also pass two integers positionally after the form. All ten items under
    /// projects require a signature, eight set Copies, and five are drawings. Only the power of
    /// attorney carries a condition.
    /// </summary>
    public static PermitTemplate Yalova { get; } = new(
        "yalova",
        "Yalova — Ruhsat Başvurusu Evrak Listesi",
        new[]
        {
            new PermitGroupTemplate("accountant", "Müteahhit Muhasebecisi Evrakları", new[]
            {
                new PermitItemTemplate("accountant.permit_notice_form", "Ruhsat Bildirim Formu"),
                new PermitItemTemplate("accountant.e_notice_contract", "E-Bildirim Sözleşmesi"),
            }),
            new PermitGroupTemplate("owner", "Mal Sahibi Evrakları", new[]
            {
                new PermitItemTemplate("owner.deed_copy", "Tapu Fotokopisi", DocumentForm.Copy),
                new PermitItemTemplate("owner.deed_record", "Yeni Tarihli Tapu Kaydı"),
                new PermitItemTemplate("owner.zoning_status", "İmar Durumu", DocumentForm.Original, 1, 12),
                new PermitItemTemplate("owner.level_plan", "Plan Kote (Onaylı)"),
                new PermitItemTemplate("owner.setting_out_sketch", "Yapı Aplikasyon Krokisi", DocumentForm.Any, 1, 6),
                new PermitItemTemplate("owner.residence", "Mal Sahibi İkamet"),
                new PermitItemTemplate("owner.id_copy", "Mal Sahibi Kimlik Fotokopisi", DocumentForm.Copy),
                new PermitItemTemplate("owner.power_of_attorney", "Vekaletname", Condition: "Hissedar var ise"),
            }),
            new PermitGroupTemplate("contractor", "Yapı Müteahhit Evrakları", new[]
            {
                new PermitItemTemplate("contractor.owner_contract", "Mal Sahibi ile Sözleşme", DocumentForm.Notarized),
                new PermitItemTemplate("contractor.undertaking", "Müteahhit Taahhütnamesi", DocumentForm.Notarized),
                new PermitItemTemplate("contractor.id_copy", "Müteahhit Nüfus Cüzdan Fotokopisi", DocumentForm.Copy),
                new PermitItemTemplate("contractor.trade_gazette", "Müteahhit Resmi Gazete"),
                new PermitItemTemplate("contractor.residence", "Müteahhit İkametgah"),
                new PermitItemTemplate("contractor.tax_plate", "Müteahhit Vergi Levhası"),
                new PermitItemTemplate("contractor.activity_certificate", "Müteahhit Faaliyet Belgesi", DocumentForm.Original),
                new PermitItemTemplate("contractor.signature_circular", "Müteahhit İmza Sirküsü"),
                new PermitItemTemplate("contractor.authorization", "Müteahhit Yetki Belgesi"),
                new PermitItemTemplate("contractor.health_safety_plan", "Sağlık Güvenlik Planı"),
            }),
            new PermitGroupTemplate("foreman", "Yapı Kalfası Evrakları", new[]
            {
                new PermitItemTemplate("foreman.certificate", "Kalfa Belgesi"),
                new PermitItemTemplate("foreman.contract", "Kalfa Sözleşmesi"),
                new PermitItemTemplate("foreman.electrician", "Elektrik Tesisatçı Evrakları"),
            }),
            new PermitGroupTemplate("designer", "Proje Müellifi Evrakları", new[]
            {
                new PermitItemTemplate("designer.architect_undertaking", "Mimari Proje Müellif Taahhütnamesi"),
                new PermitItemTemplate("designer.architect_registration", "Mimar Büro Tescil Belgesi"),
                new PermitItemTemplate("designer.civil_registration", "İnş. Müh. Büro Tescil"),
                new PermitItemTemplate("designer.civil_undertaking", "İnş. Müh. Taahhütname"),
                new PermitItemTemplate("designer.mechanical_registration", "Makine Müh. Büro Tescil"),
                new PermitItemTemplate("designer.mechanical_undertaking", "Makine Müh. Taahhütname"),
                new PermitItemTemplate("designer.electrical_registration", "Elektrik Müh. Büro Tescil"),
                new PermitItemTemplate("designer.electrical_undertaking", "Elektrik Müh. Taahhütname"),
                new PermitItemTemplate("designer.survey_registration", "HUS (Harita Müh. Oda Tescil Belgesi)"),
            }),
            new PermitGroupTemplate("site_chief", "Şantiye Şefi Evrakları", new[]
            {
                new PermitItemTemplate("site_chief.diploma_copy", "Şantiye Şefi Diploma Fotokopisi", DocumentForm.Copy),
                new PermitItemTemplate("site_chief.signature_declaration", "Şantiye Şefi İmza Beyannamesi"),
                new PermitItemTemplate("site_chief.residence", "Şantiye Şefi İkametgah"),
                new PermitItemTemplate("site_chief.id_copy", "Şantiye Şefi Nüfus Cüzdan Fotokopisi", DocumentForm.Copy),
                new PermitItemTemplate("site_chief.undertaking", "Şantiye Şefi Taahhütnamesi"),
                new PermitItemTemplate("site_chief.service_contract", "Şantiye Şefi Hizmet Sözleşmesi"),
            }),
            new PermitGroupTemplate("projects", "İstenilen Projeler", new[]
            {
                new PermitItemTemplate("projects.architectural", "Mimari Proje", Copies: 4, RequiresSignature: true, IsDrawing: true),
                new PermitItemTemplate("projects.structural", "Statik Proje", Copies: 4, RequiresSignature: true, IsDrawing: true),
                new PermitItemTemplate("projects.structural_calc", "Statik Hesap", Copies: 2, RequiresSignature: true),
                new PermitItemTemplate("projects.soil_report", "Zemin Etüt Raporu", Copies: 2, RequiresSignature: true),
                new PermitItemTemplate("projects.scaffolding", "İskele Projesi", Copies: 4, RequiresSignature: true, IsDrawing: true),
                new PermitItemTemplate("projects.scaffolding_calc", "İskele Hesap", Copies: 2, RequiresSignature: true),
                new PermitItemTemplate("projects.electrical", "Elektrik Projesi (TEDAŞ Onaylı)", Copies: 4, RequiresSignature: true, IsDrawing: true),
                new PermitItemTemplate("projects.mechanical", "Mekanik Projeler", Copies: 4, RequiresSignature: true, IsDrawing: true),
                new PermitItemTemplate("projects.acoustic", "Akustik Proje", RequiresSignature: true),
                new PermitItemTemplate("projects.waterproofing_report", "Su Yalıtım Raporu", RequiresSignature: true),
            }),
            new PermitGroupTemplate("inspection", "Yapı Denetim Evrakları", new[]
            {
                new PermitItemTemplate("inspection.yibf_contract", "YİBF Sözleşmesi"),
                new PermitItemTemplate("inspection.inspector_documents", "Denetçi Evrakları (Harita Müh. – Jeoloji Müh.)"),
                new PermitItemTemplate("inspection.receipt", "Dekont"),
                new PermitItemTemplate("inspection.project_control_form", "Proje Kontrol Formu"),
                new PermitItemTemplate("inspection.work_safety", "İş Güvenliği"),
                new PermitItemTemplate("inspection.site_handover", "İş Yeri Teslim"),
                new PermitItemTemplate("inspection.construction_contract", "Yapım Sözleşmesi"),
            }),
        });
}
