using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace GalveTec.DilPaketi;

/// <summary>
/// Dil paketini kurmadan önce Revit sürümünü doğrulanmış sürüm listesine göre denetler.
/// </summary>
public static class SurumKilidi
{
    /// <summary>
    /// Dil paketinin denendiği Revit sürümleri (ana.ara sürüm).
    /// </summary>
    public static IReadOnlyList<string> DogrulanmisSurumler { get; } =
        new[] { "24.3", "25.5", "26.5", "27.2" };

    private static readonly Regex SurumDeseni = new(
        @"^\s*(\d+)\.(\d+)",
        RegexOptions.Compiled);

    /// <summary>
    /// Revit sürüm dizesini ana.ara sürüme çözer ve kabul eder ya da reddeder. Doğrulanmış bir
    /// sürüm kabul edilir; desteklenen bir yılın denenmemiş ara sürümü uyarıyla kabul edilir;
    /// desteklenmeyen bir yıl reddedilir.
    /// </summary>
    public static (bool Kabul, string Mesaj) Denetle(string? revitDosyaSurumu)
    {
        if (string.IsNullOrWhiteSpace(revitDosyaSurumu))
            return (false, "Revit sürümü okunamadı; dil paketi kurulmadı.");

        var eslesme = SurumDeseni.Match(revitDosyaSurumu);
        if (!eslesme.Success)
            return (false, $"Revit sürümü anlaşılamadı ('{revitDosyaSurumu}'); dil paketi kurulmadı.");

        var ana = eslesme.Groups[1].Value;
        // Key is built from the captured digits as written, so "25.05" gives "25.05" and does not
        // match "25.5".
        var kilit = $"{ana}.{eslesme.Groups[2].Value}";
        if (DogrulanmisSurumler.Contains(kilit, StringComparer.Ordinal))
            return (true, $"Revit {revitDosyaSurumu}: doğrulanmış ara sürüm ({kilit}).");

        // A major with any tested minor counts as a supported year, so "25.9" is accepted with a
        // warning while "23.1" is refused.
        if (!DogrulanmisSurumler.Any(s => s.StartsWith(ana + ".", StringComparison.Ordinal)))
        {
            // Years are formed by prefixing "20" to each major, e.g. "24.3" gives "2024"; Distinct
            // keeps one entry per year.
            var yillar = string.Join(", ", DogrulanmisSurumler.Select(s => "20" + s.Split('.')[0]).Distinct());
            return (false, $"Revit {revitDosyaSurumu}: bu Revit yılı desteklenmiyor (desteklenen: {yillar}); dil paketi kurulmadı. Yine de kurmak isterseniz --zorla kullanın.");
        }

        return (true, $"Revit {revitDosyaSurumu}: bu ara sürüm henüz denenmedi " +
            $"(denenenler: {string.Join(", ", DogrulanmisSurumler)}); " +
            "paket yapı doğrulamasıyla kuruluyor.");
    }

    /// <summary>Revit klasöründeki en-US/Revit.dll dosyasının sürümünü okuyup denetler; dosya yoksa reddeder.</summary>
    public static (bool Kabul, string Mesaj) DenetleKlasor(string revitKlasoru)
    {
        var kaynak = Path.Combine(revitKlasoru, "en-US", "Revit.dll");
        if (!File.Exists(kaynak))
            return (false, $"Revit.dll bulunamadı ({kaynak}); dil paketi kurulmadı.");

        // FileVersion can be null or empty when the file carries no version resource; Denetle then
        // refuses it.
        var surum = FileVersionInfo.GetVersionInfo(kaynak).FileVersion;
        return Denetle(surum);
    }
}
