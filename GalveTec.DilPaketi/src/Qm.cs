/*
 * Reads and writes compiled translation files: a fixed 16-byte signature followed by sections,
 * each a tag byte and a big-endian 32-bit length. Oku keeps only the BolumKayitlar section and
 * splits it into QmKaydi records. Yaz writes each record that has a translation into that section
 * and builds a BolumArama section of (hash, offset) pairs sorted by hash, hashing the source text
 * plus comment with ElfKarma.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GalveTec.DilPaketi;

/// <summary>Derlenmiş bir çeviri kaydı.</summary>
public sealed record QmKaydi(string Baglam, string Kaynak, string Aciklama, string Ceviri);

/// <summary>
/// QTranslator'ın .qm dosyası biçiminde çeviri kayıtlarının okunması ve yazılması.
/// </summary>
public static class Qm
{
    private const byte BolumArama = 0x42;
    private const byte BolumKayitlar = 0x69;
    private const byte EtiketSon = 1, EtiketCeviri = 3, EtiketOzet = 5;
    private const byte EtiketKaynak = 6, EtiketBaglam = 7, EtiketAciklama = 8;
    private static readonly byte[] Imza = Convert.FromHexString("3cb86418caef9c95cd211cbf60a1bddd");

    /// <summary>
    /// ELF hash over the bytes: each byte is shifted in, the top nibble is folded back into bits 4
    /// to 7 and then cleared. For the single byte 0x41 the result is 0x41; an empty span, or any
    /// input that hashes to 0, gives 1.
    /// </summary>
    public static uint ElfKarma(ReadOnlySpan<byte> veri)
    {
        uint h = 0;
        foreach (byte b in veri)
        {
            h = (h << 4) + b;
            uint ust = h & 0xF0000000;
            if (ust != 0) h ^= ust >> 24;
            h &= ~ust;
        }
        return h == 0 ? 1u : h;
    }

    public static List<QmKaydi> Oku(string yol)
    {
        byte[] veri = File.ReadAllBytes(yol);
        if (veri.Length < 16 || !veri.AsSpan(0, 16).SequenceEqual(Imza))
            throw new KaynakHatasi($"{yol} bir .qm dosyası değil");

        byte[]? govde = null;
        int konum = 16;
        // Sections are walked by their length prefixes; a later BolumKayitlar section replaces an
        // earlier one, and all other sections are skipped.
        while (konum + 5 <= veri.Length)
        {
            byte etiket = veri[konum];
            int uzunluk = (int)BinaryPrimitives.ReadUInt32BigEndian(veri.AsSpan(konum + 1, 4));
            konum += 5;
            if (etiket == BolumKayitlar) govde = veri.AsSpan(konum, uzunluk).ToArray();
            konum += uzunluk;
        }

        var kayitlar = new List<QmKaydi>();
        // A file without a BolumKayitlar section yields an empty list, not an error.
        if (govde is null) return kayitlar;
        string baglam = "", kaynak = "", aciklama = "", ceviri = "";
        int i = 0;
        while (i < govde.Length)
        {
            byte etiket = govde[i++];
            // EtiketSon closes a record; a record with no source text is dropped, and all four
            // fields are reset for the next one.
            if (etiket == EtiketSon)
            {
                if (kaynak.Length > 0) kayitlar.Add(new QmKaydi(baglam, kaynak, aciklama, ceviri));
                baglam = kaynak = aciklama = ceviri = "";
                continue;
            }
            // EtiketOzet carries a fixed 4-byte value with no length prefix, so it is skipped
            // directly.
            if (etiket == EtiketOzet) { i += 4; continue; }

            // Every other tag has a big-endian length and a payload; unknown tags are skipped by
            // that length.
            int uzunluk = (int)BinaryPrimitives.ReadUInt32BigEndian(govde.AsSpan(i, 4));
            i += 4;
            var deger = govde.AsSpan(i, uzunluk);
            i += uzunluk;
            switch (etiket)
            {
                case EtiketKaynak: kaynak = Encoding.UTF8.GetString(deger); break;
                case EtiketBaglam: baglam = Encoding.UTF8.GetString(deger); break;
                case EtiketAciklama: aciklama = Encoding.UTF8.GetString(deger); break;
                // The translation is UTF-16 big-endian while the other fields are UTF-8, matching
                // how Yaz encodes them.
                case EtiketCeviri: ceviri = Encoding.BigEndianUnicode.GetString(deger); break;
            }
        }
        // SON etiketiyle kapanmamış son kaydı da ekle.
        if (kaynak.Length > 0) kayitlar.Add(new QmKaydi(baglam, kaynak, aciklama, ceviri));
        return kayitlar;
    }

    public static int Yaz(string yol, IEnumerable<QmKaydi> kayitlar)
    {
        using var govde = new MemoryStream();
        var ozet = new List<(uint Karma, uint Konum)>();
        foreach (QmKaydi k in kayitlar)
        {
            // Records with an empty translation are left out, so they appear neither in the body
            // nor in the returned count.
            if (k.Ceviri.Length == 0) continue;
            // Offset of the record's first byte within the body, stored next to its hash in the
            // lookup table.
            uint konum = (uint)govde.Length;
            AlanYaz(govde, EtiketCeviri, Encoding.BigEndianUnicode.GetBytes(k.Ceviri));
            AlanYaz(govde, EtiketAciklama, Encoding.UTF8.GetBytes(k.Aciklama));
            AlanYaz(govde, EtiketKaynak, Encoding.UTF8.GetBytes(k.Kaynak));
            AlanYaz(govde, EtiketBaglam, Encoding.UTF8.GetBytes(k.Baglam));
            govde.WriteByte(EtiketSon);
            byte[] anahtar = Encoding.UTF8.GetBytes(k.Kaynak + k.Aciklama);
            ozet.Add((ElfKarma(anahtar), konum));
        }
        // Tuples sort by hash first, then by offset when two hashes collide.
        ozet.Sort();
        using var hucre = new MemoryStream();
        foreach (var (karma, konum) in ozet)
        {
            hucre.Write(BigEndian(karma));
            hucre.Write(BigEndian(konum));
        }

        using var cikti = new MemoryStream();
        cikti.Write(Imza);
        BolumYaz(cikti, BolumArama, hucre.ToArray());
        BolumYaz(cikti, BolumKayitlar, govde.ToArray());
        File.WriteAllBytes(yol, cikti.ToArray());
        // Equals the number of records actually written.
        return ozet.Count;
    }

    private static void AlanYaz(Stream akis, byte etiket, byte[] veri)
    {
        akis.WriteByte(etiket);
        akis.Write(BigEndian((uint)veri.Length));
        akis.Write(veri);
    }

    private static void BolumYaz(Stream akis, byte etiket, byte[] govde)
    {
        akis.WriteByte(etiket);
        akis.Write(BigEndian((uint)govde.Length));
        akis.Write(govde);
    }

    private static byte[] BigEndian(uint deger)
    {
        byte[] b = new byte[4];
        BinaryPrimitives.WriteUInt32BigEndian(b, deger);
        return b;
    }
}
