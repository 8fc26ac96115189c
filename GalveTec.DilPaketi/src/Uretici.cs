/*
 * Builds a localized resource folder from a Revit install. It copies the en-US folder to the
 * target, then runs each DLL's string table, dialogs and menus through translators backed by the
 * dictionary. Along the way it counts changed and total strings and collects rejected pairs. Qt
 * .qm files are taken from the first German, French or Italian folder present and rewritten with
 * only the entries the dictionary translates. SemaUret separately rewrites schema JSON files into
 * nl-NL folders. YapiyiDogrula then checks each generated DLL against its source for the same
 * string IDs in the same order and equal dialog and menu counts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace GalveTec.DilPaketi;

/// <summary>
/// Revit kurulumundan dil paketi üretir: kaynak DLL'lerinin dize tabloları,
/// pencereleri ve menüleri, Qt çevirileri ve şema (*.json) dosyaları.
/// </summary>
public sealed class Uretici
{
    /// <summary>
    /// Used as the folder name in schema target paths, and lowercased ("nl-nl") as the "locale"
    /// value written into each JSON file.
    /// </summary>
    public const string HedefYerel = "nl-NL";
    private const string KaynakYerel = "en-US";

    // Qt çeviri dosyaları; kurulumdaki başka bir dil klasöründen alınır.
    private static readonly string[] QtDosyalari = ["AdMaterialUI.qm", "AdUICore.qm"];

    /// <summary>
    /// Root of the Revit install; the en-US source folder and the Qt source folders are resolved
    /// beneath it.
    /// </summary>
    private string revitKlasoru;
    private Sozluk sozluk;

    public Uretici(string revitKlasoru, Sozluk sozluk)
    {
        this.revitKlasoru = revitKlasoru;
        this.sozluk = sozluk;
    }

    private string KaynakKlasor => Path.Combine(this.revitKlasoru, KaynakYerel);

    /// <summary>Kaynak dil klasörünü hedefe kopyalar; her DLL'in dize tablosunu,
    /// pencerelerini ve menülerini sözlükten çevirir, ardından Qt dosyalarını
    /// üretir.</summary>
    public UretimSonucu DilKlasoruUret(string hedefKlasor)
    {
        // Fails before anything is deleted, so an existing target folder survives a wrong install
        // path.
        if (!Directory.Exists(this.KaynakKlasor))
            throw new KaynakHatasi($"{this.KaynakKlasor} bulunamadı; Revit kurulum yolu doğru mu?");

        // Only top-level files are copied; DLLs are then edited in place in the target, and the
        // untouched source copy is what a failed file is restored from.
        KlasoruKopyala(this.KaynakKlasor, hedefKlasor);

        var degisenSayisi = 0;
        var dizgiSayisi = 0;
        var temizlenen = 0;
        var reddedilen = new List<string>();

        // Ordinal sorting makes the processing order, and so the order of the rejected list, the
        // same on every run.
        foreach (var dosya in Directory.GetFiles(hedefKlasor, "*.dll").OrderBy(x => x, StringComparer.Ordinal))
        {
            var ad = Path.GetFileName(dosya);

            // Returns null to mean "leave unchanged": no translation, a translation equal to the
            // source, or one rejected by Sozluk.Guvenli, which is also logged with both sides cut
            // to 60 characters. Lookups are keyed by this DLL's file name.
            string? YaziCevir(string yazi)
            {
                var c = this.sozluk.Bul(ad, yazi);
                if (c is null || c == yazi) return null;
                if (!Sozluk.Guvenli(yazi, c)) { reddedilen.Add($"{ad}: {Kisalt(yazi)} -> {Kisalt(c)}"); return null; }
                return c;
            }

            // Only the body is looked up; the shortcut part and remainder split off by
            // MenuYazisi.Ayir are reattached unchanged, so the accelerator survives translation.
            string? MenuCevir(string yazi)
            {
                // Kısayol niteleyicisi (&Delete (Del)) bozulmadan çevrilir.
                var (govde, kisayol, artik) = MenuYazisi.Ayir(yazi);
                // Yer tutucu öğeler çevrilmez.
                if (govde.Length == 0 || govde == "Placeholder" || govde == "PlaceHolder" || govde == "Empty Menu") return null;
                if (this.sozluk.Bul(ad, govde) is not { } c || c == govde) return null;
                if (!Sozluk.Guvenli(govde, c)) { reddedilen.Add($"{ad}: {Kisalt(govde)} -> {Kisalt(c)}"); return null; }
                return MenuYazisi.Birlestir(c, kisayol, artik);
            }

            try
            {
                // Each pass returns (changed, total) for its resource kind; all three edit the
                // same target file in sequence.
                var (d, t) = YaziTablosu.Cevir(dosya, YaziCevir);
                var (pd, pt) = Pencereler.Cevir(dosya, MenuCevir);
                var (md, mt) = Menuler.Cevir(dosya, MenuCevir);
                degisenSayisi += d + pd + md;
                dizgiSayisi += t + pt + mt;
                // Signature cleanup runs only when at least one resource changed (the &&
                // short-circuits), and temizlenen counts only files where Imza.Temizle reported
                // true.
                if (d + pd + md > 0 && Imza.Temizle(dosya))
                    temizlenen++;
            }
            catch (KaynakHatasi hata)
            {
                // The target DLL is overwritten with the source copy, discarding edits from
                // earlier passes; if a pass threw, this file's counts were never added since the
                // sums come after all three.
                File.Copy(Path.Combine(this.KaynakKlasor, ad), dosya, true);
                reddedilen.Add($"{ad}: {hata.Message}");
            }
        }

        // Qt counts accumulate into the same changed/total counters via ref.
        this.QtUret(hedefKlasor, ref degisenSayisi, ref dizgiSayisi);

        return new UretimSonucu(degisenSayisi, dizgiSayisi, reddedilen, temizlenen);
    }

    /// <summary>Üretilen dosyaları kaynaklarıyla karşılaştırır: yazı kimlikleri ve
    /// sırası, pencere/menü sayıları birebir aynı kalmalı.</summary>
    public static List<string> YapiyiDogrula(string revitKlasoru, string hedefKlasor)
    {
        var kaynak = Path.Combine(revitKlasoru, KaynakYerel);
        var sorun = new List<string>();
        foreach (var dosya in Directory.GetFiles(hedefKlasor, "*.dll").OrderBy(x => x, StringComparer.Ordinal))
        {
            var ad = Path.GetFileName(dosya);
            var kaynakDosya = Path.Combine(kaynak, ad);
            // A generated DLL with no same-named file in en-US is reported rather than compared.
            if (!File.Exists(kaynakDosya))
            {
                sorun.Add($"{ad}: kaynakta yok");
                continue;
            }
            List<(int Tur, ushort Kimlik)> once, sonra;
            int pOnce, mOnce;
            try
            {
                // Only (block, index) pairs in order are compared, not text, so translated strings
                // pass as long as the ID layout is unchanged.
                once = YaziTablosu.Oku(kaynakDosya).Select(x => (x.Blok, x.Indeks)).ToList();
                pOnce = Pencereler.Oku(kaynakDosya).Count;
                mOnce = Menuler.Oku(kaynakDosya).Count;
            }
            catch (KaynakHatasi) { continue; }
            try
            {
                sonra = YaziTablosu.Oku(dosya).Select(x => (x.Blok, x.Indeks)).ToList();
                var pSonra = Pencereler.Oku(dosya).Count;
                var mSonra = Menuler.Oku(dosya).Count;
                // At most one problem per file: counts are checked only when the ID sequence
                // matches.
                if (!once.SequenceEqual(sonra))
                    sorun.Add($"{ad}: yazı kümesi değişti ({once.Count} -> {sonra.Count})");
                else if (pOnce != pSonra || mOnce != mSonra)
                    sorun.Add($"{ad}: pencere {pOnce}->{pSonra}, menü {mOnce}->{mSonra}");
            }
            catch (KaynakHatasi hata)
            {
                sorun.Add($"{ad}: üretilen dosyanın kaynakları okunamıyor ({hata.Message})");
            }
        }
        return sorun;
    }

    /// <summary>Kurulumdaki ilk uygun dil klasörünün Qt dosyalarını okur, sözlükte
    /// çevirisi olan kayıtları hedef klasöre yazar.</summary>
    private void QtUret(string hedefKlasor, ref int degisen, ref int toplam)
    {
        // Fixed preference order; the folder is chosen only by whether AdMaterialUI.qm exists.
        // With none of them, no Qt files are written and the counts stay as they were.
        var kaynakDil = new[] { "de-DE", "fr-FR", "it-IT" }
            .FirstOrDefault(y => File.Exists(Path.Combine(this.revitKlasoru, y, QtDosyalari[0])));
        if (kaynakDil is null) return;

        foreach (var ad in QtDosyalari)
        {
            var yol = Path.Combine(this.revitKlasoru, kaynakDil, ad);
            // The second Qt file may be absent from the chosen folder; it is then skipped.
            if (!File.Exists(yol)) continue;
            var cevrilmis = new List<QmKaydi>();
            foreach (var kayit in Qm.Oku(yol))
            {
                // Every entry read counts toward the total, but only entries whose source text has
                // a non-empty dictionary translation are kept, so the output contains translated
                // entries only.
                toplam++;
                if (this.sozluk.Qt.TryGetValue(kayit.Kaynak, out var ceviri) && ceviri.Length > 0)
                {
                    cevrilmis.Add(kayit with { Ceviri = ceviri });
                    degisen++;
                }
            }
            // Written even when no entry was translated.
            Qm.Yaz(Path.Combine(hedefKlasor, ad), cevrilmis);
        }
    }

    /// <summary>Şema deposundaki İngilizce *.json dosyalarını sözlükle çevirip
    /// hedef köke Hollandaca klasörlerine yazar.</summary>
    public SemaSonucu SemaUret(string semaDeposu, string hedefKok)
    {
        var cevrilen = 0;
        var toplam = 0;
        var dosyalar = new List<string>();
        // Joins the segment arrays onto the repository and target roots and adds that folder's
        // counts. Each output path is recorded with the target segments prefixed, e.g. file p
        // under ["unit","unit","nl-NL"] becomes unit/unit/nl-NL/p.
        void Derle(string[] kaynak, string[] hedef, Func<string, string?> adaGore, Func<string, string?>? yaziyaGore = null, bool altKlasorlerle = false)
        {
            var (c, t, d) = SemaKlasoru(Path.Combine([semaDeposu, .. kaynak]), Path.Combine([hedefKok, .. hedef]), adaGore, yaziyaGore, altKlasorlerle);
            cevrilen += c;
            toplam += t;
            dosyalar.AddRange(d.Select(x => string.Join('/', [..hedef, x])));
        }

        // Grup dosyaları ada göre, kategori ve birim dosyaları İngilizce yazıya göre çevrilir.
        foreach (var (ad, kaynak, hedef) in new (string Ad, string[] Kaynak, string[] Hedef)[]
            {
                ("parameter.group", ["parameter", "en-us", "group"], ["parameter", HedefYerel, "group"]),
                ("revit.group", ["revit", "group", "en-us"], ["revit", "group", HedefYerel]),
            })
        {
            // A missing mapping gives an empty dictionary, so every lookup is null and files are
            // rewritten with only the locale changed, counted in the total but not as translated.
            var esleme = this.sozluk.Sema.GetValueOrDefault(ad) ?? new Dictionary<string, string>();
            // The key is the relative path without ".json" and without its last '-' suffix.
            Derle(kaynak, hedef, adaGore: adi => esleme.GetValueOrDefault(SurumsuzAd(adi)));
        }
        // These folders have no name mapping; the "name" constant is translated by its English
        // text through Ortak.
        foreach (var kok in new[]
            {
                new[] { "revit", "category", "family" },
                new[] { "revit", "category", "local" },
                new[] { "revit", "category", "domain" },
                new[] { "unit", "unit" },
            })
            Derle([.. kok, "en-us"], [.. kok, HedefYerel], adaGore: _ => null, yaziyaGore: ingilizce => this.sozluk.Ortak.GetValueOrDefault(ingilizce));

        // Spec files use both lookups and include subfolders; a name-mapping hit wins and the
        // English-text lookup is then never consulted.
        var olcu = this.sozluk.Sema.GetValueOrDefault("spec") ?? new Dictionary<string, string>();
        Derle(["spec", "en-us"], ["spec", HedefYerel],
            adaGore: yol => olcu.GetValueOrDefault(SurumsuzAd(yol)),
            yaziyaGore: ingilizce => this.sozluk.Ortak.GetValueOrDefault(ingilizce),
            altKlasorlerle: true);

        return new SemaSonucu(cevrilen, toplam, dosyalar);
    }

    /// <summary>Bir klasördeki *.json dosyalarını çevirir: ad eşlemesi varsa "name"
    /// sabitinin değeri ondan, yoksa İngilizce yazıya göre gelir.</summary>
    private static (int Cevrilen, int Toplam, List<string> Dosyalar) SemaKlasoru(string kaynakKlasor, string hedefKlasor,
        Func<string, string?> adaGore, Func<string, string?>? yaziyaGore, bool altKlasorlerle)
    {
        var dosyalar = new List<string>();
        // A missing source folder yields zeros and creates nothing in the target.
        if (!Directory.Exists(kaynakKlasor)) return (0, 0, dosyalar);

        var cevrilen = 0;
        var toplam = 0;
        foreach (var dosya in Directory.GetFiles(kaynakKlasor, "*.json",
                     altKlasorlerle ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                     .OrderBy(x => x, StringComparer.Ordinal))
        {
            // Separators are normalized to '/' so mapping keys and recorded paths look the same on
            // any OS.
            var goreli = Path.GetRelativePath(kaynakKlasor, dosya).Replace('\\', '/');
            using var belge = JsonDocument.Parse(File.ReadAllText(dosya));
            var kok = belge.RootElement;
            toplam++;
            // E.g. "a/b-2.json" becomes "a/b-2", which adaGore callers then reduce to "a/b".
            var govdeAdi = adaGore(goreli[..^".json".Length]);
            // A mapped name marks the file as translated even if the file has no "name" constant
            // or the value is unchanged.
            var degisti = govdeAdi is not null;

            using var bellek = new MemoryStream();
            // The document is rebuilt, not patched: only origin, locale and each constant's id and
            // value are written, and values are read as strings or null.
            using (var yazar = new Utf8JsonWriter(bellek, new JsonWriterOptions { Indented = true }))
            {
                yazar.WriteStartObject();
                yazar.WriteString("origin", kok.TryGetProperty("origin", out var origin) ? origin.GetString() : null);
                yazar.WriteString("locale", HedefYerel.ToLowerInvariant());
                yazar.WriteStartArray("constants");
                if (kok.TryGetProperty("constants", out var sabitler))
                    foreach (var sabit in sabitler.EnumerateArray())
                    {
                        var sabitAdi = sabit.TryGetProperty("id", out var id) ? id.GetString() : null;
                        var deger = sabit.TryGetProperty("value", out var v) ? v.GetString() : null;
                        // Only the constant with id "name" and a non-null value is replaced; all
                        // others are written as they were.
                        if (sabitAdi == "name" && deger is not null)
                        {
                            if (govdeAdi is not null)
                                deger = govdeAdi;
                            else if (yaziyaGore?.Invoke(deger) is { } yerine)
                            {
                                deger = yerine;
                                degisti = true;
                            }
                        }
                        yazar.WriteStartObject();
                        yazar.WriteString("id", sabitAdi);
                        yazar.WriteString("value", deger);
                        yazar.WriteEndObject();
                    }
                yazar.WriteEndArray();
                yazar.WriteEndObject();
            }

            // Keeps the file's relative subfolder; the file name itself is passed through
            // SemaDeposu.EkAdi.
            var hedefDosya = Path.Combine(hedefKlasor, Path.GetDirectoryName(goreli.Replace('/', Path.DirectorySeparatorChar)) ?? "",
                SemaDeposu.EkAdi(Path.GetFileName(dosya)));
            // Creates any missing subfolders; an existing file at that path is overwritten.
            Directory.CreateDirectory(Path.GetDirectoryName(hedefDosya)!);
            File.WriteAllBytes(hedefDosya, bellek.ToArray());
            dosyalar.Add(Path.GetRelativePath(hedefKlasor, hedefDosya).Replace('\\', '/'));
            if (degisti) cevrilen++;
        }

        return (cevrilen, toplam, dosyalar);
    }

    /// <summary>Adın son '-' işaretinden sonraki sürüm sonekini atar.</summary>
    private static string SurumsuzAd(string ad)
        => ad.LastIndexOf('-') is >= 0 and var i ? ad[..i] : ad;

    /// <summary>
    /// Recursively deletes the target first, so nothing from an earlier run remains; source
    /// subfolders are not copied.
    /// </summary>
    private static void KlasoruKopyala(string kaynak, string hedef)
    {
        if (Directory.Exists(hedef)) Directory.Delete(hedef, true);
        Directory.CreateDirectory(hedef);
        foreach (var dosya in Directory.GetFiles(kaynak))
            File.Copy(dosya, Path.Combine(hedef, Path.GetFileName(dosya)), true);
    }

    /// <summary>
    /// Keeps rejection log lines short: 60 characters plus an ellipsis.
    /// </summary>
    private static string Kisalt(string yazi) => yazi.Length > 60 ? yazi[..60] + "…" : yazi;
}
