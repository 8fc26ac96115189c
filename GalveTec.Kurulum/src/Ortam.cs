/*
 * Computes install locations, per-user paths and shortcut lists for an add-in, all built from the
 * version string, so changing that string moves every path. Helpers check for administrator rights
 * and a running host process. One helper relaunches the current executable elevated, quoting each
 * argument so the child sees the same values. Profile and shortcut discovery scan sibling profile
 * folders and Start menu and desktop trees, skipping folders that throw access or IO errors.
 * Shortcut read and write create a WScript.Shell COM object per call and release it in finally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Linq;
using System.Security.Principal;

namespace GalveTec.Kurulum;

/// <summary>Revit ve eklenti kurulum dizinlerini bulan yardımcı.</summary>
public static class Ortam
{
    /// <summary>
    /// Every path property and the shortcut name filter read this value when they are called. It
    /// must be set before paths are computed, and nothing here checks it against
    /// DesteklenenSurumler.
    /// </summary>
    public static string RevitSurumu { get; set; } = "2027";
    public static readonly IReadOnlyList<string> DesteklenenSurumler = ["2024", "2025", "2026", "2027"];

    public const string UrunAdi = "GalveTec for Revit";
    public const string BaslaticiAdi = "galvetec-revit-baslat.exe";
    public const string BaslaticiKlasorAdi = "Baslatici";

    /// <summary>Varsayılan Revit kurulum klasörü.</summary>
    public static string VarsayilanRevitKlasoru =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                     "Autodesk", "Revit " + RevitSurumu);

    /// <summary>Autodesk ortak dosyalarındaki Revit şema deposu (Localization klasörü).</summary>
    public static string SemaDeposu =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles),
                     "Autodesk Shared", "Revit Schemas " + RevitSurumu, "Localization");

    /// <summary>Eklentinin DLL'lerini ve sürüm işaretçisini koyduğu klasör.</summary>
    public static string EklentiKlasoru =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                     "ElreNo", "GalveTec for Revit " + RevitSurumu);

    /// <summary>Kurulumun yazıldığını gösteren sürüm işaretçisi.</summary>
    public static string KayitDosyasi => Path.Combine(EklentiKlasoru, "kurulum.json");

    /// <summary>Belirli bir kullanıcının Revit eklenti manifest klasörü.</summary>
    public static string ManifestKlasoru(string kullaniciProfili) =>
        Path.Combine(kullaniciProfili, "AppData", "Roaming", "Autodesk", "Revit", "Addins", RevitSurumu);

    /// <summary>Belirli bir kullanıcının Revit.ini dosyası.</summary>
    public static string RevitIni(string kullaniciProfili) =>
        Path.Combine(kullaniciProfili, "AppData", "Roaming", "Autodesk", "Revit",
                     "Autodesk Revit " + RevitSurumu, "Revit.ini");

    /// <summary>Mevcut kullanıcı yönetici haklarıyla çalışıyor mu?</summary>
    public static bool YoneticiMi()
    {
        // On other platforms this returns false rather than throwing, so such a run counts as not
        // elevated.
        if (!OperatingSystem.IsWindows())
            return false;
        using var identity = WindowsIdentity.GetCurrent();
        return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
    }

    /// <summary>Revit açıkken DLL değiştirilmemeli.</summary>
    public static bool RevitCalisiyorMu() => Process.GetProcessesByName("Revit").Length > 0;

    /// <summary>Kurulumu UAC ile yöneticiye yeniden başlatır ve çıkış kodunu döndürür.</summary>
    public static int? YoneticiOlarakYenidenBaslat(string[] argumanlar)
    {
        // If the executable path can't be resolved, the caller gets the same null as for a
        // cancelled prompt.
        var yol = Process.GetCurrentProcess().MainModule?.FileName;
        if (yol is null)
            return null;
        // The runas verb only works with UseShellExecute set to true. Each argument is re-quoted
        // by KomutSatiriArgumani so the elevated copy receives the original array.
        var baslatma = new ProcessStartInfo(yol)
        {
            UseShellExecute = true,
            Verb = "runas",
            Arguments = string.Join(" ", argumanlar.Select(KomutSatiriArgumani)),
        };
        try
        {
            using var surec = Process.Start(baslatma);
            if (surec is null)
                return null;
            // This blocks until the elevated copy exits, so its exit code can be returned.
            surec.WaitForExit();
            return surec.ExitCode;
        }
        catch (System.ComponentModel.Win32Exception)
        {
            return null; // Kullanıcı UAC isteminde iptal etti.
        }
    }

    /// <summary>
    /// Non-empty text with no space, tab or quote is returned unchanged, and an empty argument
    /// becomes a pair of quotes. Backslashes are only doubled when a quote follows them. Example:
    /// a\"b has one pending backslash before the quote, so it becomes three backslashes and the
    /// quote, giving "a\\\"b". C:\My Dir\ ends with one backslash, which is doubled before the
    /// closing quote.
    /// </summary>
    internal static string KomutSatiriArgumani(string arguman)
    {
        if (arguman.Length > 0 && arguman.IndexOfAny([' ', '\t', '"']) < 0)
            return arguman;

        var sonuc = new System.Text.StringBuilder("\"");
        var terminalBackslashSayisi = 0;
        foreach (var karakter in arguman)
        {
            if (karakter == '\\')
            {
                terminalBackslashSayisi++;
                continue;
            }
            if (karakter == '"')
            {
                sonuc.Append('\\', terminalBackslashSayisi * 2 + 1).Append('"');
            }
            else
            {
                sonuc.Append('\\', terminalBackslashSayisi).Append(karakter);
            }
            terminalBackslashSayisi = 0;
        }
        // Doubling the trailing run keeps the closing quote from being read as escaped.
        return sonuc.Append('\\', terminalBackslashSayisi * 2).Append('"').ToString();
    }

    /// <summary>
    /// Gerçek kullanıcı profilini ve yetkisiz klasörlerde başarısız olmadan
    /// Revit kurulum işaretçisi bulunan diğer profilleri tespit eder.
    /// </summary>
    public static List<string> KullaniciProfilleri()
    {
        var sonuc = new List<string>();
        // The running user counts if either the manifest folder or the folder holding the ini file
        // exists.
        var aktif = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        if (Directory.Exists(ManifestKlasoru(aktif)) ||
            Directory.Exists(Path.GetDirectoryName(RevitIni(aktif))))
        {
            sonuc.Add(aktif);
        }

        // Siblings of the profile's parent folder are treated as other profiles. If the parent is
        // missing, only the active user can be returned.
        var kokKlasor = Path.GetDirectoryName(aktif);
        if (kokKlasor is null || !Directory.Exists(kokKlasor))
            return sonuc;

        foreach (var klasor in GuvenliKlasorler(kokKlasor))
        {
            // Other profiles qualify only by the ini folder. The case-insensitive check stops the
            // active profile from being added twice.
            if (!sonuc.Contains(klasor, StringComparer.OrdinalIgnoreCase) &&
                Directory.Exists(Path.GetDirectoryName(RevitIni(klasor))))
            {
                sonuc.Add(klasor);
            }
        }
        return sonuc;
    }

    /// <summary>
    /// Ortak ve kullanıcıya ait Başlat/Masaüstü dizinlerindeki Revit kısayolları
    /// (Add-In kısayolları hariç).
    /// </summary>
    public static List<string> RevitKisayollari()
    {
        var sonuc = new List<string>();
        // Empty paths from GetFolderPath and folders that don't exist fail Directory.Exists and
        // are dropped.
        var kokler = new[]
        {
            Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu),
            Environment.GetFolderPath(Environment.SpecialFolder.StartMenu),
            Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory),
            Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
        }.Where(Directory.Exists);

        foreach (var kok in kokler)
        {
            foreach (var yol in GuvenliKisayollar(kok))
            {
                var ad = Path.GetFileNameWithoutExtension(yol);
                // The name must contain the literal prefix followed by the current version,
                // compared case-insensitively. With version 2027, a 2026 shortcut does not match,
                // and any name containing Add-In is excluded.
                if (ad.Contains("Revit " + RevitSurumu, StringComparison.OrdinalIgnoreCase) &&
                    !ad.Contains("Add-In", StringComparison.OrdinalIgnoreCase))
                {
                    sonuc.Add(yol);
                }
            }
        }
        return sonuc;
    }

    /// <summary>
    /// Only the direct children are listed. An access or IO error on the root gives an empty list,
    /// so the scan ends quietly.
    /// </summary>
    private static IEnumerable<string> GuvenliKlasorler(string kok)
    {
        try
        {
            return Directory.GetDirectories(kok);
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
        {
            return Array.Empty<string>();
        }
    }

    /// <summary>
    /// The tree is walked depth-first with an explicit stack instead of recursion. If
    /// GetDirectories throws on a folder, its subfolders are skipped, but the .lnk files already
    /// listed from it stay.
    /// </summary>
    private static IEnumerable<string> GuvenliKisayollar(string klasor)
    {
        var sonuc = new List<string>();
        var yiginlar = new Stack<string>();
        yiginlar.Push(klasor);
        while (yiginlar.Count > 0)
        {
            var aktif = yiginlar.Pop();
            try
            {
                sonuc.AddRange(Directory.GetFiles(aktif, "*.lnk"));
                foreach (var alt in Directory.GetDirectories(aktif))
                    yiginlar.Push(alt);
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
            {
                // Erişilemeyen klasörler atlanır.
            }
        }
        return sonuc;
    }

    // ---- Başlatıcı ----

    /// <summary>Eklenti klasöründeki başlatıcının yolu.</summary>
    public static string BaslaticiYolu => Path.Combine(EklentiKlasoru, BaslaticiKlasorAdi, BaslaticiAdi);

    // ---- Revit kısayolu özelleştirme (WScript.Shell COM) ----

    /// <summary>
    /// .lnk kısayolunu okur. Hedef, argüman ve simge döner.
    /// WScript.Shell COM nesnesini kullanır.
    /// </summary>
    public static (string Hedef, string Argumanlar, string Simge)? KisayolOku(string yol)
    {
        // The COM object is declared outside try so that finally can release it on both success
        // and failure.
        dynamic? shell = null;
        try
        {
            // A ProgID that isn't registered gives null here instead of an exception.
            var shellType = Type.GetTypeFromProgID("WScript.Shell");
            if (shellType is null) return null;
            shell = Activator.CreateInstance(shellType)!;
            // The shortcut members are late-bound through dynamic, so a missing member surfaces as
            // RuntimeBinderException and leads to null.
            dynamic k = shell.CreateShortcut(yol);
            return ((string)k.TargetPath, (string)k.Arguments, (string)k.IconLocation);
        }
        catch (Exception ex) when (ex is COMException or Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
        {
            return null;
        }
        finally
        {
            if (shell != null) Marshal.FinalReleaseComObject(shell);
        }
    }

    /// <summary>.lnk dosyasını yeniden yazar; yalnızca argümanları değiştirir.</summary>
    public static bool KisayolYaz(string yol, string argumanlar)
        => KisayolYaz(yol, null, argumanlar, null);

    /// <summary>
    /// .lnk dosyasını yeniden yazar. hedef ve simge verilirse onlar da güncellenir.
    /// </summary>
    public static bool KisayolYaz(string yol, string? hedef, string argumanlar, string? simge)
    {
        dynamic? shell = null;
        try
        {
            var shellType = Type.GetTypeFromProgID("WScript.Shell");
            if (shellType is null) return false;
            shell = Activator.CreateInstance(shellType)!;
            dynamic k = shell.CreateShortcut(yol);
            // A null target or icon keeps the value already in the file. The arguments are always
            // overwritten, even with an empty string.
            if (hedef is not null) k.TargetPath = hedef;
            k.Arguments = argumanlar;
            if (simge is not null) k.IconLocation = simge;
            k.Save();
            return true;
        }
        catch (Exception ex) when (ex is COMException or Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
        {
            return false;
        }
        finally
        {
            if (shell != null) Marshal.FinalReleaseComObject(shell);
        }
    }

    /// <summary>Bir klasörü özyinelemeli kopyalar.</summary>
    public static void KlasoruKopyala(string kaynak, string hedef)
    {
        // The target is created first, files are copied over any existing ones, then each
        // subfolder is copied recursively. Files found only in the target are kept. No exception
        // is caught, so a failure partway leaves a partial copy.
        Directory.CreateDirectory(hedef);
        foreach (var dosya in Directory.GetFiles(kaynak))
            File.Copy(dosya, Path.Combine(hedef, Path.GetFileName(dosya)), overwrite: true);
        foreach (var dizin in Directory.GetDirectories(kaynak))
            KlasoruKopyala(dizin, Path.Combine(hedef, Path.GetFileName(dizin)));
    }
}
