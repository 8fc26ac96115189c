/*
 * String, span and stream extension helpers for .NET Framework 4.8. Every `Split` overload removes
 * the trim flag before calling the framework split, then passes the result to `Finish`, which
 * applies trimming and, when asked, drops entries left empty. Span-based overloads copy into
 * arrays or strings and call the array-based framework members. No state is kept between calls.
 */
#nullable disable
#pragma warning disable CS0824
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace System;

internal static class GalveTecNet48StringExtensions
{
    /// <summary>
    /// Matches the value newer runtimes use for `TrimEntries`, so callers can pass that value
    /// through these overloads.
    /// </summary>
    private const StringSplitOptions TrimFlag = (StringSplitOptions)0x2;

    public static bool Contains(this string text, char value) => text.IndexOf(value) >= 0;
    public static bool Contains(this string text, string value, StringComparison comparison) => text.IndexOf(value, comparison) >= 0;
    public static bool StartsWith(this string text, char value) => text.Length > 0 && text[0] == value;
    public static bool EndsWith(this string text, char value) => text.Length > 0 && text[text.Length - 1] == value;

    // .NET Framework String.Split(char[], StringSplitOptions) yalnız 0/1 kabul eder;
    // Core'daki TrimEntries=2 burada taklit edilip native bayraklar indirgenir.
    private static string[] Finish(string[] parts, StringSplitOptions options)
    {
        if ((options & TrimFlag) == 0)
            return parts;
        // Empty entries are dropped only after trimming. Example: "a, ,b" split on ',' with trim
        // and remove-empty gives ["a"," ","b"], then ["a","","b"], then ["a","b"].
        var trimmed = parts.Select(p => p.Trim());
        return ((options & StringSplitOptions.RemoveEmptyEntries) != 0
            ? trimmed.Where(p => p.Length > 0) : trimmed).ToArray();
    }

    private static StringSplitOptions Native(StringSplitOptions options) => options & ~TrimFlag;

    public static string[] Split(this string text, char separator,
        StringSplitOptions options = StringSplitOptions.None) =>
        Finish(text.Split(new[] { separator }, Native(options)), options);

    /// <summary>
    /// The count limit is applied before trimming, so the last part keeps its separators. For
    /// example, "a, b, c" with count 2 gives ["a","b, c"].
    /// </summary>
    public static string[] Split(this string text, char separator, int count,
        StringSplitOptions options = StringSplitOptions.None) =>
        Finish(text.Split(new[] { separator }, count, Native(options)), options);

    public static string[] Split(this string text, string separator,
        StringSplitOptions options = StringSplitOptions.None) =>
        Finish(text.Split(new[] { separator }, Native(options)), options);

    public static string[] Split(this string text, string separator, int count,
        StringSplitOptions options = StringSplitOptions.None) =>
        Finish(text.Split(new[] { separator }, count, Native(options)), options);

    /// <summary>
    /// The char is searched as a one-character string so the comparison rules apply.
    /// </summary>
    public static int IndexOf(this string text, char value, StringComparison comparison) =>
        text.IndexOf(value.ToString(), comparison);

    public static string Replace(this string text, string oldValue, string newValue, StringComparison comparison)
    {
        // Ordinal comparison goes straight to the framework `Replace`.
        if (comparison == StringComparison.Ordinal)
            return text.Replace(oldValue, newValue);
        // A null `oldValue` passes this check and then throws from `IndexOf`. A null `newValue`
        // appends nothing, so each match is simply removed.
        if (oldValue?.Length == 0)
            throw new ArgumentException("String cannot be of zero length.", nameof(oldValue));
        var builder = new StringBuilder(text.Length);
        var start = 0;
        int index;
        // Searching resumes after the replaced text, so a newValue that contains oldValue is never
        // matched again. An empty oldValue is rejected above, as the native Replace does.
        while ((index = text.IndexOf(oldValue, start, comparison)) >= 0)
        {
            builder.Append(text, start, index - start).Append(newValue);
            start = index + oldValue.Length;
        }
        // Copies whatever follows the last match, or the whole text when nothing matched.
        return builder.Append(text, start, text.Length - start).ToString();
    }

    /// <summary>
    /// "\r\n" is collapsed first so it becomes one newline, not two. "a\r\nb\rc" becomes "a\nb\nc"
    /// before each "\n" is replaced.
    /// </summary>
    public static string ReplaceLineEndings(this string text, string replacement) =>
        text.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", replacement);

    public static string ReplaceLineEndings(this string text) => text.ReplaceLineEndings(Environment.NewLine);
    /// <summary>
    /// The span is copied into a new string before appending.
    /// </summary>
    public static StringBuilder Append(this StringBuilder builder, ReadOnlySpan<char> value) => builder.Append(value.ToString());
    public static string GetString(this Encoding encoding, ReadOnlySpan<byte> bytes) => encoding.GetString(bytes.ToArray());
    public static void Write(this System.IO.Stream stream, ReadOnlySpan<byte> buffer) =>
        stream.Write(buffer.ToArray(), 0, buffer.Length);
    /// <summary>
    /// Reads into a temporary array and copies back only the bytes actually read. The returned
    /// count is 0 at end of stream, as with the array overload.
    /// </summary>
    public static int Read(this System.IO.Stream stream, Span<byte> buffer)
    {
        var temp = new byte[buffer.Length];
        var read = stream.Read(temp, 0, temp.Length);
        temp.AsSpan(0, read).CopyTo(buffer);
        return read;
    }

    /// <summary>
    /// The char separator is turned into a one-character string for the framework `Join`.
    /// </summary>
    public static string Join(char separator, IEnumerable<string> values) => string.Join(separator.ToString(), values);
    public static string Join(char separator, params string[] values) => string.Join(separator.ToString(), values);
    public static string Join(char separator, params object[] values) => string.Join(separator.ToString(), values);
    public static string Concat(ReadOnlySpan<char> first, ReadOnlySpan<char> second) => first.ToString() + second.ToString();
    public static string Concat(ReadOnlySpan<char> first, ReadOnlySpan<char> second, ReadOnlySpan<char> third) => first.ToString() + second.ToString() + third.ToString();
}
