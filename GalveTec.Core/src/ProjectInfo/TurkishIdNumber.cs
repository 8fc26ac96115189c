namespace GalveTec.Core.ProjectInfo;

/// <summary>A national ID number can be checked without any data at all: the TC kimlik is eleven digits with the first not
/// zero, the tenth worked out from the sums of the odd- and even-placed digits of the first nine, and the eleventh the
/// first ten summed; the vergi number is checked for being ten digits. A shareholder who wrote down a number nobody could
/// attach to a person was the thing compliance checking could not say, and this is the part of it that needs no register
/// at all.</summary>
public static class TurkishIdNumber
{
    public static IdNumberState CheckTcKimlik(string? text)
    {
        string? digits = Clean(text);
        if (digits is null)
        {
            // A null or blank input is Empty; text holding anything but digits, spaces, dashes and
            // dots is NotDigits.
            return string.IsNullOrWhiteSpace(text) ? IdNumberState.Empty : IdNumberState.NotDigits;
        }

        if (digits.Length != 11)
        {
            return IdNumberState.WrongLength;
        }

        // A leading zero is reported as a checksum failure rather than a length error.
        if (digits[0] == '0')
        {
            return IdNumberState.ChecksumFailed;
        }

        var d = digits.Select(c => c - '0').ToArray();
        int oddSum = d[0] + d[2] + d[4] + d[6] + d[8];
        int evenSum = d[1] + d[3] + d[5] + d[7];
        // The extra +10 keeps the remainder non-negative when the even sum outweighs seven times
        // the odd sum; for example 7·0 − 9 gives -9, which becomes 1.
        if (((oddSum * 7 - evenSum) % 10 + 10) % 10 != d[9] || d.Take(10).Sum() % 10 != d[10])
        {
            return IdNumberState.ChecksumFailed;
        }

        return IdNumberState.Valid;
    }

    public static IdNumberState CheckVergiNo(string? text)
    {
        string? digits = Clean(text);
        if (digits is null)
        {
            return string.IsNullOrWhiteSpace(text) ? IdNumberState.Empty : IdNumberState.NotDigits;
        }

        // Only the length is checked for a vergi number; no checksum is worked out.
        return digits.Length == 10 ? IdNumberState.Valid : IdNumberState.WrongLength;
    }

    /// <summary>The number by the shareholder's kind, because the two are never interchangeable: checking a legal person's
    /// ten digits as a person's eleven says every company in the project is wrong.</summary>
    public static IdNumberState Check(string? text, PersonKind kind) =>
        kind == PersonKind.Tuzel ? CheckVergiNo(text) : CheckTcKimlik(text);

    public static string LabelFor(PersonKind kind) => kind == PersonKind.Tuzel ? "Vergi no" : "TC kimlik no";

    /// <summary>
    /// Strips the same characters as Clean, so duplicate checks match numbers written with and
    /// without spacing or dashes.
    /// </summary>
    public static string Normalise(string? text) =>
        string.IsNullOrWhiteSpace(text) ? "" : new string(text.Where(c => !char.IsWhiteSpace(c) && c is not ('-' or '.')).ToArray());

    /// <summary>The number with its spacing and dashes out, or null when nothing is there to check: an empty one is its own
    /// reading, and a letter is not a number at all rather than a number that fails its checksum.</summary>
    private static string? Clean(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        char[] kept = text.Where(c => !char.IsWhiteSpace(c) && c is not ('-' or '.')).ToArray();
        // char.IsAsciiDigit keeps other scripts' digits out, since the checksum subtracts '0'.
        return kept.Length > 0 && kept.All(char.IsAsciiDigit) ? new string(kept) : null;
    }
}
