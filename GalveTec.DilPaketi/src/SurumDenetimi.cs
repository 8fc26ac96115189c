using System.Diagnostics;

namespace GalveTec.DilPaketi;

/// <summary>
/// Kurulu paketin Revit sürümüyle uyumu, <c>nl-NL</c> altındaki <c>Revit.dll</c>'in
/// sürümü <c>en-US</c> altındaki kopyasınınkiyle karşılaştırılarak bulunur.
/// </summary>
public static class SurumDenetimi
{
    /// <summary>Her Revit sürümünde <c>&lt;yerel&gt;/</c> altında bir kopyası bulunan sürüm ölçütü.</summary>
    private const string OlcutDosyasi = "Revit.dll";

    /// <summary>Çalışan işlemin ana modülünün bulunduğu klasör.</summary>
    public static string? CalisanRevitKlasoru() =>
        Process.GetCurrentProcess().MainModule?.FileName is { } exe
            ? Path.GetDirectoryName(exe) : null;

    /// <summary>
    /// <paramref name="revitKlasoru"/>'ndeki paketi denetler.
    /// </summary>
    /// <returns>
    /// <c>nl-NL</c> altında <b>Revit.dll</b> yoksa <see cref="PaketDurumu.Kurulmamis"/>;
    /// iki kopyanın sürümü okunabiliyor ve aynıysa <see cref="PaketDurumu.Uyumlu"/>,
    /// değilse <see cref="PaketDurumu.Eslesmemis"/>. Bulunan ve paketlenmiş sürümler de döner.
    /// </returns>
    public static (PaketDurumu Durum, string? BulunanSurum, string? PaketlenmisSurum) Denetle(string revitKlasoru)
    {
        // The folder name is "en-US" here but "en-us" in SemaDeposu; Windows paths ignore the case
        // difference.
        var kurulu = Path.Combine(revitKlasoru, "en-US", OlcutDosyasi);
        var paketli = Path.Combine(revitKlasoru, "nl-NL", OlcutDosyasi);
        if (!File.Exists(paketli))
            return (PaketDurumu.Kurulmamis, Surum(kurulu), null);
        var bulunan = Surum(kurulu);
        var paketlenmis = Surum(paketli);
        // A null version never counts as compatible, so an unreadable version gives Eslesmemis,
        // not Uyumlu.
        return (bulunan != null && bulunan == paketlenmis ? PaketDurumu.Uyumlu : PaketDurumu.Eslesmemis,
                bulunan, paketlenmis);
    }

    /// <summary>
    /// FileVersion is compared as a raw string, so "1.0" and "1.0.0" count as different versions.
    /// </summary>
    private static string? Surum(string yol) =>
        File.Exists(yol) ? FileVersionInfo.GetVersionInfo(yol).FileVersion : null;
}
