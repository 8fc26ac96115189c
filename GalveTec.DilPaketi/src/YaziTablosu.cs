using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GalveTec.DilPaketi;

/// <summary>
/// Dize tablosu kaynaklarının (RT_STRING) okunması ve çevrilip geri yazılması. Her kaynak
/// 16 yazılık bir bloktur: blok <c>n</c>, <c>(n-1)*16</c> ile <c>n*16-1</c> arasındaki yazı
/// kimliklerini taşır; her yazı 16 bitlik uzunluk ve ardından sıfırsız UTF-16 karakterlerdir.
/// </summary>
public static class YaziTablosu
{
    private const int BlokBoyu = 16;

    /// <summary>Bir ikilideki boş olmayan yazılar: blok (kaynak kimliği), yazı kimliği ve yazı.</summary>
    public static List<(int Blok, ushort Indeks, string Yazi)> Oku(string yol)
    {
        using var modul = new Win32Kaynak.Modul(yol);
        var sonuc = new List<(int, ushort, string)>();
        foreach (var (kimlik, diller) in Win32Kaynak.Kimlikler(modul, Win32Kaynak.RT_STRING))
        {
            foreach (ushort dil in diller)
            {
                byte[]? tampon = Win32Kaynak.Oku(modul, Win32Kaynak.RT_STRING, kimlik, dil);
                if (tampon is null) continue;
                string[] yazilar;
                try { yazilar = Coz(tampon); }
                catch (Exception özelDurum) when (özelDurum is ArgumentException or IndexOutOfRangeException) { continue; }
                for (int i = 0; i < BlokBoyu; i++)
                    if (yazilar[i].Length > 0) sonuc.Add((kimlik, (ushort)((kimlik - 1) * BlokBoyu + i), yazilar[i]));
            }
        }
        return sonuc;
    }

    /// <summary>
    /// Her bloğun boş olmayan yazılarını çevirir; değişen blokları yeniden kurup yazar.
    /// </summary>
    /// <param name="cevir">Çevrilmemiş yazıyı alır; null ya da aynısı dönerse yazı kalır.</param>
    /// <returns>(değiştirilen yazı sayısı, toplam yazı sayısı)</returns>
    public static (int Degisen, int Toplam) Cevir(string yol, Func<string, string?> cevir)
    {
        var degisenler = new List<(int Tur, ushort Kimlik, ushort Dil, byte[] Veri)>();
        int degisen = 0, toplam = 0;

        using (var modul = new Win32Kaynak.Modul(yol))
        {
            foreach (var (kimlik, diller) in Win32Kaynak.Kimlikler(modul, Win32Kaynak.RT_STRING))
            {
                foreach (ushort dil in diller)
                {
                    byte[]? tampon = Win32Kaynak.Oku(modul, Win32Kaynak.RT_STRING, kimlik, dil);
                    if (tampon is null) continue;
                    string[] yazilar;
                    try { yazilar = Coz(tampon); }
                    catch (Exception özelDurum) when (özelDurum is ArgumentException or IndexOutOfRangeException) { continue; }

                    int blokDegisen = 0;
                    for (int i = 0; i < BlokBoyu; i++)
                    {
                        // Empty slots are unused ids, not strings.
                        if (yazilar[i].Length == 0) continue;
                        toplam++;
                        string? sonuc = cevir(yazilar[i]);
                        if (sonuc is not null && sonuc != yazilar[i])
                        {
                            yazilar[i] = sonuc;
                            blokDegisen++;
                        }
                    }
                    if (blokDegisen == 0) continue;

                    degisenler.Add((Win32Kaynak.RT_STRING, kimlik, dil, Kur(yazilar)));
                    degisen += blokDegisen;
                }
            }
        }

        if (degisenler.Count > 0)
            Win32Kaynak.Yaz(yol, degisenler);
        return (degisen, toplam);
    }

    private static string[] Coz(byte[] tampon)
    {
        var yazilar = new string[BlokBoyu];
        int konum = 0;
        for (int i = 0; i < BlokBoyu; i++)
        {
            int uzunluk = BitConverter.ToUInt16(tampon, konum);
            konum += 2;
            yazilar[i] = Encoding.Unicode.GetString(tampon, konum, uzunluk * 2);
            konum += uzunluk * 2;
        }
        return yazilar;
    }

    private static byte[] Kur(string[] yazilar)
    {
        using var akis = new MemoryStream();
        foreach (var yazi in yazilar)
        {
            akis.Write(BitConverter.GetBytes((ushort)yazi.Length));
            akis.Write(Encoding.Unicode.GetBytes(yazi));
        }
        return akis.ToArray();
    }
}
