/*
 * Supplies types and helpers so code written against newer .NET APIs builds on .NET Framework 4.8.
 * HashCode folds values with a multiply-by-31 step. The extension methods forward to older
 * overloads, mostly by copying spans into arrays or strings. Split keeps the trim flag away from
 * the older Split and applies trimming afterwards in Finish.
 */
namespace System.Runtime.CompilerServices
{
    // init erişimcileri için derleyicinin aradığı tür; .NET Framework 4.8'de yok.
    internal static class IsExternalInit
    {
    }
}

namespace System
{
    internal static class HashCode
    {
        /// <summary>
        /// Combine(a, b) is (17*31 + hash(a))*31 + hash(b), so hashes 1 and 2 give 528*31 + 2 =
        /// 16370. Null counts as 0, and larger arities fold further values in from left to right.
        /// </summary>
        private static int Mix(int hash, int value) => hash * 31 + value;

        public static int Combine<T1, T2>(T1 a, T2 b)
            => Mix(Mix(17, a?.GetHashCode() ?? 0), b?.GetHashCode() ?? 0);

        public static int Combine<T1, T2, T3>(T1 a, T2 b, T3 c)
            => Mix(Combine(a, b), c?.GetHashCode() ?? 0);

        public static int Combine<T1, T2, T3, T4>(T1 a, T2 b, T3 c, T4 d)
            => Mix(Combine(a, b, c), d?.GetHashCode() ?? 0);

        public static int Combine<T1, T2, T3, T4, T5>(T1 a, T2 b, T3 c, T4 d, T5 e)
            => Mix(Combine(a, b, c, d), e?.GetHashCode() ?? 0);
    }

    // string üzerindeki birçok yeni aşırı yükleme (Contains, EndsWith, Split, ...)
    // .NET Framework 4.8'de yok. Aşağıdaki uzantılar bu yüzeyi taklit eder.
    internal static class GalveTecNet48StringExtensions
    {
        /// <summary>
        /// This flag is removed by Native before the older Split is called, and it is applied by
        /// Finish.
        /// </summary>
        private const StringSplitOptions TrimFlag = (StringSplitOptions)2;

        /// <summary>string.Contains(char) karşılığı.</summary>
        public static bool Contains(this string text, char value)
            => text.IndexOf(value) >= 0;

        /// <summary>string.Contains(string, StringComparison) karşılığı.</summary>
        public static bool Contains(this string text, string value, StringComparison comparison)
            => text.IndexOf(value, comparison) >= 0;

        /// <summary>
        /// Both char overloads return false for an empty string instead of indexing it.
        /// </summary>
        public static bool StartsWith(this string text, char value)
            => text.Length > 0 && text[0] == value;

        public static bool EndsWith(this string text, char value)
            => text.Length > 0 && text[text.Length - 1] == value;

        /// <summary>
        /// Without the trim flag the parts come back untouched. With it, every part is trimmed, and
        /// under RemoveEmptyEntries any part that became empty is dropped. " A , ,B" split on ','
        /// with both flags gives A and B, because the older Split drops only entries that were
        /// empty before trimming.
        /// </summary>
        private static string[] Finish(string[] parts, StringSplitOptions options)
        {
            if ((options & TrimFlag) == 0) return parts;
            System.Collections.Generic.IEnumerable<string> trimmed = parts.Select(p => p.Trim());
            return (options & StringSplitOptions.RemoveEmptyEntries) != 0
                ? trimmed.Where(p => p.Length > 0).ToArray()
                : trimmed.ToArray();
        }

        private static StringSplitOptions Native(StringSplitOptions options)
            => options & ~TrimFlag;

        public static string[] Split(this string text, char separator, StringSplitOptions options = StringSplitOptions.None)
            => Finish(text.Split([separator], Native(options)), options);

        /// <summary>
        /// The count limit is applied before trimming, so the last part keeps any remaining
        /// separators.
        /// </summary>
        public static string[] Split(this string text, char separator, int count, StringSplitOptions options = StringSplitOptions.None)
            => Finish(text.Split([separator], count, Native(options)), options);

        public static string[] Split(this string text, string separator, StringSplitOptions options = StringSplitOptions.None)
            => Finish(text.Split([separator], Native(options)), options);

        public static string[] Split(this string text, string separator, int count, StringSplitOptions options = StringSplitOptions.None)
            => Finish(text.Split([separator], count, Native(options)), options);

        /// <summary>string.IndexOf(char, StringComparison) karşılığı.</summary>
        public static int IndexOf(this string text, char value, StringComparison comparison)
            => text.IndexOf(value.ToString(), comparison);

        /// <summary>string.Replace(oldValue, newValue, StringComparison) karşılığı.</summary>
        public static string Replace(this string text, string oldValue, string newValue, StringComparison comparison)
        {
            // Other comparisons search again from the end of the previous hit, so inserted text is
            // never searched again. With OrdinalIgnoreCase, "aXbx" with "x" replaced by "-" gives
            // "a-b-". An empty oldValue throws, as the built-in method does.
            if (comparison == StringComparison.Ordinal) return text.Replace(oldValue, newValue);
            if (oldValue?.Length == 0)
                throw new ArgumentException("String cannot be of zero length.", nameof(oldValue));
            var sb = new System.Text.StringBuilder(text.Length);
            var last = 0;
            int hit;
            while ((hit = text.IndexOf(oldValue, last, comparison)) >= 0)
            {
                sb.Append(text, last, hit - last).Append(newValue);
                last = hit + oldValue.Length;
            }
            return sb.Append(text, last, text.Length - last).ToString();
        }

        /// <summary>
        /// CRLF is collapsed before a lone CR is converted, so "a\r\nb\rc" with ";" gives "a;b;c"
        /// and not "a;;b;c".
        /// </summary>
        public static string ReplaceLineEndings(this string text, string replacement)
            => text.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", replacement);

        public static string ReplaceLineEndings(this string text) => text.ReplaceLineEndings(Environment.NewLine);

        public static Text.StringBuilder Append(this Text.StringBuilder builder, ReadOnlySpan<char> value)
            => builder.Append(value.ToString());

        public static string GetString(this Text.Encoding encoding, ReadOnlySpan<byte> bytes)
            => encoding.GetString(bytes.ToArray());

        public static void Write(this IO.Stream stream, ReadOnlySpan<byte> buffer)
        {
            var data = buffer.ToArray();
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Only the bytes actually read are copied back, and the returned count can be below the
        /// span length, with 0 at end of stream.
        /// </summary>
        public static int Read(this IO.Stream stream, Span<byte> buffer)
        {
            var data = new byte[buffer.Length];
            var read = stream.Read(data, 0, data.Length);
            data.AsSpan(0, read).CopyTo(buffer);
            return read;
        }

        /// <summary>
        /// These three Join helpers and the Concat helpers are plain static methods, not
        /// extensions. Join turns the char separator into a one-character string for the older
        /// string.Join.
        /// </summary>
        public static string Join(char separator, System.Collections.Generic.IEnumerable<string> values)
            => string.Join(separator.ToString(), values);

        public static string Join(char separator, params string[] values)
            => string.Join(separator.ToString(), values);

        public static string Join(char separator, params object[] values)
            => string.Join(separator.ToString(), values);

        public static string Concat(ReadOnlySpan<char> first, ReadOnlySpan<char> second)
            => first.ToString() + second.ToString();

        public static string Concat(ReadOnlySpan<char> first, ReadOnlySpan<char> second, ReadOnlySpan<char> third)
            => first.ToString() + second.ToString() + third.ToString();
    }
}
