using System.Text.Json;

namespace GalveTec.DilPaketi;

/// <summary>
/// Revit'in yerel klasörlerindeki json şemaları önek-ekleme stratejisiyle çevrilir.
/// Kurulum hiçbir Autodesk dosyasının adına yazmaz, yalnız önekli dosyalar koyar;
/// geri dönüş planı depo ile yedeği karşılaştırarak hazırlanır.
/// </summary>
public static class SemaDeposu
{
    /// <summary>
    /// Dosya adının önüne eklenen önek. Paketin sahipliğinin işareti: onu
    /// taşıyanların hepsi bu pakete aittir ve geri dönüş bu işareti okur.
    /// </summary>
    public const string EkOnEki = "zz-galvetec-";

    /// <summary>Paketin yerleştiği yerel klasörün adı.</summary>
    private const string Yerel = "nl-NL";
    /// <summary>
    /// Name of the English locale folder; only used to build the sibling path that a nl-NL file is
    /// checked against.
    /// </summary>
    private const string IngilizceYerel = "en-us";

    /// <summary>Dosyanın kurulum tarafından konduğunu söyleyen davranışlar bu ölçüte bakar.</summary>
    public static bool EkMi(string yol) =>
        Path.GetFileName(yol).StartsWith(EkOnEki, StringComparison.OrdinalIgnoreCase);

    /// <summary>Orijinal dosya adının depoda taşıdığı önekli ad.</summary>
    public static string EkAdi(string ozgunDosyaAdi) => EkOnEki + ozgunDosyaAdi;

