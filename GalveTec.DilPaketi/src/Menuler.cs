using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GalveTec.DilPaketi;

/// <summary>
/// Menü kaynaklarının (RT_MENU) içindeki öğe yazılarının okunması ve çevrilip geri
/// yazılması. MENU ve MENUEX şablonları çözülür; yalnızca yazılar değişir, bayraklar ve
/// kimlikler olduğu gibi yeniden yazılır.
/// </summary>
public static class Menuler
{
    // MENU öğe bayrakları: alt menü ve düzeyin son öğesi.
    private const ushort MF_POPUP = 0x0010, MF_END = 0x0080;
    // MENUEX öğe bayrakları (wFlags).
    private const ushort MFR_POPUP = 0x0001, MFR_END = 0x0080;

    /// <summary>Bir ikilideki menülerin boş olmayan öğe yazıları, menü kimliğiyle.</summary>
    public static List<(ushort Kimlik, string Yazi)> Oku(string yol)
    {
        using var modul = new Win32Kaynak.Modul(yol);
        var sonuc = new List<(ushort, string)>();
        foreach (var (kimlik, diller) in Win32Kaynak.Kimlikler(modul, Win32Kaynak.RT_MENU))
        {
            foreach (ushort dil in diller)
            {
                byte[]? tampon = Win32Kaynak.Oku(modul, Win32Kaynak.RT_MENU, kimlik, dil);
                if (tampon is null) continue;
                // Çözülemeyen şablon atlanır.
                Sablon sablon;
                try { sablon = Coz(tampon); }
                catch (Exception özelDurum) when (özelDurum is ArgumentException or IndexOutOfRangeException) { continue; }
                foreach (Oge oge in sablon.Ogeler)
                    if (oge.Yazi.Length > 0) sonuc.Add((kimlik, oge.Yazi));
            }
        }
        return sonuc;
    }

    /// <summary>
    /// Menü şablonlarını çözüp öğe yazılarını çeviriyle yeniden kurarak yazar.
    /// </summary>
    /// <param name="cevir">Çevrilmemiş yazıyı alır; yerine geçecek yazıyı döndürür. Null ya da
    /// girdinin aynısı dönerse yazı değiştirilmez.</param>
    /// <returns>(değiştirilen yazı sayısı, toplam çevrilebilir yazı sayısı)</returns>
    public static (int Degisen, int Toplam) Cevir(string yol, Func<string, string?> cevir)
    {
        // As in Pencereler, changes are written only after the module is released.
        var degisenler = new List<(int Tur, ushort Kimlik, ushort Dil, byte[] Veri)>();
        int degisen = 0, toplam = 0;

        using (var modul = new Win32Kaynak.Modul(yol))
        {
            foreach (var (kimlik, diller) in Win32Kaynak.Kimlikler(modul, Win32Kaynak.RT_MENU))
            {
                foreach (ushort dil in diller)
                {
                    byte[]? tampon = Win32Kaynak.Oku(modul, Win32Kaynak.RT_MENU, kimlik, dil);
                    if (tampon is null) continue;
                    Sablon sablon;
                    try { sablon = Coz(tampon); }
                    catch (Exception özelDurum) when (özelDurum is ArgumentException or IndexOutOfRangeException) { continue; }

                    int sablonDegisen = 0;
                    // Separators and other items without text are neither counted nor translated,
                    // the same set Oku reports.
                    foreach (Oge oge in sablon.Ogeler)
                    {
                        if (oge.Yazi.Length == 0) continue;
                        toplam++;
                        string? sonuc = cevir(oge.Yazi);
                        if (sonuc is not null && sonuc != oge.Yazi)
                        {
                            oge.Yazi = sonuc;
                            sablonDegisen++;
                        }
                    }
                    if (sablonDegisen == 0) continue;

                    byte[] kurulu = Kur(sablon);
                    // Yeniden kurulan şablon çözülemiyorsa yazılmaz.
                    try { Coz(kurulu); }
                    catch (Exception) { continue; }

                    degisenler.Add((Win32Kaynak.RT_MENU, kimlik, dil, kurulu));
                    degisen += sablonDegisen;
                }
            }
        }

        if (degisenler.Count > 0)
            Win32Kaynak.Yaz(yol, degisenler);
        return (degisen, toplam);
    }

