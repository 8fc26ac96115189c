/*
 * Declares the fixed set of shared parameters that hold parcel, owner, contractor, contract and
 * zoning data on a Revit project's Project Information, and writes values into them. Each
 * parameter is a static ParcelParameter built once with its own GUID, and All gathers them into
 * one list. Write takes a caller-supplied map from parameter to text. It binds through
 * SharedParameterBinder only the parameters that Project Information does not yet show by name,
 * then sets each value and reports which names were written and which were skipped. Because it
 * binds and sets values, Write changes the document and must run inside an open Revit transaction.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using GalveTec.Core.Parcel;

namespace GalveTec.Revit.Adapter.Services;

/// <summary>
/// TKGM parsel sorgusundan doldurulan proje parametreleri. Proje bilgisine
/// yazılır, çünkü bunlar tek bir projeye aittir ve proje dosyasıyla birlikte gezer.
///
/// Paylaşılan parametreler kullanılır ve her birinin GUID'i sabittir: aynı proje
/// ileride başka bir makinede açılsa da aynı parametre aranır, kopya çıkmaz.
/// </summary>
public static class ParcelParameters
{
    /// <summary>
    /// Every parameter in this class is declared with ParameterKind.Text, so the numbers, dates and
    /// ratios below are all kept as text and Write passes them to Parameter.Set as strings.
    /// </summary>
    public static ParcelParameter Il { get; } = new(
        "İl", new Guid("6b1f2a47-0c53-4d18-9e26-7a4c85b0d931"),
        "Parselin bulunduğu il (TKGM).", ParameterKind.Text);
    public static ParcelParameter Ilce { get; } = new(
        "İlçe", new Guid("9d4c7e85-1b30-4a69-8f52-c3e7096ab148"),
        "Parselin bulunduğu ilçe (TKGM).", ParameterKind.Text);
    public static ParcelParameter Mahalle { get; } = new(
        "Mahalle", new Guid("2f8a6d19-7c45-4e83-b071-5d92ac6ef304"),
        "Parselin bulunduğu mahalle (TKGM).", ParameterKind.Text);
    public static ParcelParameter Mevkii { get; } = new(
        "Mevkii", new Guid("c5e30b78-4a91-4276-9d38-16f4b8025ea7"),
        "Parselin mevkii (TKGM).", ParameterKind.Text);
    public static ParcelParameter Ada { get; } = new(
        "Ada", new Guid("81b94f26-3d07-4c5a-a2e9-7b50186cd4f3"),
        "Ada numarası (TKGM).", ParameterKind.Text);
    public static ParcelParameter Parsel { get; } = new(
        "Parsel", new Guid("47a2c6d0-9e18-4b73-85f1-2093ade7b6c5"),
        "Parsel numarası (TKGM).", ParameterKind.Text);
    public static ParcelParameter Pafta { get; } = new(
        "Pafta", new Guid("e0374b1c-6a28-495d-b8e7-4f10d27a9b63"),
        "Pafta adı (TKGM).", ParameterKind.Text);
    public static ParcelParameter Nitelik { get; } = new(
        "Nitelik", new Guid("3c8e5a72-b940-4f16-9207-6de184bc05a9"),
        "Taşınmazın niteliği (TKGM).", ParameterKind.Text);
    /// <summary>
    /// The area is text, not a number; nothing in this class parses it or checks its unit, so a
    /// caller's string such as "1250.40" is passed to Set as given.
    /// </summary>
    public static ParcelParameter Alan { get; } = new(
        "Parsel Alanı", new Guid("b62d1907-5f83-4ea4-9c50-78a31e6db245"),
        "Tapudaki parsel alanı (m²).", ParameterKind.Text);
    public static ParcelParameter Koordinat { get; } = new(
        "Koordinat Sistemi", new Guid("7e15c384-2ab6-4093-8d7f-51940c6ae832"),
        "Parselin çizildiği dilim (TUREF/TM, EPSG).", ParameterKind.Text);

    /// <summary>
    /// Bilginin alındığı tarih. Bu tarih olmadan eski veri ile yeni çekilmiş
    /// veri birbirinden ayrılamaz.
    /// </summary>
    public static ParcelParameter SorguTarihi { get; } = new(
        "Parsel Sorgu Tarihi", new Guid("d938ba50-46c7-41e2-b619-0f875ac3e174"),
        "Parsel bilgisinin TKGM'den alındığı tarih.", ParameterKind.Text);

    /// <summary>
    /// Mal sahibi/müteahhit rolleri.
    /// </summary>
    public static ParcelParameter MalSahibiTuru { get; } = new(
        "Mal Sahibi Türü", new Guid("4f8e1b92-7d05-43a6-9c18-2be70a53d6f1"),
        "Gerçek kişi / tüzel kişi.", ParameterKind.Text);
    /// <summary>
    /// Owner and contractor identity numbers are plain text; no format or length check on them
    /// happens in this class.
    /// </summary>
    public static ParcelParameter MalSahibiKimlikNo { get; } = new(
        "Mal Sahibi Kimlik No", new Guid("2d70b8a4-1e93-4c67-85fa-940c31d7e5b8"),
        "TC kimlik ya da vergi numarası.", ParameterKind.Text);
    public static ParcelParameter Muteahhit { get; } = new(
        "Müteahhit", new Guid("9b13ce40-52f8-4179-a63d-08e4c9157b2a"),
        "Yapı müteahhidi.", ParameterKind.Text);
    public static ParcelParameter MuteahhitKimlikNo { get; } = new(
        "Müteahhit Kimlik No", new Guid("f5813c02-6b4d-49a1-97e3-0c26ab74e9d3"),
        "TC kimlik ya da vergi numarası.", ParameterKind.Text);
    public static ParcelParameter MalSahibiVergiDairesi { get; } = new(
        "Mal Sahibi Vergi Dairesi", new Guid("7ac4e103-58b2-4d7f-9061-c3e8241b5d79"),
        "Vergi dairesi adı.", ParameterKind.Text);
    public static ParcelParameter MuteahhitVergiDairesi { get; } = new(
        "Müteahhit Vergi Dairesi", new Guid("b81d5620-3f47-4ac9-8e35-06df9127ca48"),
        "Vergi dairesi adı.", ParameterKind.Text);
    public static ParcelParameter MuteahhitYambisNo { get; } = new(
        "Müteahhit YAMBİS No", new Guid("46e2039c-7b81-4f5d-a2c0-95810be7d364"),
        "Yapı Müteahhitliği Bilişim Sistemi yetki belgesi numarası.", ParameterKind.Text);
    public static ParcelParameter MuteahhitTuru { get; } = new(
        "Müteahhit Türü", new Guid("e752a0d6-3184-4cb9-85f7-61d09b3ea247"),
        "Gerçek kişi / tüzel kişi.", ParameterKind.Text);

    // Ortaklık.
    public static ParcelParameter Hissedarlar { get; } = new(
        "Hissedarlar", new Guid("06fa9c58-b721-4e3d-90a4-57c8e1b6403d"),
        "Ortaklık varsa hissedarlar ve tapudaki pay/payda oranları.", ParameterKind.Text);
    /// <summary>
    /// The 1/1 rule is not enforced here; Write stores whatever sum text the caller supplies,
    /// including one that differs from 1/1.
    /// </summary>
    public static ParcelParameter HisseToplami { get; } = new(
        "Hisse Toplamı", new Guid("bd4071e3-9a56-4802-b1cf-3e70852d9a64"),
        "Hisselerin toplamı (1/1 olmalıdır).", ParameterKind.Text);

    // Sözleşme. Kat karşılığı / yap-sat / kendi arsası; hangisi olduğu ve
    // paylarla tarihi burada tutulur.
    public static ParcelParameter SozlesmeTuru { get; } = new(
        "Sözleşme Türü", new Guid("ca6b2f17-8043-4d95-b6e2-71fa03c85d49"),
        "Kat karşılığı / yap-sat / kendi arsası.", ParameterKind.Text);
    public static ParcelParameter ArsaSahibiPayi { get; } = new(
        "Arsa Sahibi Payı", new Guid("3e94d1b8-570a-42f6-8c03-9bd17ea256cf"),
        "Sözleşmede arsa sahibine düşen pay.", ParameterKind.Text);
    public static ParcelParameter MuteahhitPayi { get; } = new(
        "Müteahhit Payı", new Guid("78c05e3a-b269-4f81-9047-2ad6c31be5f0"),
        "Sözleşmede müteahhide düşen pay.", ParameterKind.Text);
    public static ParcelParameter SozlesmeTarihi { get; } = new(
        "Sözleşme Tarihi", new Guid("91af6c25-4e70-43db-8592-0c7b8e14fa63"),
        "Sözleşmenin tarihi.", ParameterKind.Text);
    public static ParcelParameter Noter { get; } = new(
        "Noter", new Guid("5b28e097-1df4-4a63-b7c5-86e0239d7a41"),
        "Sözleşmenin düzenlendiği noter.", ParameterKind.Text);
    public static ParcelParameter YevmiyeNo { get; } = new(
        "Yevmiye No", new Guid("d0637fb5-2c98-451e-a834-6f19b07ec528"),
        "Noter yevmiye numarası.", ParameterKind.Text);

    /// <summary>
    /// İmar parametreleri. İmar durumu belgesine aittir; belgenin numarası ve
    /// tarihiyle birlikte tutulur.
    /// </summary>
    public static ParcelParameter Nizam { get; } = new(
        "Yapı Nizamı", new Guid("5a207c69-8e34-4b1f-a7d0-93c6e2185b47"),
        "Ayrık / bitişik / blok / ikiz nizam.", ParameterKind.Text);
    /// <summary>
    /// TAKS and KAKS are text, so IzinliTabanAlani and IzinliToplamAlan are not recomputed when
    /// these change; they stay consistent only if the caller writes all of them together.
    /// </summary>
    public static ParcelParameter Taks { get; } = new(
        "TAKS", new Guid("f14b8d03-72a5-496e-8c31-05ed7b2a9364"),
        "Taban alanı kat sayısı.", ParameterKind.Text);
    public static ParcelParameter Kaks { get; } = new(
        "KAKS", new Guid("29c6e7b1-4038-4da5-9e82-b7130fa6c5d8"),
        "Kat alanı kat sayısı (emsal).", ParameterKind.Text);
    public static ParcelParameter HMax { get; } = new(
        "Hmax", new Guid("8340af96-1c72-4e5b-b09d-6a48e23715c0"),
        "İzin verilen en yüksek yapı yüksekliği.", ParameterKind.Text);
    public static ParcelParameter KatAdedi { get; } = new(
        "Kat Adedi", new Guid("6cd1e948-b350-42a7-81f6-4e29b70d8a35"),
        "İzin verilen kat adedi.", ParameterKind.Text);
    public static ParcelParameter OnCekme { get; } = new(
        "Ön Bahçe Çekme", new Guid("b7502e13-9a6c-4b8e-8d47-13f0c95a2e68"),
        "Ön bahçe çekme mesafesi (m).", ParameterKind.Text);
    public static ParcelParameter YanCekme { get; } = new(
        "Yan Bahçe Çekme", new Guid("0e93d7a5-46b8-41c2-97e5-28d1fb604a73"),
        "Yan bahçe çekme mesafesi (m).", ParameterKind.Text);
    public static ParcelParameter ArkaCekme { get; } = new(
        "Arka Bahçe Çekme", new Guid("d48c1607-35e9-4a72-b8f1-6092ce7a4b15"),
        "Arka bahçe çekme mesafesi (m).", ParameterKind.Text);
    public static ParcelParameter ImarDurumuNo { get; } = new(
        "İmar Durumu No", new Guid("31f7a2c8-0d64-4e19-85b3-7ac96e04d251"),
        "İmar durumu belgesi numarası.", ParameterKind.Text);
    public static ParcelParameter ImarDurumuTarihi { get; } = new(
        "İmar Durumu Tarihi", new Guid("a6b04e52-8137-49cd-92f0-5e8b16c7a340"),
        "İmar durumu belgesinin tarihi.", ParameterKind.Text);

    // Türetilmiş alanlar: parsel alanı × katsayı.
    public static ParcelParameter IzinliTabanAlani { get; } = new(
        "İzin Verilen Taban Alanı", new Guid("7215fc08-4a93-4e6d-b071-9c8e3a5d6420"),
        "Parsel alanı × TAKS (m²).", ParameterKind.Text);
    /// <summary>
    /// Both derived values arrive from the caller like any other entry; the descriptions imply 500
    /// m² × KAKS 1.5 = 750 m², yet nothing here computes or checks that product.
    /// </summary>
    public static ParcelParameter IzinliToplamAlan { get; } = new(
        "İzin Verilen Toplam İnşaat Alanı", new Guid("c803b5d9-6e41-42a8-9137-0fb5ae62c784"),
        "Parsel alanı × KAKS (m²).", ParameterKind.Text);

    /// <summary>
    /// Static initializers run in declaration order, so All must stay below every property it
    /// lists; moved above them, it would capture null entries. It holds all 39 parameters once
    /// each, grouped differently from the declarations, and Write does not consult it.
    /// </summary>
    public static IReadOnlyList<ParcelParameter> All { get; } =
    [
        Il, Ilce, Mahalle, Mevkii, Ada, Parsel, Pafta, Nitelik, Alan, Koordinat,
        SorguTarihi,
        MalSahibiTuru, MalSahibiKimlikNo, MalSahibiVergiDairesi,
        Muteahhit, MuteahhitTuru, MuteahhitKimlikNo, MuteahhitVergiDairesi, MuteahhitYambisNo,
        Hissedarlar, HisseToplami,
        SozlesmeTuru, ArsaSahibiPayi, MuteahhitPayi, SozlesmeTarihi, Noter, YevmiyeNo,
        Nizam, Taks, Kaks, HMax, KatAdedi, OnCekme, YanCekme, ArkaCekme,
        ImarDurumuNo, ImarDurumuTarihi, IzinliTabanAlani, IzinliToplamAlan,
    ];

    /// <summary>
    /// Yazma özeti: hangi parametre yazıldı, hangisi yazılamadı.
    /// </summary>
    public sealed record WriteReport(
        IReadOnlyList<string> Written,
        IReadOnlyList<string> Skipped);

    /// <summary>
    /// Group name handed to SharedParameterBinder for every parameter this class binds.
    /// </summary>
    private const string GroupName = "GalveTec Parsel";

    /// <summary>
    /// Parsel parametrelerini proje bilgisine yazar. Proje bilgisinde henüz
    /// bulunmayan parametreler önce bağlanır; bulunamayan, salt okunur olan ya da
    /// değeri atanamayan parametreler atlanmış olarak bildirilir.
    /// </summary>
    public static WriteReport Write(
        Document document,
        Autodesk.Revit.ApplicationServices.Application application,
        IReadOnlyDictionary<ParcelParameter, string> values)
    {
        // Project Information is the single element these parameters live on; every lookup and Set
        // below targets it.
        var info = document.ProjectInformation;

        // Names are added in the dictionary's enumeration order, so the report follows the order
        // of the caller's map.
        var written = new List<string>();
        var skipped = new List<string>();

        // Proje bilgisinde henüz olmayanlar
        var missing = values.Keys.Where(parameter => info.LookupParameter(parameter.Name) is null).ToList();

        // Lookup is by name, so a parameter already present under the same name counts as bound
        // whatever its GUID. Bind is skipped entirely when every key is present, and an empty map
        // reaches neither Bind nor the loop and returns two empty lists.
        if (missing.Count > 0)
        {
            // Only the missing subset is passed to Bind.
            Bind(document, application, missing);
        }

        foreach (var (parameter, value) in values)
        {
            // Looked up again because the first lookup ran before binding; if binding did not make
            // the name visible, target is still null here.
            var target = info.LookupParameter(parameter.Name);

            // The checks short-circuit, so Set is tried only on an existing, writable parameter,
            // and a false return from Set also counts as skipped. Example: three entries where one
            // name failed to bind and one is read-only give one name in Written and two in
            // Skipped.
            if (target is null || target.IsReadOnly || !target.Set(value))
            {
                // Skipping does not stop the loop, so one failure never prevents the remaining
                // values from being written.
                skipped.Add(parameter.Name);
            }
            else
            {
                written.Add(parameter.Name);
            }
        }

        // Every key lands in exactly one of the two lists, so Written.Count + Skipped.Count equals
        // values.Count.
        return new WriteReport(written, skipped);
    }

    /// <summary>
    /// Fixes the category to Project Information and the group to GroupName, so every binding from
    /// this class targets the same category and group.
    /// </summary>
    private static void Bind(
        Document document,
        Autodesk.Revit.ApplicationServices.Application application,
        IReadOnlyList<ParcelParameter> parameters) =>
        SharedParameterBinder.Bind(document, application, BuiltInCategory.OST_ProjectInformation, GroupName, parameters);
}
