using System.Text.Json;
using System.Text.RegularExpressions;

namespace GalveTec.DilPaketi;

/// <summary>
/// İngilizce arayüz metinlerinden çeviri karşılıklarına sözlük. Bir klasördeki
/// <c>*.tr.json</c> dosyalarından yüklenir: <c>sema.tr.json</c> (<see cref="Sema"/>),
/// <c>qt.tr.json</c> (<see cref="Qt"/>), <c>ortak*.tr.json</c> (<see cref="Ortak"/>);
/// geri kalan her dosya kendi adıyla anılan dosyaya özgü bir tablo olur.
/// </summary>
public sealed class Sozluk
{
    private static Regex YerTutucu() => YerTutucuDeseni;
    /// <summary>
    /// Matches %1 or %1!d! style inserts, printf-style specifiers such as %-5.2f, and {0} style
    /// inserts.
    /// </summary>
    private static readonly Regex YerTutucuDeseni = new(
        @"%(?:\d+(?:![^!]*!)?|[-+0#]*\d*(?:\.\d+)?[a-zA-Z])|\{\d+\}",
        RegexOptions.Compiled);

    private readonly Dictionary<string, string> _ortak = new(StringComparer.Ordinal);

    private readonly Dictionary<string, Dictionary<string, string>> _dosyaya =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary><c>ortak*.tr.json</c> dosyalarından birleştirilen, her dosyada geçerli karşılıklar.</summary>
    public IReadOnlyDictionary<string, string> Ortak => _ortak;

    /// <summary>
    /// <c>sema.tr.json</c> dosyasından okunan, belge adına göre gruplanmış karşılıklar.
    /// </summary>
    public IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> Sema { get; private set; } =
        new Dictionary<string, IReadOnlyDictionary<string, string>>(StringComparer.Ordinal);

    /// <summary>
    /// <c>qt.tr.json</c> dosyasından okunan karşılıklar; anahtarlar Ordinal karşılaştırılır.
    /// </summary>
    public IReadOnlyDictionary<string, string> Qt { get; private set; } =
        new Dictionary<string, string>(StringComparer.Ordinal);

    public static Sozluk Yukle(string klasor)
    {
        var sozluk = new Sozluk();
        // Ordinal ordering makes load order fixed: for a duplicate key, the later file's value
        // wins in the shared and per-file tables.
        foreach (var yol in Directory.GetFiles(klasor, "*.tr.json").OrderBy(x => x, StringComparer.Ordinal))
        {
            // Dosya adından .tr.json atılır; kalan kısım tablonun adıdır.
            var tabloAdi = Path.GetFileName(yol)[..^".tr.json".Length];
            // A ".tohum" file feeds the same table as its plain name; for example x.tohum.tr.json
            // merges into table "x".
            if (tabloAdi.EndsWith(".tohum", StringComparison.Ordinal))
                tabloAdi = tabloAdi[..^".tohum".Length];
            if (tabloAdi.Equals("sema", StringComparison.OrdinalIgnoreCase))
            {
                // A second sema file would replace the first completely rather than merge with it;
                // the same holds for qt.
                sozluk.Sema = IcIceOku(yol);
                continue;
            }
            var dosya = Oku(yol);
            if (tabloAdi.Equals("qt", StringComparison.OrdinalIgnoreCase))
            {
                sozluk.Qt = dosya;
                continue;
            }
            if (tabloAdi.StartsWith("ortak", StringComparison.OrdinalIgnoreCase))
            {
                foreach (var (anahtar, deger) in dosya)
                    sozluk._ortak[anahtar] = deger;
                continue;
            }
            if (!sozluk._dosyaya.TryGetValue(tabloAdi, out var liste))
                sozluk._dosyaya[tabloAdi] = liste = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var (anahtar, deger) in dosya)
                liste[anahtar] = deger;
        }
        return sozluk;
    }

    /// <summary>
    /// Metnin karşılığı: önce <paramref name="dosyaAdi"/> adlı tabloda aranır,
    /// orada yoksa ortak tablodan alınır.
    /// </summary>
    public string? Bul(string dosyaAdi, string yazi) =>
        _dosyaya.TryGetValue(dosyaAdi, out var liste) && liste.TryGetValue(yazi, out var deger)
            ? deger : _ortak.GetValueOrDefault(yazi);

    /// <summary>
    /// <paramref name="hedef"/> çevirisi, <paramref name="kaynak"/> ile aynı yer tutucuları
    /// ve aynı satır sayısını taşıyorsa güvenlidir.
    /// </summary>
    public static bool Guvenli(string kaynak, string hedef)
    {
        // The sort makes placeholder order irrelevant while keeping counts; for example "{0} of
        // {1}" against "{1} / {0}" passes, but a dropped or doubled "{0}" fails.
        var kaynakTutuculari = YerTutucu().Matches(kaynak).Select(m => m.Value).Order(StringComparer.Ordinal);
        var hedefTutuculari = YerTutucu().Matches(hedef).Select(m => m.Value).Order(StringComparer.Ordinal);
        return kaynakTutuculari.SequenceEqual(hedefTutuculari, StringComparer.Ordinal)
            && kaynak.Count(c => c == '\n') == hedef.Count(c => c == '\n');
    }

    private static Dictionary<string, string> Oku(string yol)
    {
        using var belge = JsonDocument.Parse(File.ReadAllText(yol),
            new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
        var sozluk = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var eleman in belge.RootElement.EnumerateObject())
        {
            // Non-string values are skipped; GetString throws on numbers or objects, so a
            // non-string value stops the load.
            if (eleman.Value.GetString() is { } deger)
                sozluk[eleman.Name] = deger;
        }
        return sozluk;
    }

    private static Dictionary<string, IReadOnlyDictionary<string, string>> IcIceOku(string yol)
    {
        using var belge = JsonDocument.Parse(File.ReadAllText(yol),
            new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
        var cikti = new Dictionary<string, IReadOnlyDictionary<string, string>>(StringComparer.Ordinal);
        foreach (var eleman in belge.RootElement.EnumerateObject())
        {
            var belgeSozlugu = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var alan in eleman.Value.EnumerateObject())
            {
                if (alan.Value.GetString() is { } deger)
                    belgeSozlugu[alan.Name] = deger;
            }
            cikti[eleman.Name] = belgeSozlugu;
        }
        return cikti;
    }
}
