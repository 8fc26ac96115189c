using System.Buffers.Binary;

namespace GalveTec.DilPaketi;

/// <summary>
/// Değiştirilen DLL'in Authenticode imzasını kaldırır. Kaynakları değişen dosyanın imzası
/// artık geçersizdir; geçersiz imza taşımaktansa imzasız kalır.
/// </summary>
public static class Imza
{
    // IMAGE_DIRECTORY_ENTRY_SECURITY: veri dizinlerinin beşincisi, sertifika tablosu.
    private const int GuvenlikDizini = 4;

    /// <summary>
    /// Sertifika tablosunu dosyadan atar, dizin kaydını sıfırlar ve sağlama toplamını
    /// yeniden hesaplar.
    /// </summary>
    /// <returns>İmza kaldırıldıysa true; dosya PE değilse ya da imzası yoksa false.</returns>
    public static bool Temizle(string dosya)
    {
        var veri = File.ReadAllBytes(dosya);
        if (veri.Length < 0x40 || veri[0] != 'M' || veri[1] != 'Z') return false;
        var pe = BinaryPrimitives.ReadInt32LittleEndian(veri.AsSpan(0x3C));
        if (pe < 0 || pe + 24 + 2 > veri.Length || BinaryPrimitives.ReadUInt32LittleEndian(veri.AsSpan(pe)) != 0x00004550)
            return false;
        // The optional header follows the 4-byte signature and the 20-byte file header; PE32 and
        // PE32+ differ only in where the data directories start.
        var secenekli = pe + 24;
        var sihir = BinaryPrimitives.ReadUInt16LittleEndian(veri.AsSpan(secenekli));
        var dizinler = secenekli + (sihir == 0x20B ? 112 : sihir == 0x10B ? 96 : -1);
        if (dizinler < secenekli) return false;
        var kayit = dizinler + GuvenlikDizini * 8;
        if (kayit + 8 > veri.Length || BinaryPrimitives.ReadUInt32LittleEndian(veri.AsSpan(dizinler - 4)) <= GuvenlikDizini)
            return false;

        // Unlike the other directories, the security entry holds a file offset, not an RVA.
        var konum = BinaryPrimitives.ReadUInt32LittleEndian(veri.AsSpan(kayit));
        var boyut = BinaryPrimitives.ReadUInt32LittleEndian(veri.AsSpan(kayit + 4));
        if (boyut == 0 || konum < kayit + 8 || konum > veri.Length) return false;

        // The certificate table sits at the end of the file, so cutting at its offset removes it.
        var yeni = veri.AsSpan(0, (int)konum).ToArray();
        BinaryPrimitives.WriteUInt64LittleEndian(yeni.AsSpan(kayit), 0);
        var toplamKonum = secenekli + 64;
        if (BinaryPrimitives.ReadUInt32LittleEndian(yeni.AsSpan(toplamKonum)) != 0)
            BinaryPrimitives.WriteUInt32LittleEndian(yeni.AsSpan(toplamKonum), SaglamaToplami(yeni, toplamKonum));
        File.WriteAllBytes(dosya, yeni);
        return true;
    }

    /// <summary>PE sağlama toplamı: sağlama alanı dışındaki 16 bitlik sözcüklerin katlanmış toplamı artı dosya boyu.</summary>
    private static uint SaglamaToplami(byte[] veri, int toplamKonum)
    {
        ulong toplam = 0;
        for (var i = 0; i < veri.Length; i += 2)
        {
            if (i >= toplamKonum && i < toplamKonum + 4) continue;
            toplam += i + 1 < veri.Length ? BinaryPrimitives.ReadUInt16LittleEndian(veri.AsSpan(i)) : veri[i];
            toplam = (toplam & 0xFFFF) + (toplam >> 16);
        }
        return (uint)((toplam & 0xFFFF) + (toplam >> 16)) + (uint)veri.Length;
    }
}
