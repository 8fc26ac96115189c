using System.Globalization;

namespace GalveTec.Core.ProjectInfo;

/// <summary>
/// Alan ve oran parametrelerinin metinlerinden sayı okur.
/// </summary>
public static class AreaText
{
    /// <summary>
    /// Metindeki ilk sayıyı okur; sayı yoksa ya da okunamazsa null döner.
    /// </summary>
    public static double? Parse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;

        string? cleaned = FirstNumber(text);
        return cleaned is null ? null : ParseNumber(cleaned);
    }

    /// <summary>
    /// Oran: metinde '%' varsa ya da değer 5 ve üstündeyse yüzde sayılıp 100'e bölünür, aksi halde olduğu gibi.
    /// </summary>
    public static double? ParseRatio(string? text)
    {
        double? value = Parse(text);
        if (value is null) return null;
        // Safe to dereference, because Parse only returns a value for non-blank text. Example:
        // "35%" gives 0.35.
        if (text!.Contains('%')) return value / 100;
        // Example: "12" gives 0.12, "0.35" stays 0.35, and "4" stays 4. A bare value from 5 upward
        // is taken as a percentage.
        return value >= 5 ? value / 100 : value;
    }

    /// <summary>
    /// İlk rakamdan başlayan sayıyı alır; hemen önünde "-" varsa onu da alır.
    /// </summary>
    private static string? FirstNumber(string text)
    {
        int start = 0;
        while (start < text.Length && !char.IsDigit(text[start])) start++;
        if (start >= text.Length) return null;

        // The minus sign counts only when it sits directly before the first digit. In "- 3" the 3
        // stays positive.
        int signStart = start > 0 && text[start - 1] == '-' ? start - 1 : start;

        int end = start;
        while (end < text.Length && (char.IsDigit(text[end]) || text[end] == ',' || text[end] == '.')) end++;

        // Sondaki ayracı alma ("3.05." → "3.05").
        while (end > start && text[end - 1] is ',' or '.') end--;

        // Example: "yaklaşık 1.250,5 m²" gives "1.250,5".
        return text.Substring(signStart, end - signStart);
    }

    private static double? ParseNumber(string cleaned)
    {
        int lastComma = cleaned.LastIndexOf(',');
        int lastDot = cleaned.LastIndexOf('.');

        string normalized;
        if (lastComma >= 0 && lastDot >= 0)
        {
            // İkisi de varsa en sondaki ayraç ondalıktır; öteki binlik.
            char decimalSep = lastComma > lastDot ? ',' : '.';
            char groupSep = decimalSep == ',' ? '.' : ',';
            // Example: "1.234,5" becomes "1234.5", and "1,234.5" becomes "1234.5".
            normalized = cleaned.Replace(groupSep.ToString(), "").Replace(decimalSep, '.');
        }
        else if (lastComma >= 0)
        {
            // Example: "1,250" gives 1250 because exactly three digits follow the comma, while
            // "2,5" gives 2.5.
            normalized = IsGrouping(cleaned, ',') ? cleaned.Replace(",", "") : cleaned.Replace(',', '.');
        }
        else if (lastDot >= 0)
        {
            // "12.500" is read as 12500, so a decimal written with exactly three places is taken
            // as thousands unless its integer part starts with 0 ("0.125" stays 0.125).
            normalized = IsGrouping(cleaned, '.') ? cleaned.Replace(".", "") : cleaned;
        }
        else
        {
            normalized = cleaned;
        }

        // Parsing uses the invariant culture, because the text has already been normalized to a
        // '.' decimal point.
        return double.TryParse(normalized, NumberStyles.Float, CultureInfo.InvariantCulture, out double value)
            ? value
            : null;
    }

    /// <summary>
    /// Ayraç birden çok kez geçiyorsa ya da tek ayracın ardından tam 3 hane gelip tam sayı kısmı 0 ile başlamıyorsa binlik ayracıdır.
    /// </summary>
    private static bool IsGrouping(string cleaned, char separator)
    {
        int first = cleaned.IndexOf(separator);
        if (first < 0) return false;
        // Two occurrences of the same separator mark it as grouping. Example: "1.234.567" gives
        // 1234567.
        if (first != cleaned.LastIndexOf(separator)) return true;
        // A leading zero before the only separator marks a decimal. Example: "0.125" gives 0.125.
        if (cleaned.Substring(0, first).TrimStart('-').StartsWith('0')) return false;
        return cleaned.Length - first - 1 == 3;
    }
}
