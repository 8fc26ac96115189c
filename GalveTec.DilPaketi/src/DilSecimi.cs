using System.Text;

namespace GalveTec.DilPaketi;

/// <summary>
/// Revit'in açılışta okuduğu arayüz dili ayarı (<c>Revit.ini</c>). Dil, <c>[Language]</c>
/// bölümündeki <c>Select</c> anahtarında üç harfli kodla (ENU, NLD, ...) durur; her dilin klasör
/// yolları <c>[Directories&lt;kod&gt;]</c> bölümündedir. Türkçe, Revit'in Hollandaca (NLD)
/// yuvasında gelir. Dosyanın kodlaması ve satır sonları korunur.
/// </summary>
public static class DilSecimi
{
    private const string DilBolumu = "Language";
    private const string DilAnahtari = "Select";
    private const string DizinBolumu = "Directories";
    private const string Turkce = "NLD";
    private const string Ozgun = "ENU";

    /// <summary><c>[Language]</c> bölümündeki dil kodu; bölüm, anahtar ya da değer yoksa null.</summary>
    public static string? AyardanOku(string revitIni)
    {
        var (satirlar, _, _) = Oku(revitIni);
        var (bas, son) = Bolum(satirlar, DilBolumu);
        for (var i = bas + 1; i < son; i++)
            if (Anahtar(satirlar[i]) is { } anahtar && anahtar.Equals(DilAnahtari, StringComparison.OrdinalIgnoreCase))
                return satirlar[i][(satirlar[i].IndexOf('=') + 1)..].Trim() is { Length: > 0 } deger ? deger : null;
        return null;
    }

    /// <summary>
    /// Lisansa, tercihe ve paketin durumuna göre yazılacak dil kodu; ayara dokunulmayacaksa null.
    /// Türkçe isteniyor ve paket hazırsa NLD seçilir; elle seçilmiş başka bir dil yalnız lisans yeni
    /// etkinleştiğinde ya da tercih değiştiğinde (<paramref name="yeniEtkin"/>) değiştirilir.
    /// Türkçe istenmiyorsa ya da paket hazır değilse kayıtlı NLD, ENU'ya döndürülür.
    /// </summary>
    public static string? LisansaGoreDil(bool turkceIsteniyor, bool yeniEtkin, bool paketHazir, string? kayitli)
    {
        var turkceKayitli = Turkce.Equals(kayitli, StringComparison.OrdinalIgnoreCase);
        if (turkceIsteniyor && paketHazir)
            return !turkceKayitli && (yeniEtkin || kayitli is null || Ozgun.Equals(kayitli, StringComparison.OrdinalIgnoreCase))
                ? Turkce : null;
        // Without licence, preference or a matching pack the NLD slot would open Revit in Dutch or
        // half-translated, so it is given back to English; any other language stays.
        return turkceKayitli ? Ozgun : null;
    }

    /// <summary>
    /// <c>[Directories&lt;kaynak&gt;]</c> bölümünü <c>[Directories&lt;hedef&gt;]</c> olarak kopyalar;
    /// hedef bölüm varsa yerine geçer. Kaynak bölüm yoksa dosyaya dokunulmaz.
    /// </summary>
    public static void DizinBolumunuKopyala(string revitIni, string kaynakDil, string hedefDil)
    {
        var (satirlar, kodlama, satirSonu) = Oku(revitIni);
        var (kBas, kSon) = Bolum(satirlar, DizinBolumu + kaynakDil);
        if (kBas < 0) return;
        var kopya = satirlar.GetRange(kBas + 1, kSon - kBas - 1);
        kopya.Insert(0, "[" + DizinBolumu + hedefDil + "]");

        var (hBas, hSon) = Bolum(satirlar, DizinBolumu + hedefDil);
        if (hBas >= 0)
        {
            satirlar.RemoveRange(hBas, hSon - hBas);
            satirlar.InsertRange(hBas, kopya);
        }
        else
        {
            // The copy goes right after the source section, so the file keeps its final line ending.
            satirlar.InsertRange(kSon, kopya);
        }
        File.WriteAllText(revitIni, string.Join(satirSonu, satirlar), kodlama);
    }

    /// <summary>
    /// <c>[Language]</c> bölümündeki <c>Select</c> değerini <paramref name="dil"/> yapar; bölüm ya da
    /// anahtar yoksa ekler.
    /// </summary>
    /// <returns>Dosya değiştiyse true; değer zaten aynıysa false.</returns>
    public static bool AyariKur(string revitIni, string dil)
    {
        var (satirlar, kodlama, satirSonu) = Oku(revitIni);
        var yeni = DilAnahtari + "=" + dil;
        var (bas, son) = Bolum(satirlar, DilBolumu);
        if (bas < 0)
        {
            // A trailing empty element stands for the final line ending; the new section goes before it.
            var yer = satirlar.Count > 0 && satirlar[^1].Length == 0 ? satirlar.Count - 1 : satirlar.Count;
            satirlar.InsertRange(yer, ["[" + DilBolumu + "]", yeni]);
        }
        else
        {
            var i = bas + 1;
            while (i < son && !(Anahtar(satirlar[i]) is { } anahtar && anahtar.Equals(DilAnahtari, StringComparison.OrdinalIgnoreCase)))
                i++;
            if (i < son && satirlar[i][(satirlar[i].IndexOf('=') + 1)..].Trim().Equals(dil, StringComparison.OrdinalIgnoreCase))
                return false;
            if (i < son) satirlar[i] = yeni;
            else satirlar.Insert(bas + 1, yeni);
        }
        File.WriteAllText(revitIni, string.Join(satirSonu, satirlar), kodlama);
        return true;
    }

    /// <summary>Dosyanın satırları, kodlaması (BOM'dan; Revit.ini çoğunlukla UTF-16) ve satır sonu.</summary>
    private static (List<string> Satirlar, Encoding Kodlama, string SatirSonu) Oku(string yol)
    {
        using var okuyucu = new StreamReader(yol, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
        var icerik = okuyucu.ReadToEnd();
        var satirSonu = icerik.Contains("\r\n", StringComparison.Ordinal) ? "\r\n" : "\n";
        return ([.. icerik.Split(satirSonu)], okuyucu.CurrentEncoding, satirSonu);
    }

    /// <summary>Bölüm başlığının satırı ve bir sonraki bölümün (ya da dosya sonunun) satırı; bölüm yoksa (-1, -1).</summary>
    private static (int Bas, int Son) Bolum(List<string> satirlar, string ad)
    {
        var bas = satirlar.FindIndex(s => BolumAdi(s)?.Equals(ad, StringComparison.OrdinalIgnoreCase) == true);
        if (bas < 0) return (-1, -1);
        var son = satirlar.FindIndex(bas + 1, s => BolumAdi(s) is not null);
        if (son < 0)
            // The trailing empty element of a final line ending stays outside the section.
            son = satirlar.Count > bas + 1 && satirlar[^1].Length == 0 ? satirlar.Count - 1 : satirlar.Count;
        return (bas, son);
    }

    private static string? BolumAdi(string satir)
    {
        var s = satir.Trim();
        return s.Length > 1 && s[0] == '[' && s[^1] == ']' ? s[1..^1].Trim() : null;
    }

    private static string? Anahtar(string satir)
    {
        var esit = satir.IndexOf('=');
        return esit > 0 ? satir[..esit].Trim() : null;
    }
}
