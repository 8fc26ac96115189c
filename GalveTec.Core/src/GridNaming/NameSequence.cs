/*
 * Builds consecutive grid names, either as decimal numbers or as letter strings in bijective base
 * N over A–Z minus the skipped letters. Lettered starts are turned into a number, offset, then
 * turned back into letters.
 */
namespace GalveTec.Core.GridNaming;

using System.Globalization;

public static class NameSequence
{
    /// <summary>
    /// Input is upper-cased and then filtered to A–Z, so "i, o" yields {I, O} and null yields an
    /// empty set.
    /// </summary>
    public static ISet<char> ParseSkippedLetters(string? text) =>
        (text ?? string.Empty)
        .ToUpperInvariant()
        .Where(char.IsAsciiLetterUpper)
        .ToHashSet();

    public static bool TryGenerate(
        string startValue,
        int count,
        ISet<char> skippedLetters,
        out List<string> names)
    {
        names = new List<string>();
        var start = (startValue ?? string.Empty).Trim().ToUpperInvariant();
        if (start.Length == 0)
            return false;

        if (start.All(char.IsAsciiDigit))
        {
            // NumberStyles.None rejects signs, and overflow fails here. A start of "007" parses to
            // 7, so names run "7", "8" and the leading zeros are lost.
            if (!long.TryParse(start, NumberStyles.None, CultureInfo.InvariantCulture, out var number))
                return false;

            for (var i = 0; i < count; i++)
                names.Add((number + i).ToString(CultureInfo.InvariantCulture));

            return true;
        }

        var alphabet = BuildAlphabet(skippedLetters);
        // A start that contains a digit next to letters, or a skipped letter, fails because that
        // character is not in the alphabet.
        if (alphabet.Length == 0 || !TryLetterValue(start, alphabet, out var base26))
            return false;

        for (var i = 0; i < count; i++)
            names.Add(ToLetters(base26 + i, alphabet));

        return true;
    }

    public static string BuildAlphabet(ISet<char> skippedLetters) =>
        new(Enumerable.Range('A', 26)
            .Select(c => (char)c)
            .Where(c => !skippedLetters.Contains(c))
            .ToArray());

    private static bool TryLetterValue(string letters, string alphabet, out long value)
    {
        value = 0;
        foreach (var c in letters)
        {
            var index = alphabet.IndexOf(c);
            if (index < 0)
                return false;

            value = (value * alphabet.Length) + index + 1;
        }

        return true;
    }

    private static string ToLetters(long value, string alphabet)
    {
        var chars = new Stack<char>();
        while (value > 0)
        {
            // Decrementing first maps the remainder 0 to the first letter. For 25: 24 gives 'A',
            // then 1 gives 0 and 'A', and the stack order yields "AA".
            value--;
            chars.Push(alphabet[(int)(value % alphabet.Length)]);
            value /= alphabet.Length;
        }

        return new string(chars.ToArray());
    }
}
