/*
 * Loads the project information element's built-in fields and its shared parcel, owner and zoning
 * parameters into a ProjectInfoSettings object, so the window opens with the stored values.
 * Preview derives zoning areas, a shareholder total and a contract split from those settings and
 * turns them into display rows and warnings without touching the model. Execute writes each
 * changed built-in field one at a time, then sends every shared field in one dictionary to
 * ParcelParameters.Write. Each enum is stored as text: a Parse method reads it and a matching Text
 * method writes it, so values survive a save and reload. Text is picked per language by L.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Core.ProjectInfo;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Revit.Adapter.Commands
{
    /// <summary>
    /// Proje Bilgileri: mal sahibi, ada/parsel, adres ve imar durumu tek formda.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public sealed class ProjectInfoCommand : GalveTecExternalCommand
    {
        public override string Id => "galvetec.project-info";

        public override LocalizedText DisplayName => new LocalizedText(
            Tr: "Proje Bilgileri",
            En: "Project Info");

        public override LocalizedText Description => new LocalizedText(
            Tr: "Mal sahibi, ada/parsel, adres ve imar durumu (TAKS/KAKS) tek pencerede; izin verilen alanları hesaplar.",
            En: "Client, parcel, address and zoning (ratios) in one window; computes the permitted areas.");

        public override string TabKey => "galvetec.mimari";
        public override string PanelKey => "mimari.proje";
        public override string IconKey => "project_info";
        /// <summary>
        /// The casts in PrepareSettings, Preview and Execute assume the framework hands over an
        /// instance of this type; any other object throws InvalidCastException.
        /// </summary>
        public override Type SettingsType => typeof(ProjectInfoSettings);

        public override void PrepareSettings(ICommandContext context, object settings)
        {
            // The context must be the Revit-specific one because the document is only reachable
            // through it; a plain ICommandContext fails this cast.
            var revit = (IRevitCommandContext)context;
            // Pencere boş başlamıyor; bilgi taşında kayıtlı değerler açıldığında olduğu gibi geri geliyor.
            Fill((ProjectInfoSettings)settings, revit.Document.ProjectInformation);
        }

        /// <summary>
        /// Bilgi taşındaki yerleşik ve paylaşılan alanları yeni bir ayar nesnesine okur.
        /// </summary>
        public static ProjectInfoSettings ReadFromModel(Element information)
        {
            // Uses the same Fill mapping as PrepareSettings, so a settings object read here
            // matches what the window would show for the same model.
            var typed = new ProjectInfoSettings();
            Fill(typed, information);
            return typed;
        }

        /// <summary>
        /// Every value comes through BuiltIn or Shared, which return "" for a missing parameter or
        /// a non-string value. No field assigned here is left null, and the Length and Trim calls
        /// in Preview and AddIdWarning rely on that.
        /// </summary>
        private static void Fill(ProjectInfoSettings typed, Element information)
        {
            // Built-in fields are read by their Revit parameter id, so they exist on every project
            // information element and need no shared-parameter setup.
            typed.ProjeAdi = BuiltIn(information, BuiltInParameter.PROJECT_NAME);
            typed.ProjeNo = BuiltIn(information, BuiltInParameter.PROJECT_NUMBER);
            typed.MalSahibi = BuiltIn(information, BuiltInParameter.CLIENT_NAME);
            typed.Mimar = BuiltIn(information, BuiltInParameter.ARCHITECT_NAME);
            typed.YapiAdi = BuiltIn(information, BuiltInParameter.BUILDING_NAME);
            typed.Durum = BuiltIn(information, BuiltInParameter.PROJECT_STATUS);
            typed.Tarih = BuiltIn(information, BuiltInParameter.PROJECT_ISSUE_DATE);
            typed.Adres = BuiltIn(information, BuiltInParameter.PROJECT_ADDRESS);

            // The fallback decides the kind when the stored text starts with neither "Tüzel" nor
            // "Gerçek", for example on a new model with an empty parameter. The client defaults to
            // Gercek here, while the contractor on the line marked below defaults to Tuzel.
            typed.MalSahibiTuru = ParseKind(Shared(information, ParcelParameters.MalSahibiTuru), PersonKind.Gercek);
            typed.MalSahibiKimlikNo = Shared(information, ParcelParameters.MalSahibiKimlikNo);
            typed.MalSahibiVergiDairesi = Shared(information, ParcelParameters.MalSahibiVergiDairesi);
            typed.Muteahhit = Shared(information, ParcelParameters.Muteahhit);
            typed.MuteahhitTuru = ParseKind(Shared(information, ParcelParameters.MuteahhitTuru), PersonKind.Tuzel);
            typed.MuteahhitKimlikNo = Shared(information, ParcelParameters.MuteahhitKimlikNo);
            typed.MuteahhitVergiDairesi = Shared(information, ParcelParameters.MuteahhitVergiDairesi);
            typed.MuteahhitYambisNo = Shared(information, ParcelParameters.MuteahhitYambisNo);
            // All shareholders live in one text parameter. ShareholderText.Read splits it back
            // into rows, and Execute writes it with ShareholderText.Write, so both must agree on
            // the format.
            typed.Hissedarlar = ShareholderText.Read(Shared(information, ParcelParameters.Hissedarlar)).ToList();
            // Unrecognised or empty text becomes ContractKind.None, which Preview shows as an
            // empty contract row.
            typed.SozlesmeTuru = ParseContractKind(Shared(information, ParcelParameters.SozlesmeTuru));
            typed.ArsaSahibiPayi = Shared(information, ParcelParameters.ArsaSahibiPayi);
            typed.MuteahhitPayi = Shared(information, ParcelParameters.MuteahhitPayi);
            typed.SozlesmeTarihi = Shared(information, ParcelParameters.SozlesmeTarihi);
            typed.Noter = Shared(information, ParcelParameters.Noter);
            typed.YevmiyeNo = Shared(information, ParcelParameters.YevmiyeNo);
            typed.Il = Shared(information, ParcelParameters.Il);
            typed.Ilce = Shared(information, ParcelParameters.Ilce);
            typed.Mahalle = Shared(information, ParcelParameters.Mahalle);
            typed.Mevkii = Shared(information, ParcelParameters.Mevkii);
            typed.Ada = Shared(information, ParcelParameters.Ada);
            typed.Parsel = Shared(information, ParcelParameters.Parsel);
            typed.Pafta = Shared(information, ParcelParameters.Pafta);
            typed.Nitelik = Shared(information, ParcelParameters.Nitelik);
            // The settings field ParselAlani is stored in the shared parameter
            // ParcelParameters.Alan, so the names differ on the two sides of the mapping.
            typed.ParselAlani = Shared(information, ParcelParameters.Alan);
            typed.Nizam = ParseOrder(Shared(information, ParcelParameters.Nizam));
            typed.Taks = Shared(information, ParcelParameters.Taks);
            typed.Kaks = Shared(information, ParcelParameters.Kaks);
            typed.HMax = Shared(information, ParcelParameters.HMax);
            typed.KatAdedi = Shared(information, ParcelParameters.KatAdedi);
            typed.OnCekme = Shared(information, ParcelParameters.OnCekme);
            typed.YanCekme = Shared(information, ParcelParameters.YanCekme);
            typed.ArkaCekme = Shared(information, ParcelParameters.ArkaCekme);
            typed.ImarDurumuNo = Shared(information, ParcelParameters.ImarDurumuNo);
            typed.ImarDurumuTarihi = Shared(information, ParcelParameters.ImarDurumuTarihi);
        }

        /// <summary>
        /// Read-only: it computes zoning, shares and contract from the settings alone. The model is
        /// not opened here, so unsaved edits in the window are what get previewed.
        /// </summary>
        public override PreviewResult Preview(ICommandContext context, object settings)
        {
            var typed = (ProjectInfoSettings)settings;
            var zoning = typed.Zoning();
            var shares = typed.Shares();
            var contract = typed.Contract();

            // Row replaces any empty value with "—". Missing areas or ratios therefore show a dash
            // instead of a blank cell.
            var rows = new List<PreviewRow>
            {
                Row(context, "Mal sahibi", "Client",
                    typed.MalSahibi.Length > 0 ? $"{typed.MalSahibi} ({ShareholderText.KindText(typed.MalSahibiTuru)})" : ""),
                Row(context, "Müteahhit", "Contractor",
                    typed.Muteahhit.Length > 0 ? $"{typed.Muteahhit} ({ShareholderText.KindText(typed.MuteahhitTuru)})" : ""),
                Row(context, "Hissedar", "Shareholders",
                    typed.Hissedarlar.Count > 0
                        ? L(context, $"{typed.Hissedarlar.Count} kişi · toplam {shares.Text}", $"{typed.Hissedarlar.Count} people · total {shares.Text}")
                        : L(context, "Ortaklık yok (tek malik)", "No co-ownership (single owner)")),
                Row(context, "Sözleşme", "Contract",
                    typed.SozlesmeTuru == ContractKind.None
                        ? ""
                        : $"{ContractKindText(typed.SozlesmeTuru)} — {L(context, "arsa", "owner")} {contract.ArsaSahibiText} / {L(context, "müteahhit", "contractor")} {contract.MuteahhitText}"),
                Row(context, "Parsel alanı", "Parcel area", Area(zoning.ParcelAreaM2)),
                Row(context, "TAKS", "Site coverage ratio", Ratio(zoning.Taks)),
                Row(context, "KAKS / Emsal", "Floor area ratio", Number(zoning.Kaks)),
                Row(context, "İzin verilen taban alanı", "Permitted footprint", Area(zoning.AllowedFootprintM2)),
                Row(context, "İzin verilen toplam inşaat alanı", "Permitted total floor area", Area(zoning.AllowedTotalM2)),
                Row(context, "Emsal / TAKS — kabaca kat", "Ratio quotient — rough storeys", Number(zoning.ImpliedStoreys))
            };

            // Warnings are collected in a fixed order: zoning first, then shareholder problems,
            // contract problems and the two ID number checks. The zoning caveat comes last.
            var warnings = zoning.Warnings.Select(w => WarningText(context, w)).ToList();
            warnings.AddRange(shares.Problems.Select(p => ShareWarningText(context, p, shares)));
            warnings.AddRange(contract.Problems.Select(p => ContractWarningText(context, p, contract)));
            AddIdWarning(context, warnings, typed.MalSahibi, typed.MalSahibiKimlikNo, typed.MalSahibiTuru, L(context, "Mal sahibi", "Client"));
            AddIdWarning(context, warnings, typed.Muteahhit, typed.MuteahhitKimlikNo, typed.MuteahhitTuru, L(context, "Müteahhit", "Contractor"));
            // The caveat about the plain multiplication only appears when at least one permitted
            // area was computed. If the parcel area or both ratios are unusable, there is no
            // number to qualify.
            if (zoning.AllowedFootprintM2.HasValue || zoning.AllowedTotalM2.HasValue)
            {
                warnings.Add(L(context,
                    "Hesap yalnız parsel alanı ile katsayıların çarpımıdır. Çekme mesafeleri, çatı arası ve iskân edilebilirlik yorumu bu sayıya girmez.",
                    "These are the parcel area times the ratios only. Setbacks, attic space and habitability rules are not taken into account."));
            }

            // An empty warning list is passed as null rather than as an empty list.
            return new PreviewResult(DisplayName, rows, warnings.Count > 0 ? warnings : null);
        }

        public override ExecutionResult Execute(ICommandContext context, object settings)
        {
            var typed = (ProjectInfoSettings)settings;
            var revit = (IRevitCommandContext)context;
            var document = revit.Document;
            var information = document.ProjectInformation;

            // The zoning result is needed twice: for the computed area parameters written below
            // and for the summary message.
            var zoning = typed.Zoning();
            var written = new List<string>();

            // Labels are literal Turkish strings regardless of context.Language, so the "written"
            // list in the result message stays Turkish even in an English session.
            WriteBuiltIn(information, BuiltInParameter.PROJECT_NAME, typed.ProjeAdi, "Proje adı", written);
            WriteBuiltIn(information, BuiltInParameter.PROJECT_NUMBER, typed.ProjeNo, "Proje numarası", written);
            WriteBuiltIn(information, BuiltInParameter.CLIENT_NAME, typed.MalSahibi, "Mal sahibi", written);
            WriteBuiltIn(information, BuiltInParameter.ARCHITECT_NAME, typed.Mimar, "Mimar", written);
            WriteBuiltIn(information, BuiltInParameter.BUILDING_NAME, typed.YapiAdi, "Yapı adı", written);
            WriteBuiltIn(information, BuiltInParameter.PROJECT_STATUS, typed.Durum, "Durum", written);
            WriteBuiltIn(information, BuiltInParameter.PROJECT_ISSUE_DATE, typed.Tarih, "Tarih", written);
            WriteBuiltIn(information, BuiltInParameter.PROJECT_ADDRESS, typed.Adres, "Adres", written);

            // Shares and contract are recomputed from the settings here rather than taken from
            // Preview, so Execute does not depend on Preview having run.
            var shares = typed.Shares();
            var contract = typed.Contract();
            // Keys are ParcelParameter objects and values are the exact text stored. Enum fields
            // go through ShareholderText.KindText, ContractKindText and OrderText, whose output
            // the Parse methods in Fill read back; for example, BuildingOrder.Ikiz is written as
            // "İkiz nizam", which ParseOrder maps back to Ikiz.
            var parameters = new Dictionary<ParcelParameter, string>
            {
                [ParcelParameters.MalSahibiTuru] = ShareholderText.KindText(typed.MalSahibiTuru),
                [ParcelParameters.MalSahibiKimlikNo] = typed.MalSahibiKimlikNo,
                [ParcelParameters.MalSahibiVergiDairesi] = typed.MalSahibiVergiDairesi,
                [ParcelParameters.Muteahhit] = typed.Muteahhit,
                [ParcelParameters.MuteahhitTuru] = ShareholderText.KindText(typed.MuteahhitTuru),
                [ParcelParameters.MuteahhitKimlikNo] = typed.MuteahhitKimlikNo,
                [ParcelParameters.MuteahhitVergiDairesi] = typed.MuteahhitVergiDairesi,
                [ParcelParameters.MuteahhitYambisNo] = typed.MuteahhitYambisNo,
                [ParcelParameters.SozlesmeTuru] = ContractKindText(typed.SozlesmeTuru),
                [ParcelParameters.ArsaSahibiPayi] = contract.ArsaSahibi.HasValue ? contract.ArsaSahibiText : typed.ArsaSahibiPayi,
                [ParcelParameters.MuteahhitPayi] = contract.Muteahhit.HasValue ? contract.MuteahhitText : typed.MuteahhitPayi,
                [ParcelParameters.SozlesmeTarihi] = typed.SozlesmeTarihi,
                [ParcelParameters.Noter] = typed.Noter,
                [ParcelParameters.YevmiyeNo] = typed.YevmiyeNo,
                [ParcelParameters.Hissedarlar] = ShareholderText.Write(typed.Hissedarlar),
                [ParcelParameters.HisseToplami] = typed.Hissedarlar.Count > 0 ? shares.Text : "",
                [ParcelParameters.Il] = typed.Il,
                [ParcelParameters.Ilce] = typed.Ilce,
                [ParcelParameters.Mahalle] = typed.Mahalle,
                [ParcelParameters.Mevkii] = typed.Mevkii,
                [ParcelParameters.Ada] = typed.Ada,
                [ParcelParameters.Parsel] = typed.Parsel,
                [ParcelParameters.Pafta] = typed.Pafta,
                [ParcelParameters.Nitelik] = typed.Nitelik,
                [ParcelParameters.Alan] = typed.ParselAlani,
                [ParcelParameters.Nizam] = OrderText(typed.Nizam),
                [ParcelParameters.Taks] = typed.Taks,
                [ParcelParameters.Kaks] = typed.Kaks,
                [ParcelParameters.HMax] = typed.HMax,
                [ParcelParameters.KatAdedi] = typed.KatAdedi,
                [ParcelParameters.OnCekme] = typed.OnCekme,
                [ParcelParameters.YanCekme] = typed.YanCekme,
                [ParcelParameters.ArkaCekme] = typed.ArkaCekme,
                [ParcelParameters.ImarDurumuNo] = typed.ImarDurumuNo,
                [ParcelParameters.ImarDurumuTarihi] = typed.ImarDurumuTarihi,
                // Hesaplanan sınırlar sayı olarak da yazılıyor.
                [ParcelParameters.IzinliTabanAlani] = Area(zoning.AllowedFootprintM2),
                [ParcelParameters.IzinliToplamAlan] = Area(zoning.AllowedTotalM2)
            };

            // Built-in fields have already been set by this point. A failure below therefore
            // leaves the identity fields changed while the shared ones are not, which is what the
            // failure message states.
            ParcelParameters.WriteReport report;
            try
            {
                // Only Revit's ApplicationException is caught. Any other exception type from Write
                // propagates out of Execute.
                report = ParcelParameters.Write(document, revit.UiApplication.Application, parameters);
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException ex)
            {
                context.LogError("Proje Bilgileri: paylaşılan parametreler yazılamadı.", ex);
                return ExecutionResult.Fail(new LocalizedText(
                    Tr: "Yer ve imar alanları yazılamadı; ayrıntı günlükte. Kimlik alanları yazıldı.",
                    En: "Location and zoning fields could not be written; see the log. Identity fields were written."));
            }

            // Each message group is added only when it has entries, so a run that changed nothing
            // produces no identity or location lines.
            var messages = new List<string>();
            if (written.Count > 0)
                messages.Add(L(context, $"Proje kimliği: {string.Join(", ", written)}.", $"Project identity: {string.Join(", ", written)}."));
            if (report.Written.Count > 0)
                messages.Add(L(context, $"Yer ve imar: {string.Join(", ", report.Written)}.", $"Location and zoning: {string.Join(", ", report.Written)}."));
            // Skipped fields are both logged and shown to the user, and the message names
            // read-only parameters and name clashes as the reasons.
            if (report.Skipped.Count > 0)
            {
                context.LogInfo("Proje Bilgileri: yazılamayan alanlar: " + string.Join(", ", report.Skipped));
                messages.Add(L(context, $"Yazılamadı (salt okunur ya da ad çakışması): {string.Join(", ", report.Skipped)}.",
                    $"Not written (read-only or name clash): {string.Join(", ", report.Skipped)}."));
            }

            // The property pattern matches only a non-null AllowedTotalM2, binding its value to
            // total. For example, 750.0 is formatted with N2 as "750.00" in a culture using a
            // point as decimal separator.
            var summary = zoning.AllowedTotalM2 is { } total
                ? L(context, $"Proje bilgileri kaydedildi. İzin verilen toplam inşaat alanı {total:N2} m².", $"Project information saved. Permitted total floor area {total:N2} m².")
                : L(context, "Proje bilgileri kaydedildi.", "Project information saved.");

            // The summary has already been localised by L, so the same string fills both the
            // Turkish and English slots.
            return ExecutionResult.Ok(new LocalizedText(summary, summary), messages);
        }

        /// <summary>Proje bilgileri taşında tek bir yerleşik alanı okur; alan yoksa boş döner.</summary>
        private static string BuiltIn(Element information, BuiltInParameter parameter)
            => information.get_Parameter(parameter)?.AsString() ?? "";

        /// <summary>Paylaşılan bir parametreyi ada göre okur (bkz. <see cref="ParcelParameters"/>); yoksa boş döner.</summary>
        private static string Shared(Element information, ParcelParameter parameter)
            => information.LookupParameter(parameter.Name)?.AsString() ?? "";

        /// <summary>Yerleşik bir bilgi taşı alanını yazar; değişen alanın etiketini listeye ekler.</summary>
        private static void WriteBuiltIn(Element information, BuiltInParameter builtIn, string value, string label, List<string> written)
        {
            // get_Parameter returns null when the element lacks this built-in parameter. Both that
            // case and a read-only parameter are skipped silently, and the field is simply not
            // listed as written.
            var parameter = information.get_Parameter(builtIn);
            if (parameter is null || parameter.IsReadOnly)
                return;

            // Değer zaten aynıysa bilgi taşını gereksiz yere değiştirme.
            if ((parameter.AsString() ?? "") == value)
                return;

            // Set reports failure by returning false. Only fields that Revit actually accepted are
            // added to the written list.
            if (parameter.Set(value))
                written.Add(label);
        }

        /// <summary>
        /// Matching is by case-insensitive prefix after trimming. Each prefix is the start of the
        /// matching ContractKindText output; for example, "Yap-sat" maps to BuildAndSell. Any other
        /// text falls through to None.
        /// </summary>
        private static ContractKind ParseContractKind(string text)
        {
            var t = text.Trim();
            if (t.StartsWith("Kat karşılığı", StringComparison.OrdinalIgnoreCase)) return ContractKind.FlatForLand;
            if (t.StartsWith("Arsa sahibi", StringComparison.OrdinalIgnoreCase)) return ContractKind.BuiltByOwner;
            if (t.StartsWith("Yap-sat", StringComparison.OrdinalIgnoreCase)) return ContractKind.BuildAndSell;
            if (t.StartsWith("Hasılat", StringComparison.OrdinalIgnoreCase)) return ContractKind.RevenueShare;
            return ContractKind.None;
        }

        /// <summary>
        /// ContractKind.None and any unlisted value give "", so a model with no contract stores an
        /// empty text parameter.
        /// </summary>
        private static string ContractKindText(ContractKind kind) => kind switch
        {
            ContractKind.FlatForLand => "Kat karşılığı inşaat",
            ContractKind.BuiltByOwner => "Arsa sahibi kendi yapıyor",
            ContractKind.BuildAndSell => "Yap-sat",
            ContractKind.RevenueShare => "Hasılat paylaşımı",
            _ => ""
        };

        /// <summary>
        /// Only the leading word decides the kind: "Tüzel kişi" gives Tuzel, and empty or unknown
        /// text returns the caller's fallback.
        /// </summary>
        private static PersonKind ParseKind(string text, PersonKind fallback)
        {
            var t = text.Trim();
            if (t.StartsWith("Tüzel", StringComparison.OrdinalIgnoreCase)) return PersonKind.Tuzel;
            if (t.StartsWith("Gerçek", StringComparison.OrdinalIgnoreCase)) return PersonKind.Gercek;
            return fallback;
        }

        /// <summary>
        /// Unlike the prefix matching above, this needs an exact, case-sensitive match after
        /// trimming, though both the long form ("Blok nizam") and the short form ("Blok") are
        /// accepted. Anything else becomes Unspecified.
        /// </summary>
        private static BuildingOrder ParseOrder(string text)
        {
            switch (text.Trim())
            {
                case "Ayrık nizam" or "Ayrık": return BuildingOrder.Ayrik;
                case "Bitişik nizam" or "Bitişik": return BuildingOrder.Bitisik;
                case "Blok nizam" or "Blok": return BuildingOrder.Blok;
                case "İkiz nizam" or "İkiz": return BuildingOrder.Ikiz;
                default: return BuildingOrder.Unspecified;
            }
        }

        /// <summary>
        /// Writes only the long forms, and Unspecified becomes "". After a save and reload, a short
        /// form typed into the model comes back as its long form.
        /// </summary>
        private static string OrderText(BuildingOrder order) => order switch
        {
            BuildingOrder.Ayrik => "Ayrık nizam",
            BuildingOrder.Bitisik => "Bitişik nizam",
            BuildingOrder.Blok => "Blok nizam",
            BuildingOrder.Ikiz => "İkiz nizam",
            _ => ""
        };

        /// <summary>
        /// A null value becomes "", which Row shows as a dash and Execute stores as empty text.
        /// Area appends " m²"; for example, 150.0 gives "150.00 m²" in a culture using a point as
        /// decimal separator.
        /// </summary>
        private static string Area(double? value) => value is { } v ? $"{v:N2} m²" : "";
        private static string Ratio(double? value) => value is { } v ? $"{v:N2}" : "";
        private static string Number(double? value) => value is { } v ? $"{v:N2}" : "";

        /// <summary>
        /// Maps each ZoningWarning to a message for the current language. A value not listed here
        /// yields an empty string.
        /// </summary>
        private static string WarningText(ICommandContext context, ZoningWarning warning) => warning switch
        {
            ZoningWarning.ParcelAreaMissing => L(context,
                "Parsel alanı okunamadı; izin verilen alanlar hesaplanamadı. Ada/Parsel komutunu çalıştırın ya da alanı elle girin.",
                "The parcel area could not be read, so permitted areas were not computed. Run Block/Parcel or type the area."),
            ZoningWarning.TaksOutOfRange => L(context,
                "TAKS 0 ile 1 arasında olmalı (örn. 0,30 ya da %30). Girilen değer yok sayıldı.",
                "The site coverage ratio must be between 0 and 1 (e.g. 0.30 or 30%). The entered value was ignored."),
            ZoningWarning.KaksNotPositive => L(context,
                "KAKS sıfırdan büyük olmalı. Girilen değer yok sayıldı.",
                "The floor area ratio must be greater than zero. The entered value was ignored."),
            ZoningWarning.KaksBelowTaks => L(context,
                "Emsal TAKS'tan küçük — tek kat bile izin verilen taban alanını dolduramaz. Değerleri gözden geçirin.",
                "The floor area ratio is below the coverage ratio — even one storey exceeds it. Check the values."),
            _ => ""
        };

        /// <summary>
        /// The check is skipped entirely when the name is blank, so an ID number entered without a
        /// name is never validated.
        /// </summary>
        private static void AddIdWarning(ICommandContext context, List<string> warnings, string name, string idNumber, PersonKind kind, string role)
        {
            if (name.Trim().Length == 0) return;
            // The expected digit count in the message follows the kind: 10 for Tuzel, 11 for any
            // other kind.
            var label = TurkishIdNumber.LabelFor(kind);
            var problem = TurkishIdNumber.Check(idNumber, kind) switch
            {
                IdNumberState.NotDigits => L(context, $"{role} {label} alanında rakam dışı karakter var.", $"The {role} {label} field contains non-digit characters."),
                IdNumberState.WrongLength => L(context, $"{role} {label} hane sayısı yanlış ({(kind == PersonKind.Tuzel ? 10 : 11)} hane olmalı).", $"The {role} {label} has the wrong number of digits ({(kind == PersonKind.Tuzel ? 10 : 11)} expected)."),
                IdNumberState.ChecksumFailed => L(context, $"{role} TC kimlik numarasının sağlaması tutmuyor; bir hane yanlış girilmiş olabilir.", $"The {role} ID number fails its checksum; a digit may be mistyped."),
                _ => ""
            };
            // An empty problem string means Check returned a state other than the three handled
            // ones, so no warning is added.
            if (problem.Length > 0)
                warnings.Add(problem);
        }

        /// <summary>
        /// TotalNotWhole quotes contract.ToplamText, so the message shows the actual sum of the two
        /// shares.
        /// </summary>
        private static string ContractWarningText(ICommandContext context, ContractProblem problem, ContractSplit contract) => problem switch
        {
            ContractProblem.SharesMissing => L(context, "Sözleşme kat karşılığı seçildi ama paylar girilmedi.", "The contract is flat-for-land but the shares were not entered."),
            ContractProblem.ShareUnreadable => L(context, "Sözleşme payı okunamadı. Kesir (1/2) ya da yüzde (%50) yazın.", "A contract share could not be read. Use a fraction (1/2) or a percentage (50%)."),
            ContractProblem.TotalNotWhole => L(context, $"Arsa sahibi ve müteahhit payları toplamı {contract.ToplamText} — 1/1 etmiyor.", $"The owner's and contractor's shares total {contract.ToplamText} — not 1/1."),
            _ => ""
        };

        /// <summary>
        /// The two totals messages quote total.Text. For rows with an invalid numerator or
        /// denominator, the texts state that the row was left out of the total.
        /// </summary>
        private static string ShareWarningText(ICommandContext context, ShareProblem problem, ShareTotal total) => problem switch
        {
            ShareProblem.NameMissing => L(context, "Adı boş bırakılmış hissedar satırı var.", "A shareholder row has no name."),
            ShareProblem.DenominatorInvalid => L(context, "Paydası boş ya da sıfır olan hissedar satırı var; o satır toplama katılmadı.", "A shareholder row has an empty or zero denominator; it was left out of the total."),
            ShareProblem.NumeratorInvalid => L(context, "Payı boş ya da sıfır olan hissedar satırı var; o satır toplama katılmadı.", "A shareholder row has an empty or zero numerator; it was left out of the total."),
            ShareProblem.TotalBelowWhole => L(context, $"Hisseler toplamı {total.Text} — 1/1 etmiyor, pay eksik görünüyor.", $"The shares total {total.Text} — they do not add up to 1/1."),
            ShareProblem.TotalAboveWhole => L(context, $"Hisseler toplamı {total.Text} — 1/1'i aşıyor.", $"The shares total {total.Text} — they exceed 1/1."),
            ShareProblem.TooLargeToAdd => L(context, "Paydalar toplanamayacak kadar büyük; hisseleri sadeleştirerek girin.", "The denominators are too large to add; enter the shares in reduced form."),
            ShareProblem.IdNumberInvalid => L(context, "Hissedar tablosunda kimlik/vergi numarası hatalı olan satır var.", "A shareholder row has an invalid ID or tax number."),
            ShareProblem.IdNumberDuplicated => L(context, "Aynı kimlik/vergi numarası birden çok hissedar satırında girilmiş; aynı kişinin payı iki kez sayılıyor olabilir.", "The same ID/tax number appears in more than one shareholder row; one person's share may be counted twice."),
            _ => ""
        };

        /// <summary>
        /// Any empty value is shown as "—".
        /// </summary>
        private static PreviewRow Row(ICommandContext context, string tr, string en, string value)
            => new(L(context, tr, en), "", value.Length > 0 ? value : "—");

        /// <summary>
        /// Any language other than Turkish gets the English text.
        /// </summary>
        private static string L(ICommandContext context, string tr, string en)
            => context.Language != AppLanguage.Turkish ? en : tr;
    }
}
