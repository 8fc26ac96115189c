using System;
using System.Collections.Generic;

namespace GalveTec.Core.Quantity;

/// <summary>
/// Türkçe harf kurallarıyla metin karşılaştırma ve kelime eşleştirme yardımcıları.
/// </summary>
public static class TurkishText
{
    /// <summary>
    /// tr-TR maps i↔İ and ı↔I. Under the invariant culture "siva" would become "SIVA"; here it
    /// becomes "SİVA", which does not contain "SIVA".
    /// </summary>
    private static readonly System.Globalization.CultureInfo Turkish
        = System.Globalization.CultureInfo.GetCultureInfo("tr-TR");

    /// <summary>
    /// Türkçe büyük harf kuralı burada sabitleniyor.
    /// </summary>
    public static string Upper(string? value) => (value ?? string.Empty).ToUpper(Turkish);

    /// <summary>
    /// Metnin Türkçe kurallarla küçük harf hali.
    /// </summary>
    public static string Lower(string? value) => (value ?? string.Empty).ToLower(Turkish);

    public static bool Contains(string? haystack, string? needle)
    {
        // Without this, an empty needle would match every text, because ordinal Contains is true
        // for an empty string.
        if (string.IsNullOrWhiteSpace(needle)) return false;
        // Both sides are upper-cased with the same culture, so the case of the needle does not
        // matter.
        return Upper(haystack).Contains(Upper(needle), StringComparison.Ordinal);
    }

    public static bool ContainsAny(string? haystack, IReadOnlyList<string> needles)
    {
        for (int i = 0; i < needles.Count; i++)
            if (Contains(haystack, needles[i])) return true;
        return false;
    }

    public static bool Equals(string? left, string? right) =>
        string.Equals(Upper(left), Upper(right), StringComparison.Ordinal);

    /// <summary>
    /// Küçük harfe çevirir ve şapkalı harflerin şapkasını siler.
    /// </summary>
    public static string Simplify(string? value)
    {
        string lower = Lower(value);
        var builder = new System.Text.StringBuilder(lower.Length);
        foreach (char c in lower)
            builder.Append(c switch { 'â' => 'a', 'î' => 'i', 'û' => 'u', 'ê' => 'e', 'ô' => 'o', _ => c });
        return builder.ToString();
    }

    /// <summary>
    /// Sadeleştirilmiş metni harf ve rakam dışındaki karakterlerden kelimelere böler.
    /// </summary>
    public static IReadOnlyList<string> Words(string? text)
    {
        string simplified = Simplify(text);
        var words = new List<string>();
        var buffer = new System.Text.StringBuilder();
        foreach (char c in simplified)
        {
            // Any non-letter, non-digit character ends a word, including '-' and '.'. "2.kat"
            // splits into "2" and "kat".
            if (char.IsLetterOrDigit(c)) { buffer.Append(c); continue; }
            if (buffer.Length > 0) { words.Add(buffer.ToString()); buffer.Clear(); }
        }
        if (buffer.Length > 0) words.Add(buffer.ToString());
        return words;
    }

    /// <summary>
    /// Kelime köke eşitse ya da en az üç harfli kökle (veya kökün yumuşamış haliyle) başlıyorsa eşleşir.
    /// </summary>
    public static bool WordMatches(string? word, string? stem)
    {
        string simpleWord = Simplify(word);
        string simpleStem = Simplify(stem);
        if (simpleWord.Length == 0 || simpleStem.Length == 0) return false;
        if (string.Equals(simpleWord, simpleStem, StringComparison.Ordinal)) return true;
        // A stem shorter than three letters must equal the whole word. Otherwise a stem like "ka"
        // would match almost anything.
        if (simpleStem.Length < 3) return false;
        if (simpleWord.StartsWith(simpleStem, StringComparison.Ordinal)) return true;
        // Covers consonant softening before a suffix. Example: the stem "kapak" becomes "kapağ",
        // which matches the word "kapağı".
        string? softened = Soften(simpleStem);
        return softened is not null && simpleWord.StartsWith(softened, StringComparison.Ordinal);
    }

    /// <summary>
    /// Kökün son ünsüzünü yumuşatır (k→ğ, p→b, t→d, ç→c); yumuşamıyorsa null.
    /// </summary>
    private static string? Soften(string stem)
    {
        // The stem is never empty here, because WordMatches has already returned for empty input.
        char last = stem[stem.Length - 1];
        char soft = last switch { 'k' => 'ğ', 'p' => 'b', 't' => 'd', 'ç' => 'c', _ => '\0' };
        return soft != '\0' ? stem.Substring(0, stem.Length - 1) + soft : null;
    }
}