    /// <summary>
    /// Bir sürümün üretilmiş şemalarını depoya, <b>Autodesk'in yanı sıra</b> koyar.
    /// Yalnız önekli dosyalar kopyalanır; eksik klasörler açılır ve kaydedilir.
    /// </summary>
    /// <param name="uretilenKok">Oluşturucunun yazdığı mutlak <c>Revit</c> kökü.</param>
    public static SemaEkKaydi EkleriKur(string uretilenKok, string depo)
    {
        // Resolved once so every target path can be prefix-checked against the same absolute root.
        var kokMutlak = Path.TrimEndingDirectorySeparator(Path.GetFullPath(depo));
        var kayit = new List<string>();
        var yeniKlasorler = new List<string>();
        foreach (var mutlak in Directory.EnumerateFiles(uretilenKok, "*", SearchOption.AllDirectories)
                                        .OrderBy(x => x, StringComparer.Ordinal))
        {
            // Relative paths use forward slashes, so the record and the prefix check look the same
            // on every run.
            var goreli = Goreli(uretilenKok, mutlak);
            // Öneksiz bir dosya bir Autodesk dosyasının üzerine yazabilir; burada durur.
            if (!EkMi(goreli))
                throw new InvalidOperationException(
                    "Ek dosya öneki yok, Autodesk dosyasının üzerine yazılabilir: " + goreli);
            var depodaki = Path.GetFullPath(Path.Combine(depo, goreli));
            // Göreli yol depo dışına çıkamaz.
            if (!depodaki.StartsWith(kokMutlak + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("Depo dışına yazılamaz: " + goreli);
            // Walks up from the target folder to the first folder that already exists; the stack
            // pops the shallowest missing folder first, so parents are created before children and
            // recorded in that order.
            var kayitsizKlasorler = new Stack<string>();
            for (var dizin = Path.GetDirectoryName(depodaki);
                 !Directory.Exists(dizin);
                 dizin = Path.GetDirectoryName(dizin))
            {
                kayitsizKlasorler.Push(dizin);
            }
            foreach (var yeni in kayitsizKlasorler)
            {
                Directory.CreateDirectory(yeni);
                // Only folders this call created are recorded, so removal never deletes a folder
                // that existed before installation.
                yeniKlasorler.Add(Goreli(kokMutlak, yeni));
            }
            // Overwrite is allowed because every file carries the prefix; rerunning the install
            // replaces the earlier copies.
            File.Copy(mutlak, depodaki, overwrite: true);
            kayit.Add(goreli);
        }
        return new SemaEkKaydi(kayit, yeniKlasorler);
    }

    /// <summary>
    /// <see cref="EkleriKur"/>'un koyduğunu geri alır: kayıtlı önekli dosyaları ve
    /// depoda kalan bütün önekli dosyaları siler, kayıtlı klasörlerden boş kalanları kaldırır.
    /// </summary>
    /// <returns>Silinen dosya sayısı.</returns>
    public static int EkleriKaldir(string depo, IEnumerable<string> kayitliDosyalar,
                                   IEnumerable<string> kayitliKlasorler)
    {
        // A missing store means nothing is installed, so the result is zero and nothing is thrown.
        if (!Directory.Exists(depo)) return 0;
        var silinen = 0;
        foreach (var goreli in kayitliDosyalar)
        {
            var yol = Path.Combine(depo, goreli);
            // The prefix check keeps a recorded entry that lacks the prefix from deleting a vendor
            // file.
            if (EkMi(yol) && File.Exists(yol))
            {
                File.Delete(yol);
                silinen++;
            }
        }
        // This sweep also removes prefixed files left out of the record. ToList takes a snapshot
        // before deletion starts, so the enumeration never runs over files being deleted.
        foreach (var dosya in Directory.EnumerateFiles(depo, EkOnEki + "*",
                                                       SearchOption.AllDirectories).ToList())
        {
            File.Delete(dosya);
            silinen++;
        }
        // Only recorded folders are candidates, so folders that existed before installation stay
        // even when they are empty.
        BosKlasorleriSil(depo, kayitliKlasorler.Select(k => Path.Combine(depo, k)));
        return silinen;
    }

    /// <summary>
    /// Yedekteki yerel dosyaları depodakilerle karşılaştırır. Depodaki kopyası farklıysa
    /// ve <c>en-us</c> kardeşi depoda ve yedekte aynıysa dosya geri konur, değilse atlanır.
    /// Depoda olup yedekte bulunmayan, öneksiz ve <c>en-us</c> kardeşiyle aynı Origin'i
    /// taşıyan yerel dosyalar silinecekler listesine girer.
    /// </summary>
    public static GeriDonusPlani GeriDonusPlaniHazirla(string depo, string yedek)
    {
        var geriKonacak = new List<string>();
        var atlanan = new List<string>();
        var silinecek = new List<string>();
        // With either tree missing there is nothing to compare, so an empty plan is returned and
        // Bos is true.
        if (!Directory.Exists(yedek) || !Directory.Exists(depo))
            return new GeriDonusPlani(geriKonacak, atlanan, silinecek);
        foreach (var goreli in YerelDosyalari(yedek))
        {
            var depodaki = Path.Combine(depo, goreli);
            if (!File.Exists(depodaki)) continue;
            var paketinki = Path.Combine(yedek, goreli);
            // A file whose store copy still matches the backup needs no action.
            if (AyniIcerik(depodaki, paketinki)) continue;   // el değmemiş
            // The file is restored only when its en-us sibling is unchanged between the store and
            // the backup. Otherwise the change may come from the application itself, so the file
            // is skipped.
            var kardes = IngilizceKardes(goreli);
            if (kardes != null
             && File.Exists(Path.Combine(yedek, kardes))
             && File.Exists(Path.Combine(depo, kardes))
             && AyniIcerik(Path.Combine(depo, kardes), Path.Combine(yedek, kardes)))
            {
                geriKonacak.Add(goreli);
            }
            else
            {
                atlanan.Add(goreli);
            }
        }
        foreach (var goreli in YerelDosyalari(depo))
        {
            // Prefixed files belong to the package and are removed by EkleriKaldir, not by this
            // plan.
            if (SemaDeposu.EkMi(goreli)) continue;          // paketin kendi dosyası
            if (File.Exists(Path.Combine(yedek, goreli)))
                continue;
            // A file whose folder exists in the backup is left alone; only files in folders the
            // backup never had are deletion candidates.
            if (Directory.Exists(Path.Combine(yedek, Path.GetDirectoryName(goreli))))
                continue;
            var kardes = IngilizceKardes(goreli);
            if (kardes == null || !File.Exists(Path.Combine(depo, kardes))) continue;
            var origin = Origin(Path.Combine(depo, goreli));
            // A null origin never matches, so an unreadable document or one without "origin" is
            // never deleted.
            if (origin != null && origin == Origin(Path.Combine(depo, kardes)))
                silinecek.Add(goreli);
        }
        return new GeriDonusPlani(geriKonacak, atlanan, silinecek);
    }


    /// <summary>
    /// <see cref="GeriDonusPlaniHazirla"/>'nın ürettiği planı uygular: geri konacakları
    /// yedekten kopyalar, silinecekleri siler ve boş kalan klasörleri kaldırır.
    /// </summary>
    public static void GeriDon(string depo, string yedek, GeriDonusPlani plan)
    {
        foreach (var goreli in plan.GeriKonacak)
            File.Copy(Path.Combine(yedek, goreli), Path.Combine(depo, goreli), overwrite: true);
        // Each deleted file's folder is collected so that emptied folders can be removed
        // afterwards.
        var bos = new List<string?>();
        foreach (var goreli in plan.Silinecek)
        {
            var mutlak = Path.Combine(depo, goreli);
            File.Delete(mutlak);
            bos.Add(Path.GetDirectoryName(mutlak));
        }
        BosKlasorleriSil(depo, bos);
    }

    /// <summary>
    /// Yedekteki her yerel dosya depoda aynı içerikle duruyorsa yedek artık gerekmez.
    /// </summary>
    public static bool YedekGereksizMi(string depo, string yedek) =>
        Directory.Exists(yedek) && YerelDosyalari(yedek).All(goreli =>
        {
            var depodaki = Path.Combine(depo, goreli);
            return File.Exists(depodaki) && AyniIcerik(depodaki, Path.Combine(yedek, goreli));
        });

    /// <summary>Kök altındaki <c>nl-NL</c> klasörlerinde bulunan json dosyaları, kökten göreli ve düz eğik çizgiyle.</summary>
    public static IEnumerable<string> YerelDosyalari(string kok)
    {
        var sirada = new Stack<string>();
        sirada.Push(kok);
        while (sirada.Count > 0)
        {
            var dizin = sirada.Pop();
            var nl = Path.GetFileName(dizin).Equals(Yerel, StringComparison.OrdinalIgnoreCase);
            // Subfolders are pushed even under nl-NL, so a nested nl-NL folder is visited again
            // and its files can come out twice.
            foreach (var alt in Directory.EnumerateDirectories(dizin)) sirada.Push(alt);
            if (!nl) continue;
            foreach (var dosya in Directory.EnumerateFiles(dizin, "*.json", SearchOption.AllDirectories))
                yield return Goreli(kok, dosya);
        }
    }

    /// <summary>Göreli yoldaki <c>nl-NL</c> bileşeni <c>en-us</c> ile değiştirilmiş yol;
    /// yolda <c>nl-NL</c> yoksa null.</summary>
    internal static string? IngilizceKardes(string goreli)
    {
        var parcalar = goreli.Split('/');
        // Matching ignores case, but the replacement is always lowercase "en-us"; on a
        // case-sensitive file system the sibling path may not exist.
        var sira = Array.FindIndex(parcalar, p => p.Equals(Yerel, StringComparison.OrdinalIgnoreCase));
        if (sira < 0) return null;
        parcalar[sira] = IngilizceYerel;
        return string.Join('/', parcalar);
    }

    private static bool AyniIcerik(string a, string b)
    {
        // Comparing lengths first skips reading both files when they cannot be equal.
        if (new FileInfo(a).Length != new FileInfo(b).Length) return false;
        return File.ReadAllBytes(a).AsSpan().SequenceEqual(File.ReadAllBytes(b));
    }

    /// <summary>Json belgesindeki <c>origin</c> alanı; alan yoksa ya da belge okunamıyorsa null.</summary>
    private static string? Origin(string yol)
    {
        try
        {
            using var belge = JsonDocument.Parse(File.ReadAllText(yol));
            return belge.RootElement.TryGetProperty("origin", out var orijin) ? orijin.GetString() : null;
        }
        // Bozuk bir belge için Origin bilinmez.
        catch (JsonException) { return null; }
    }

    private static string Goreli(string kok, string yol) =>
        Path.GetRelativePath(kok, yol).Replace('\\', '/');

    /// <summary>Boş kalan dizinleri en derinden başlayarak, yalnız depo kökünün
    /// altındakilerden siler.</summary>
    private static void BosKlasorleriSil(string depo, IEnumerable<string?> klasorler)
    {
        var kokMutlak = Path.GetFullPath(depo);
        // Sorting by length puts deeper folders first, so a child is removed before its parent is
        // tested for emptiness.
        var benzersiz = klasorler.Select(k => Path.GetFullPath(k!))
                                 .Distinct()
                                 .OrderByDescending(k => k.Length);
        foreach (var baslangic in benzersiz)
        {
            var dizin = baslangic!;
            // The length check stops the upward walk at the store root, so the root itself is
            // never deleted.
            while (dizin!.Length > kokMutlak.Length
                   && dizin.StartsWith(kokMutlak, StringComparison.OrdinalIgnoreCase)
                   && Directory.Exists(dizin)
                   && !Directory.EnumerateFileSystemEntries(dizin).Any())
            {
                Directory.Delete(dizin);
                dizin = Path.GetDirectoryName(dizin);
            }
        }
    }
}
