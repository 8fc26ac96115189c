/*
 * Wraps kernel32 resource functions so callers can list, read and rewrite menu, dialog and
 * string-table resources in a PE file. Modul opens the file as data and holds the handle that
 * Kimlikler and Oku query. Yaz takes a path instead and batches all replacements into one
 * BeginUpdateResource/EndUpdateResource transaction.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GalveTec.DilPaketi;

/// <summary>
/// Win32 kaynak API'si (RT_DIALOG/RT_MENU/RT_STRING) üzerinden DLL kaynaklarını
/// okuma ve yazma katmanı.
/// </summary>
internal static class Win32Kaynak
{
    /// <summary>
    /// Combined when loading, so the file is mapped for resource access only and its entry point is
    /// not run.
    /// </summary>
    private const uint LOAD_LIBRARY_AS_DATAFILE = 0x00000002;
    private const uint LOAD_LIBRARY_AS_IMAGE_RESOURCE = 0x00000020;

    /// <summary>
    /// Standard integer resource type IDs, passed as the pointer-sized type argument.
    /// </summary>
    internal const int RT_MENU = 4;
    internal const int RT_DIALOG = 5;
    internal const int RT_STRING = 6;

    /// <summary>
    /// Returning true from a callback continues the enumeration.
    /// </summary>
    internal delegate bool AdGeriCagri(nint modul, nint tur, nint ad, nint parametre);

    internal delegate bool DilGeriCagri(nint modul, nint tur, nint ad, ushort dil, nint parametre);

    [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "LoadLibraryExW")]
    private static extern nint LoadLibraryExW(string dosya, nint ayrilmis, uint bayraklar);

    [DllImport("kernel32", SetLastError = true, EntryPoint = "FreeLibrary")]
    private static extern bool FreeLibrary(nint modul);

    [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "EnumResourceNamesW")]
    private static extern bool EnumResourceNamesW(nint modul, nint tur, AdGeriCagri geriCagri, nint parametre);

    [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "EnumResourceLanguagesW")]
    private static extern bool EnumResourceLanguagesW(nint modul, nint tur, nint ad, DilGeriCagri geriCagri, nint parametre);

    [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "FindResourceExW")]
    private static extern nint FindResourceExW(nint modul, nint tur, nint ad, ushort dil);

    [DllImport("kernel32", SetLastError = true, EntryPoint = "LoadResource")]
    private static extern nint LoadResource(nint modul, nint kaynak);

    [DllImport("kernel32", SetLastError = true, EntryPoint = "LockResource")]
    private static extern nint LockResource(nint veri);

    [DllImport("kernel32", SetLastError = true, EntryPoint = "SizeofResource")]
    private static extern uint SizeofResource(nint modul, nint kaynak);

    [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "BeginUpdateResourceW")]
    private static extern nint BeginUpdateResourceW(string dosya, bool mevcutlariSil);

    [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "UpdateResourceW")]
    private static extern bool UpdateResourceW(nint guncelleme, nint tur, nint ad, ushort dil, byte[] veri, uint uzunluk);

    [DllImport("kernel32", SetLastError = true, EntryPoint = "EndUpdateResourceW")]
    private static extern bool EndUpdateResourceW(nint guncelleme, bool vazgec);

    /// <summary>Bir DLL'deki <tt>tur</tt> türünde bulunan (kimlik, diller) çiftleri.
    /// Resource API'nin EnumResource* geri çağrılarını (iki aşamalı: önce ad, her
    /// ad için dil) tek bir liste içinde paketler.</summary>
    internal static List<(ushort Kimlik, List<ushort> Diller)> Kimlikler(Modul modul, int tur)
    {
        var adlar = new List<ushort>();
        AdGeriCagri adGeri = (_, _, ad, _) =>
        {
            // Values above 0xFFFF are pointers to resource name strings; only integer IDs are
            // collected, so named resources are skipped.
            if (ad <= 0xFFFF) adlar.Add((ushort)ad);
            return true;
        };
        // The result is ignored; a module with no resources of this type just yields an empty
        // list.
        EnumResourceNamesW(modul.Tutamak, tur, adGeri, 0);
        // Keeps the delegate alive until the native enumeration returns, since the marshaled
        // function pointer is valid only while the delegate is.
        GC.KeepAlive(adGeri);

        var sonuc = new List<(ushort, List<ushort>)>();
        foreach (var kimlik in adlar)
        {
            var diller = new List<ushort>();
            DilGeriCagri dilGeri = (_, _, _, dil, _) => { diller.Add(dil); return true; };
            EnumResourceLanguagesW(modul.Tutamak, tur, kimlik, dilGeri, 0);
            GC.KeepAlive(dilGeri);
            // One entry per ID carrying every language found for it.
            sonuc.Add((kimlik, diller));
        }
        return sonuc;
    }

    /// <summary>Kaynağın ham baytları; kaynak bulunamazsa ya da boşsa null.</summary>
    internal static byte[]? Oku(Modul modul, int tur, ushort kimlik, ushort dil)
    {
        var kaynak = FindResourceExW(modul.Tutamak, tur, kimlik, dil);
        if (kaynak == 0) return null;
        var uzunluk = SizeofResource(modul.Tutamak, kaynak);
        var yukleme = LoadResource(modul.Tutamak, kaynak);
        var isaretci = LockResource(yukleme);
        // A zero size also returns null, so callers cannot tell an empty resource from a missing
        // one.
        if (isaretci == 0 || uzunluk == 0) return null;
        var veri = new byte[uzunluk];
        // Copied out because the pointer refers into the mapped module and is invalid once the
        // Modul is disposed.
        Marshal.Copy(isaretci, veri, 0, (int)uzunluk);
        return veri;
    }

    /// <summary>Kayıtları tek bir güncelleme işleminde DLL'e yazar; biri
    /// yazılamazsa hiçbir değişiklik kaydedilmez.</summary>
    internal static void Yaz(string yol, IEnumerable<(int Tur, ushort Kimlik, ushort Dil, byte[] Veri)> kayitlar)
    {
        // false keeps existing resources; only the listed entries are replaced or added.
        var guncelleme = BeginUpdateResourceW(yol, false);
        if (guncelleme == 0)
            throw new KaynakHatasi($"{yol} güncellemeye açılamadı (hata {Marshal.GetLastWin32Error()})");
        var basarili = true;
        foreach (var (tur, kimlik, dil, veri) in kayitlar)
        {
            // Stops at the first failed entry.
            if (!UpdateResourceW(guncelleme, tur, kimlik, dil, veri, (uint)veri.Length))
            {
                basarili = false;
                break;
            }
        }
        // Bir kayıt yazılamadıysa güncellemeden vazgeçilir.
        if (!EndUpdateResourceW(guncelleme, vazgec: !basarili))
            throw new KaynakHatasi($"{yol} yazılamadı (hata {Marshal.GetLastWin32Error()})");
        // When discarding succeeded the file is unchanged and this reports the failed entry; an
        // error from EndUpdateResourceW itself is reported first.
        if (!basarili) throw new KaynakHatasi($"{yol}: UpdateResource başarısız");
    }

    /// <summary>Bir PE'nin (DLL/EXE) kaynakları. LoadLibraryEx ile veri dosyası
    /// olarak açılır; Dispose'ta FreeLibrary.</summary>
    internal sealed class Modul : IDisposable
    {
        internal nint Tutamak { get; }

        internal Modul(string yol)
        {
            // The constructor throws on failure, so a constructed Modul always holds a non-zero
            // handle.
            this.Tutamak = LoadLibraryExW(yol, 0, LOAD_LIBRARY_AS_DATAFILE | LOAD_LIBRARY_AS_IMAGE_RESOURCE);
            if (this.Tutamak == 0)
                throw new KaynakHatasi($"{yol} yüklenemedi (hata {Marshal.GetLastWin32Error()})");
        }

        public void Dispose()
        {
            // Unloads the module; the handle must not be used afterward.
            if (this.Tutamak != 0) FreeLibrary(this.Tutamak);
        }
    }
}
