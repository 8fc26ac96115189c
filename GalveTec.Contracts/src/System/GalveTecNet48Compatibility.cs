/*
 * Adds to .NET Framework 4.8 builds same-named versions of newer base-library members. It provides
 * a HashCode.Combine in the System namespace, string search, split and replace extensions, span
 * overloads for StringBuilder, Encoding and Stream, and static Join/Concat helpers. Span-taking
 * methods copy the span into an array or string and forward to the array-based framework call. The
 * Split overloads remove the trim bit before the framework split runs, then apply it afterwards in
 * Finish.
 */
using System.Buffers;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace System
{
    internal static class HashCode
    {
        /// <summary>
        /// Each step multiplies the running value by 31 and adds the next hash; unchecked lets the
        /// multiplication wrap instead of throwing on overflow.
        /// </summary>
        private static int Mix(int hash, int value) => unchecked(hash * 31 + value);

        /// <summary>
        /// Seeds with 17 and treats null as 0. Combine(1, 2) on ints gives (17*31+1)*31+2 = 16370,
        /// and Combine(1, 2, 3) continues to 16370*31+3 = 507473. These values come only from this
        /// formula, not from the newer runtime's HashCode.
        /// </summary>
        public static int Combine<T1, T2>(T1 a, T2 b) =>
            Mix(Mix(17, a?.GetHashCode() ?? 0), b?.GetHashCode() ?? 0);

        public static int Combine<T1, T2, T3>(T1 a, T2 b, T3 c) =>
            Mix(Combine(a, b), c?.GetHashCode() ?? 0);

        public static int Combine<T1, T2, T3, T4>(T1 a, T2 b, T3 c, T4 d) =>
            Mix(Combine(a, b, c), d?.GetHashCode() ?? 0);

        public static int Combine<T1, T2, T3, T4, T5>(T1 a, T2 b, T3 c, T4 d, T5 e) =>
            Mix(Combine(a, b, c, d), e?.GetHashCode() ?? 0);
    }

    internal static class GalveTecNet48StringExtensions
    {
        /// <summary>
        /// Bit value 2 is handled here rather than passed to the framework split: Native clears it
        /// before the call and Finish acts on it afterwards.
        /// </summary>
        private const StringSplitOptions TrimFlag = (StringSplitOptions)2;

        public static bool Contains(this string text, char value) => text.IndexOf(value) >= 0;

        public static bool Contains(this string text, string value, StringComparison comparison) =>
            text.IndexOf(value, comparison) >= 0;

        public static bool StartsWith(this string text, char value) => text.Length > 0 && text[0] == value;

        public static bool EndsWith(this string text, char value) =>
            text.Length > 0 && text[text.Length - 1] == value;

        /// <summary>
        /// When the trim bit is set, every part is trimmed. If RemoveEmptyEntries is also set,
        /// parts that trim to empty are dropped as well, since the framework split removed only
        /// parts that were empty before trimming. Splitting "a, ,b" on ',' with both flags gives
        /// ["a","b"], not ["a","","b"]. With a count, the last part still holds the rest of the
        /// text and is trimmed too.
        /// </summary>
        private static string[] Finish(string[] parts, StringSplitOptions options)
        {
            if ((options & TrimFlag) != 0)
            {
                var items = parts.Select(p => p.Trim());
                parts = ((options & StringSplitOptions.RemoveEmptyEntries) != 0
                    ? items.Where(p => p.Length > 0)
                    : items).ToArray();
            }
            return parts;
        }

        /// <summary>
        /// Passes on every option bit except the trim bit.
        /// </summary>
        private static StringSplitOptions Native(StringSplitOptions options) => options & ~TrimFlag;

        public static string[] Split(this string text, char separator,
            StringSplitOptions options = StringSplitOptions.None) =>
            Finish(text.Split(new[] { separator }, Native(options)), options);

        public static string[] Split(this string text, char separator, int count,
            StringSplitOptions options = StringSplitOptions.None) =>
            Finish(text.Split(new[] { separator }, count, Native(options)), options);

        public static string[] Split(this string text, string separator,
            StringSplitOptions options = StringSplitOptions.None) =>
            Finish(text.Split(new[] { separator }, Native(options)), options);

        public static string[] Split(this string text, string separator, int count,
            StringSplitOptions options = StringSplitOptions.None) =>
            Finish(text.Split(new[] { separator }, count, Native(options)), options);

        public static int IndexOf(this string text, char value, StringComparison comparison) =>
            text.IndexOf(value.ToString(), comparison);

        /// <summary>
        /// Ordinal goes straight to the framework Replace. Other comparisons walk the text with
        /// IndexOf: each pass copies the gap before a match, appends newValue and resumes after the
        /// match, so inserted text is never rescanned. "aXbx" with "x", "-" and OrdinalIgnoreCase
        /// gives "a-b-". A null newValue appends nothing, so matches are removed.
        /// </summary>
        public static string Replace(this string text, string oldValue, string newValue,
            StringComparison comparison)
        {
            if (comparison == StringComparison.Ordinal)
            {
                return text.Replace(oldValue, newValue);
            }
            // An empty oldValue would match at the same index forever, so it is refused before the
            // loop.
            if (oldValue?.Length == 0)
            {
                throw new ArgumentException("String cannot be of zero length.", nameof(oldValue));
            }
            var builder = new System.Text.StringBuilder(text.Length);
            var at = 0;
            int found;
            while ((found = text.IndexOf(oldValue, at, comparison)) >= 0)
            {
                builder.Append(text, at, found - at).Append(newValue);
                at = found + oldValue.Length;
            }
            return builder.Append(text, at, text.Length - at).ToString();
        }

        /// <summary>
        /// CRLF is folded first, then any lone CR, so each break becomes a single \n before the
        /// final swap. "a\r\nb\rc" with "|" gives "a|b|c". Replacing \r first would turn each CRLF
        /// into two breaks.
        /// </summary>
        public static string ReplaceLineEndings(this string text, string replacement) =>
            text.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", replacement);

        public static string ReplaceLineEndings(this string text) => text.ReplaceLineEndings(Environment.NewLine);

        public static System.Text.StringBuilder Append(this System.Text.StringBuilder builder,
            ReadOnlySpan<char> value) => builder.Append(value.ToString());

        public static string GetString(this System.Text.Encoding encoding, ReadOnlySpan<byte> bytes) =>
            encoding.GetString(bytes.ToArray());

        /// <summary>
        /// Copies the span into a new array because this path writes through the array-based
        /// Stream.Write.
        /// </summary>
        public static void Write(this System.IO.Stream stream, ReadOnlySpan<byte> buffer)
        {
            var arr = buffer.ToArray();
            stream.Write(arr, 0, arr.Length);
        }

        /// <summary>
        /// Reads into a temporary array as long as the span, then copies only the bytes actually
        /// read. The rest of the span is left untouched, and a return of 0 means the stream had
        /// nothing more.
        /// </summary>
        public static int Read(this System.IO.Stream stream, Span<byte> buffer)
        {
            var data = new byte[buffer.Length];
            var read = stream.Read(data, 0, data.Length);
            data.AsSpan(0, read).CopyTo(buffer);
            return read;
        }

        /// <summary>
        /// The char separator is turned into a one-character string for string.Join. These Join and
        /// Concat helpers are static methods of this class, not extensions.
        /// </summary>
        public static string Join(char separator, System.Collections.Generic.IEnumerable<string> values) =>
            string.Join(separator.ToString(), values);

        public static string Join(char separator, params string[] values) =>
            string.Join(separator.ToString(), values);

        public static string Join(char separator, params object[] values) =>
            string.Join(separator.ToString(), values);

        public static string Concat(ReadOnlySpan<char> first, ReadOnlySpan<char> second) =>
            first.ToString() + second.ToString();

        public static string Concat(ReadOnlySpan<char> first, ReadOnlySpan<char> second, ReadOnlySpan<char> third) =>
            first.ToString() + second.ToString() + third.ToString();
    }
}