    /// <summary>
    /// <paramref name="konum"/>'dan başlayan, sıfırla biten UTF-16 yazıyı okur; konumu
    /// sıfırın ardına taşır.
    /// </summary>
    public static string YaziOku(byte[] tampon, ref int konum)
    {
        int bas = konum;
        // Reading past the end throws ArgumentException from BitConverter, which callers treat as
        // an unreadable template.
        while (BitConverter.ToUInt16(tampon, konum) != 0) konum += 2;
        string yazi = Encoding.Unicode.GetString(tampon, bas, konum - bas);
        konum += 2;
        return yazi;
    }

    /// <summary>Yazıyı UTF-16 olarak ve sonuna sıfır koyarak yazar.</summary>
    public static void YaziYaz(Stream akis, string yazi)
    {
        akis.Write(Encoding.Unicode.GetBytes(yazi));
        akis.Write([0x00, 0x00]);
    }

    // ------------------------------------------------------------------
    // Çözme ve yeniden kurma. Öğeler ağaç sırasıyla düz bir listede tutulur;
    // ağaç yapısını bayraklar taşıdığı için yeniden kurarken sıra yeter.
    // ------------------------------------------------------------------

    private sealed class Sablon
    {
        internal bool Genis;
        // Başlık (MENUHEADER ya da MENUEX_TEMPLATE_HEADER) ilk öğeye kadar olduğu gibi taşınır.
        internal byte[] Baslik = [];
        internal List<Oge> Ogeler = [];
        internal byte[] Kalan = [];
    }

    private sealed class Oge
    {
        // Yazıdan önceki alanlar (bayrak, kimlik; MENUEX'te tür, durum, kimlik, bayrak).
        internal byte[] Alanlar = [];
        internal string Yazi = string.Empty;
        // MENUEX alt menüsünün yardım kimliği; diğer öğelerde boş.
        internal byte[] Yardim = [];
    }

    private static Sablon Coz(byte[] tampon)
    {
        var sablon = new Sablon();
        ushort surum = BitConverter.ToUInt16(tampon, 0), baslikBoyu = BitConverter.ToUInt16(tampon, 2);
        // Version 1 is MENUEX; its offset field counts from the end of itself, the same place the
        // classic header size counts from, so the first item is at 4 + that value in both.
        sablon.Genis = surum == 1;
        int konum = 4 + baslikBoyu;
        sablon.Baslik = tampon.AsSpan(0, konum).ToArray();
        Duzey(tampon, ref konum, sablon);
        sablon.Kalan = tampon.AsSpan(konum).ToArray();
        return sablon;
    }

    /// <summary>Bir menü düzeyini, son öğe bayrağını taşıyan öğeye kadar okur; alt menülere iner.</summary>
    private static void Duzey(byte[] tampon, ref int konum, Sablon sablon)
    {
        while (true)
        {
            var oge = new Oge();
            int bas;
            bool altMenu, son;
            if (sablon.Genis)
            {
                // MENUEX items start on a 4-byte boundary: type, state, id (4 bytes each), flags (2).
                while (konum % 4 != 0) konum++;
                bas = konum;
                ushort bayrak = BitConverter.ToUInt16(tampon, konum + 12);
                altMenu = (bayrak & MFR_POPUP) != 0;
                son = (bayrak & MFR_END) != 0;
                konum += 14;
            }
            else
            {
                // A classic popup item has no id field.
                bas = konum;
                ushort bayrak = BitConverter.ToUInt16(tampon, konum);
                altMenu = (bayrak & MF_POPUP) != 0;
                son = (bayrak & MF_END) != 0;
                konum += altMenu ? 2 : 4;
            }
            oge.Alanlar = tampon.AsSpan(bas, konum - bas).ToArray();
            oge.Yazi = YaziOku(tampon, ref konum);
            if (sablon.Genis && altMenu)
            {
                while (konum % 4 != 0) konum++;
                oge.Yardim = tampon.AsSpan(konum, 4).ToArray();
                konum += 4;
            }
            sablon.Ogeler.Add(oge);
            if (altMenu) Duzey(tampon, ref konum, sablon);
            if (son) return;
        }
    }

    private static byte[] Kur(Sablon sablon)
    {
        using var akis = new MemoryStream();
        akis.Write(sablon.Baslik);
        foreach (Oge oge in sablon.Ogeler)
        {
            if (sablon.Genis) while (akis.Length % 4 != 0) akis.WriteByte(0);
            akis.Write(oge.Alanlar);
            YaziYaz(akis, oge.Yazi);
            if (oge.Yardim.Length > 0)
            {
                while (akis.Length % 4 != 0) akis.WriteByte(0);
                akis.Write(oge.Yardim);
            }
        }
        akis.Write(sablon.Kalan);
        return akis.ToArray();
    }
}
