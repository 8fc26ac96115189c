/*
 * Pulls the translatable texts out of every dialog resource in a binary and writes translated
 * versions back. Oku and Cevir both go through each dialog id and language via Win32Kaynak, parse
 * the raw template with Coz into a Sablon with its Denetim list, and filter controls with
 * Cevrilebilir. Cevir then rebuilds changed templates with Kur, parses each result again as a
 * check, and passes the ones that parse to Win32Kaynak.Yaz in one call after the reading module is
 * disposed. Coz and Kur must stay mirror images, reading and writing the same fields in the same
 * order and width.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GalveTec.DilPaketi;

/// <summary>
/// Bir pencere kaynağının içindeki yazıların çevrilebilir kayıtlara
/// ayrılması ve geri yerleştirilmesi. Her şablon çözülür, yalnızca yazı
/// alanları değiştirilir ve kalan baytlar olduğu gibi yeniden yazılır.
/// </summary>
public static class Pencereler
{
    // Yalnızca düğme (0x0080) ve sabit yazı (0x0082) sınıfındaki denetimler çevrilir.
    private static readonly ushort[] CevrilebilirSiniflar = [0x0080, 0x0082];

    // Şablon yazı tipi taşıyorsa (DS_SETFONT) yazı tipi alanları başlıktan sonra gelir.
    private const uint DS_SETFONT = 0x40;

    /// <summary>
    /// Bir ikilideki pencerelerin çevrilebilir yazıları. Bayrak, yazının
    /// pencerenin kendi başlığı mı yoksa bir denetimin başlığı mı olduğunu söyler.
    /// </summary>
    public static List<(ushort KimlikNumara, bool Pencere, string Yazi)> Oku(string yol)
    {
        // The module stays open for the whole enumeration, because every Win32Kaynak.Oku call
        // below reads through it.
        using var modul = new Win32Kaynak.Modul(yol);
        var sonuc = new List<(ushort, bool, string)>();
        foreach (var (kimlik, diller) in Win32Kaynak.Kimlikler(modul, Win32Kaynak.RT_DIALOG))
        {
            foreach (ushort dil in diller)
            {
                // A null buffer skips only this language's copy; other languages of the same id
                // are still read.
                byte[]? tampon = Win32Kaynak.Oku(modul, Win32Kaynak.RT_DIALOG, kimlik, dil);
                if (tampon is null) continue;
                // Çözülemeyen şablon atlanır.
                Sablon sablon;
                try
                {
                    sablon = Coz(tampon);
                }
                catch (Exception özelDurum) when (özelDurum is ArgumentException or IndexOutOfRangeException)
                {
                    continue;
                }

                // The title comes first and control captions follow in template order, so a dialog
                // with a title and three eligible controls yields four consecutive entries with
                // the same id; an empty title is not reported.
                if (sablon.Baslik.Length > 0) sonuc.Add((kimlik, true, sablon.Baslik));
                // The null-forgiving access below relies on Cevrilebilir, which already rejects a
                // caption whose Yazi is null or empty.
                foreach (Denetim denetim in sablon.Denetimler)
                    if (Cevrilebilir(denetim)) sonuc.Add((kimlik, false, denetim.Baslik.Yazi!));
            }
        }
        return sonuc;
    }

    /// <summary>
    /// Pencere şablonlarını çözüp yazı alanlarındaki çeviriyle yeniden
    /// kurarak yazar. Denetim ek baytlarına dokunulmaz.
    /// </summary>
    /// <param name="cevir">Çevrilmemiş yazıyı alır; yerine geçecek yazıyı
    /// döndürür. Null ya da girdinin aynısı dönerse yazı değiştirilmez.</param>
    /// <returns>(değiştirilen yazı sayısı, toplam çevrilebilir yazı sayısı)</returns>
    public static (int Degisen, int Toplam) Cevir(string yol, Func<string, string?> cevir)
    {
        // Rebuilt templates are only collected here, so an exception that escapes the loops means
        // nothing is written.
        var degisenler = new List<(int Tur, ushort Kimlik, ushort Dil, byte[] Veri)>();
        // Toplam counts every eligible text, changed or not; degisen counts only texts whose
        // replacement differed and whose template passed the rebuild check.
        int degisen = 0, toplam = 0;

        // The explicit block disposes the module before Win32Kaynak.Yaz is given the same path.
        using (var modul = new Win32Kaynak.Modul(yol))
        {
            foreach (var (kimlik, diller) in Win32Kaynak.Kimlikler(modul, Win32Kaynak.RT_DIALOG))
            {
                foreach (ushort dil in diller)
                {
                    byte[]? tampon = Win32Kaynak.Oku(modul, Win32Kaynak.RT_DIALOG, kimlik, dil);
                    if (tampon is null) continue;
                    Sablon sablon;
                    try { sablon = Coz(tampon); }
                    catch (Exception özelDurum) when (özelDurum is ArgumentException or IndexOutOfRangeException) { continue; }

                    // Counted per template, so a template whose rebuilt bytes fail to parse adds
                    // nothing to the returned degisen.
                    int sablonDegisen = 0;

                    if (sablon.Baslik.Length > 0)
                    {
                        toplam++;
                        string? sonuc = cevir(sablon.Baslik);
                        // A callback that returns null or the same text leaves the field alone and
                        // does not mark the template as changed.
                        if (sonuc is not null && sonuc != sablon.Baslik)
                        {
                            sablon.Baslik = sonuc;
                            sablonDegisen++;
                        }
                    }

                    foreach (Denetim denetim in sablon.Denetimler)
                    {
                        if (!Cevrilebilir(denetim)) continue;
                        toplam++;
                        string? sonuc = cevir(denetim.Baslik.Yazi!);
                        if (sonuc is not null && sonuc != denetim.Baslik.Yazi)
                        {
                            denetim.Baslik.Yazi = sonuc;
                            sablonDegisen++;
                        }
                    }

                    // Unchanged templates are never rebuilt or queued, so their stored bytes stay
                    // as they were.
                    if (sablonDegisen == 0) continue;

                    byte[] kurulu = Kur(sablon);

                    // Yeniden kurulan şablon çözülemiyorsa yazılmaz.
                    try { Coz(kurulu); }
                    catch (Exception) { continue; }

                    // The resource type is stored together with the id and language so the writer
                    // replaces exactly the copy that was read.
                    degisenler.Add((Win32Kaynak.RT_DIALOG, kimlik, dil, kurulu));
                    degisen += sablonDegisen;
                }
            }
        }

        // When nothing changed, Win32Kaynak.Yaz is not called and only the counts come back, e.g.
        // (0, 12) for twelve eligible texts that the callback left unchanged.
        if (degisenler.Count > 0)
            Win32Kaynak.Yaz(yol, degisenler);
        return (degisen, toplam);
    }

    /// <summary>
    /// Çeviriye alınır mı? Başlığı boş olmayan, sıra numarası olmayan bir
    /// yazı olmalı; sınıfı da sıra numarasıyla verilmiş bir düğme ya da
    /// sabit yazı olmalıdır.
    /// </summary>
    private static bool Cevrilebilir(Denetim denetim)
    {
        // Both the caption and the class must qualify; a Deger is never null after Coz, since
        // fields default to new instances.
        Deger sinif = denetim.Sinif, baslik = denetim.Baslik;
        // Captions given as an ordinal, an empty marker or an empty string are skipped, and so is
        // any control whose class is named by a string instead of an ordinal.
        return baslik is not null && !baslik.Bos && !baslik.Sirali && baslik.Yazi is { Length: > 0 }
               && sinif.Sirali && CevrilebilirSiniflar.Contains(sinif.Sayi);
    }

    /// <summary>
    /// Reads one name-or-ordinal field at konum and advances konum past it: a 0x0000 word means
    /// empty (2 bytes), 0xFFFF is followed by a 16-bit ordinal (4 bytes in all), and any other word
    /// starts a string read by Menuler.YaziOku. For the bytes FF FF 80 00 the result is Sirali with
    /// Sayi 0x0080, and konum moves by 4.
    /// </summary>
    private static Deger DegerOku(byte[] tampon, ref int konum)
    {
        ushort ilk = BitConverter.ToUInt16(tampon, konum);
        if (ilk == 0x0000) { konum += 2; return new Deger { Bos = true }; }
        if (ilk == 0xFFFF)
        {
            ushort sayi = BitConverter.ToUInt16(tampon, konum + 2);
            konum += 4;
            return new Deger { Sirali = true, Sayi = sayi };
        }
        return new Deger { Yazi = Menuler.YaziOku(tampon, ref konum) };
    }

    /// <summary>
    /// Writes the three encodings back, testing Bos first and then Sirali, so a Deger produced by
    /// DegerOku is written back in its original form.
    /// </summary>
    private static void DegerYaz(Stream akis, Deger deger)
    {
        if (deger.Bos) { akis.Write([0x00, 0x00]); return; }
        if (deger.Sirali)
        {
            akis.Write([0xFF, 0xFF]);
            akis.Write(BitConverter.GetBytes(deger.Sayi));
            return;
        }
        Menuler.YaziYaz(akis, deger.Yazi ?? String.Empty);
    }

    // ------------------------------------------------------------------
    // Çözme ve yeniden kurma. Alan düzenleri DLGTEMPLATE ve
    // DLGTEMPLATEEX biçimindedir; her denetim 4 bayta hizalanır.
    // ------------------------------------------------------------------

    private sealed class Sablon
    {
        /// <summary>
        /// True for the extended layout; it selects the header and control field order in both Coz
        /// and Kur.
        /// </summary>
        internal bool Genis;
        /// <summary>
        /// Kept as separate fields because the two layouts store Uslup and GenisUslup in opposite
        /// order, and only the extended one carries Yardim.
        /// </summary>
        internal uint Yardim, GenisUslup, Uslup;
        internal short X, Y, Genislik, Yukseklik;
        internal Deger Menu = new(), Sinif = new();
        /// <summary>
        /// Always a string, unlike Menu and Sinif, which may also be empty or ordinals.
        /// </summary>
        internal string Baslik = string.Empty;
        // DS_SETFONT şablonlarında yazı tipi alanları başlıktan hemen sonra gelir.
        internal byte[] YaziTipi = [];
        internal string YaziTipiAdi = string.Empty;
        internal List<Denetim> Denetimler = [];
    }

    private sealed class Denetim
    {
        internal uint Yardim, GenisUslup, Uslup;
        internal short X, Y, Genislik, Yukseklik;
        /// <summary>
        /// Held as 32 bits to cover the extended layout; the standard layout reads and writes only
        /// the low 16 bits.
        /// </summary>
        internal uint Kimlik;
        internal Deger Sinif = new(), Baslik = new();
        // Denetimin ek verisi olduğu gibi taşınır.
        internal byte[] Ek = [];
    }

    /// <summary>
    /// DegerOku fills exactly one form: Bos, Sirali with Sayi, or Yazi.
    /// </summary>
    private sealed class Deger
    {
        internal bool Sirali;
        internal ushort Sayi;
        internal string? Yazi;
        internal bool Bos;
    }

    /// <summary>
    /// Parses a template from offset 0; a read past the end surfaces from BitConverter or AsSpan as
    /// an ArgumentException, which both callers treat as an unparsable template.
    /// </summary>
    private static Sablon Coz(byte[] tampon)
    {
        var sablon = new Sablon();
        ushort surum = BitConverter.ToUInt16(tampon, 0), imza = BitConverter.ToUInt16(tampon, 2);
        // The extended form is recognised only by a first word of 1 followed by 0xFFFF; anything
        // else is parsed as the standard layout.
        sablon.Genis = surum == 0x0001 && imza == 0xFFFF;
        int adet, degerKonum;
        if (sablon.Genis)
        {
            sablon.Yardim = BitConverter.ToUInt32(tampon, 4);
            sablon.GenisUslup = BitConverter.ToUInt32(tampon, 8);
            sablon.Uslup = BitConverter.ToUInt32(tampon, 12);
            adet = BitConverter.ToUInt16(tampon, 16);
            sablon.X = BitConverter.ToInt16(tampon, 18);
            sablon.Y = BitConverter.ToInt16(tampon, 20);
            sablon.Genislik = BitConverter.ToInt16(tampon, 22);
            sablon.Yukseklik = BitConverter.ToInt16(tampon, 24);
            // Extended header: 2+2 marker bytes, help id, extended style, style (4 each), a 2-byte
            // count and four 2-byte coordinates end at byte 26.
            degerKonum = 26;
        }
        else
        {
            sablon.Uslup = BitConverter.ToUInt32(tampon, 0);
            sablon.GenisUslup = BitConverter.ToUInt32(tampon, 4);
            adet = BitConverter.ToUInt16(tampon, 8);
            sablon.X = BitConverter.ToInt16(tampon, 10);
            sablon.Y = BitConverter.ToInt16(tampon, 12);
            sablon.Genislik = BitConverter.ToInt16(tampon, 14);
            sablon.Yukseklik = BitConverter.ToInt16(tampon, 16);
            // Standard header: style, extended style, count and the four coordinates take
            // 4+4+2+4×2 = 18 bytes.
            degerKonum = 18;
        }
        sablon.Menu = DegerOku(tampon, ref degerKonum);
        sablon.Sinif = DegerOku(tampon, ref degerKonum);
        sablon.Baslik = Menuler.YaziOku(tampon, ref degerKonum);

        if ((sablon.Uslup & DS_SETFONT) != 0)
        {
            // Genişletilmiş şablonda yazı tipi alanları 6 bayt (punto, kalınlık,
            // italik, karakter kümesi); standart şablonda yalnızca punto (2 bayt).
            // Ardından yazı tipinin adı gelir.
            int tipUzunluk = sablon.Genis ? 6 : 2;
            // The font bytes are kept uninterpreted so that Kur can copy them back unchanged.
            sablon.YaziTipi = tampon.AsSpan(degerKonum, tipUzunluk).ToArray();
            degerKonum += tipUzunluk;
            sablon.YaziTipiAdi = Menuler.YaziOku(tampon, ref degerKonum);
        }

        // Each control starts on a 4-byte boundary counted from the start of the buffer; if the
        // previous field ended at offset 45, the control is read from 48.
        for (int i = 0; i < adet; i++)
        {
            while (degerKonum % 4 != 0) degerKonum++;
            var denetim = new Denetim();
            if (sablon.Genis)
            {
                denetim.Yardim = BitConverter.ToUInt32(tampon, degerKonum);
                denetim.GenisUslup = BitConverter.ToUInt32(tampon, degerKonum + 4);
                denetim.Uslup = BitConverter.ToUInt32(tampon, degerKonum + 8);
                denetim.X = BitConverter.ToInt16(tampon, degerKonum + 12);
                denetim.Y = BitConverter.ToInt16(tampon, degerKonum + 14);
                denetim.Genislik = BitConverter.ToInt16(tampon, degerKonum + 16);
                denetim.Yukseklik = BitConverter.ToInt16(tampon, degerKonum + 18);
                denetim.Kimlik = BitConverter.ToUInt32(tampon, degerKonum + 20);
                // Extended control: help id, extended style and style, four coordinates and a
                // 32-bit id, 24 bytes in all.
                degerKonum += 24;
            }
            else
            {
                denetim.Uslup = BitConverter.ToUInt32(tampon, degerKonum);
                denetim.GenisUslup = BitConverter.ToUInt32(tampon, degerKonum + 4);
                denetim.X = BitConverter.ToInt16(tampon, degerKonum + 8);
                denetim.Y = BitConverter.ToInt16(tampon, degerKonum + 10);
                denetim.Genislik = BitConverter.ToInt16(tampon, degerKonum + 12);
                denetim.Yukseklik = BitConverter.ToInt16(tampon, degerKonum + 14);
                denetim.Kimlik = BitConverter.ToUInt16(tampon, degerKonum + 16);
                // Standard control: style, extended style, four coordinates and a 16-bit id, 18
                // bytes in all.
                degerKonum += 18;
            }
            denetim.Sinif = DegerOku(tampon, ref degerKonum);
            denetim.Baslik = DegerOku(tampon, ref degerKonum);
            // The extra data is a 16-bit byte count followed by that many bytes; a zero count
            // leaves Ek empty.
            int ekUzunluk = BitConverter.ToUInt16(tampon, degerKonum);
            degerKonum += 2;
            denetim.Ek = ekUzunluk > 0 ? tampon.AsSpan(degerKonum, ekUzunluk).ToArray() : [];
            degerKonum += ekUzunluk;
            sablon.Denetimler.Add(denetim);
        }
        return sablon;
    }

    /// <summary>
    /// Writes a Sablon in the field order Coz reads, so parsing the output gives back the same
    /// values; the control count comes from the list, cast to 16 bits.
    /// </summary>
    private static byte[] Kur(Sablon sablon)
    {
        using var akis = new MemoryStream();
        if (sablon.Genis)
        {
            // These are the two marker words that Coz checks to detect the extended form.
            akis.Write(BitConverter.GetBytes((ushort)0x0001));
            akis.Write(BitConverter.GetBytes((ushort)0xFFFF));
            akis.Write(BitConverter.GetBytes(sablon.Yardim));
            akis.Write(BitConverter.GetBytes(sablon.GenisUslup));
            akis.Write(BitConverter.GetBytes(sablon.Uslup));
        }
        else
        {
            akis.Write(BitConverter.GetBytes(sablon.Uslup));
            akis.Write(BitConverter.GetBytes(sablon.GenisUslup));
        }
        akis.Write(BitConverter.GetBytes((ushort)sablon.Denetimler.Count));
        akis.Write(BitConverter.GetBytes(sablon.X));
        akis.Write(BitConverter.GetBytes(sablon.Y));
        akis.Write(BitConverter.GetBytes(sablon.Genislik));
        akis.Write(BitConverter.GetBytes(sablon.Yukseklik));
        DegerYaz(akis, sablon.Menu);
        DegerYaz(akis, sablon.Sinif);
        Menuler.YaziYaz(akis, sablon.Baslik);
        // The font block is written under the same style test Coz used to read it.
        if ((sablon.Uslup & DS_SETFONT) != 0)
        {
            akis.Write(sablon.YaziTipi);
            Menuler.YaziYaz(akis, sablon.YaziTipiAdi);
        }
        // Padding is measured from the stream length, which equals the absolute offset because the
        // stream starts empty, so it lands on the same boundaries that Coz uses.
        foreach (Denetim denetim in sablon.Denetimler)
        {
            while (akis.Length % 4 != 0) akis.WriteByte(0);
            if (sablon.Genis)
            {
                akis.Write(BitConverter.GetBytes(denetim.Yardim));
                akis.Write(BitConverter.GetBytes(denetim.GenisUslup));
                akis.Write(BitConverter.GetBytes(denetim.Uslup));
                akis.Write(BitConverter.GetBytes(denetim.X));
                akis.Write(BitConverter.GetBytes(denetim.Y));
                akis.Write(BitConverter.GetBytes(denetim.Genislik));
                akis.Write(BitConverter.GetBytes(denetim.Yukseklik));
                akis.Write(BitConverter.GetBytes(denetim.Kimlik));
            }
            else
            {
                akis.Write(BitConverter.GetBytes(denetim.Uslup));
                akis.Write(BitConverter.GetBytes(denetim.GenisUslup));
                akis.Write(BitConverter.GetBytes(denetim.X));
                akis.Write(BitConverter.GetBytes(denetim.Y));
                akis.Write(BitConverter.GetBytes(denetim.Genislik));
                akis.Write(BitConverter.GetBytes(denetim.Yukseklik));
                akis.Write(BitConverter.GetBytes((ushort)denetim.Kimlik));
            }
            DegerYaz(akis, denetim.Sinif);
            DegerYaz(akis, denetim.Baslik);
            // Ek is prefixed with a 16-bit length, the width Coz reads.
            akis.Write(BitConverter.GetBytes((ushort)denetim.Ek.Length));
            akis.Write(denetim.Ek);
        }
        return akis.ToArray();
    }
}
