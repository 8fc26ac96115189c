/*
 * Maps package values to display names in two languages and to the lowercase names used in keys.
 * Parse turns unknown or null names into Unlicensed, while Write throws for anything other than
 * the two named packages.
 */
using GalveTec.Contracts.Localization;
namespace GalveTec.Core.Licensing;

/// <summary>Ürün paketleri.</summary>
public static class Packages
{
    /// <summary>
    /// Counted inclusively. TrialEnd adds 89 days, so a start of 1 January gives 31 March as the
    /// last day in a non-leap year.
    /// </summary>
    public const int TrialDays = 90;

    /// <summary>Deneme başlangıç gününden itibaren tam 90 gün kapsar (Start, 89 gün sonrası son gün).</summary>
    public static DateOnly TrialEnd(DateOnly start) => start.AddDays(89);

    public static LocalizedText Name(Package package) => package switch
    {
        Package.Trial => new LocalizedText("90 günlük Türkçe arayüz denemesi", "90-day Turkish interface trial"),
        Package.Turkish => new LocalizedText("Türkçe Arayüz", "Turkish Interface"),
        _ => new LocalizedText("Lisanssız", "Unlicensed")
    };

    /// <summary>
    /// The name is trimmed and lowercased first, so " Deneme " parses as Trial.
    /// </summary>
    public static Package Parse(string? name) => name?.Trim().ToLowerInvariant() switch
    {
        "deneme" => Package.Trial,
        "turkce" => Package.Turkish,
        _ => Package.Unlicensed
    };

    public static string Write(Package package) => package switch
    {
        Package.Trial => "deneme",
        Package.Turkish => "turkce",
        _ => throw new ArgumentException("Lisanssız durum için anahtar üretilmez.", nameof(package))
    };
}
