/*
 * Supplies, inside namespace System, members that .NET Framework 4.8 lacks, so shared code
 * compiles there unchanged. These are a HashCode with Combine for two to five values, and string,
 * Stream, StringBuilder and Encoding extensions for char and comparison overloads, trimming
 * splits, comparison-aware Replace, line-ending normalization and span arguments. Span overloads
 * copy through temporary arrays. The Join and Concat helpers are plain static methods of the
 * extension class, not members of string, so callers reach them through that class name. The
 * global using makes System available in every file of the project.
 */
global using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System
{
    // net48'te bulunmayan System.HashCode'un basit karşılığı (h * 31 + v).
    internal static class HashCode
    {
        /// <summary>
        /// Arithmetic wraps on overflow in the default unchecked context; a null value contributes
        /// 0.
        /// </summary>
        private static int Mix(int hash, int value) => hash * 31 + value;

        public static int Combine<T1, T2>(T1 a, T2 b)
        {
            // Seeded with 17, so Combine(1, 2) gives (17 * 31 + 1) * 31 + 2 = 16370, since an int
            // hashes to itself.
            var hash = 17;
            hash = Mix(hash, a?.GetHashCode() ?? 0);
            hash = Mix(hash, b?.GetHashCode() ?? 0);
            return hash;
        }

        public static int Combine<T1, T2, T3>(T1 a, T2 b, T3 c)
        {
            // Each wider overload mixes one more value into the narrower result, so Combine(a, b,
            // c) equals Mix(Combine(a, b), hash of c).
            var hash = Combine(a, b);
            hash = Mix(hash, c?.GetHashCode() ?? 0);
            return hash;
        }

        public static int Combine<T1, T2, T3, T4>(T1 a, T2 b, T3 c, T4 d)
        {
            var hash = Combine(a, b, c);
            hash = Mix(hash, d?.GetHashCode() ?? 0);
            return hash;
        }

        public static int Combine<T1, T2, T3, T4, T5>(T1 a, T2 b, T3 c, T4 d, T5 e)
        {
            var hash = Combine(a, b, c, d);
            hash = Mix(hash, e?.GetHashCode() ?? 0);
            return hash;
        }
    }

    /// <summary>
    /// net48'te string, Stream ve Encoding üzerinde bulunmayan aşırı yüklemelerin
    /// karşılıkları.
    /// </summary>
    internal static class GalveTecNet48StringExtensions
    {
        #region Split / IndexOf / Replace

        // .NET 5+ StringSplitOptions.TrimEntries değeri; net48'te adı yoktur.
        private const StringSplitOptions TrimFlag = (StringSplitOptions)2;

        public static bool Contains(this string text, char value) => text.IndexOf(value) >= 0;

        public static bool Contains(this string text, string value, StringComparison comparison)
            => text.IndexOf(value, comparison) >= 0;

        /// <summary>
        /// The length check returns false for an empty string instead of indexing past its end.
        /// </summary>
        public static bool StartsWith(this string text, char value)
            => text.Length > 0 && text[0] == value;

        public static bool EndsWith(this string text, char value)
            => text.Length > 0 && text[text.Length - 1] == value;

        /// <summary>
        /// Without the trim flag the framework result passes through unchanged. With it, each part
        /// is trimmed first and empties are dropped afterwards, so "a, ,b" with both flags yields a
        /// and b, even though the framework kept " ".
        /// </summary>
        private static string[] Finish(string[] parts, StringSplitOptions options)
        {
            if ((options & TrimFlag) == 0)
            {
                return parts;
            }

            IEnumerable<string> trimmed = parts.Select(p => p.Trim());
            return ((options & StringSplitOptions.RemoveEmptyEntries) != 0
                    ? trimmed.Where(p => p.Length > 0)
                    : trimmed)
                .ToArray();
        }

        /// <summary>
        /// Clears the trim bit so the framework Split only sees options it defines.
        /// </summary>
        private static StringSplitOptions Native(StringSplitOptions options)
            => options & ~TrimFlag;

        public static string[] Split(this string text, char separator,
            StringSplitOptions options = StringSplitOptions.None)
            => Finish(text.Split(new[] { separator }, Native(options)), options);

        /// <summary>
        /// The count applies before trimming and filtering, so the result can hold fewer parts than
        /// count.
        /// </summary>
        public static string[] Split(this string text, char separator, int count,
            StringSplitOptions options = StringSplitOptions.None)
            => Finish(text.Split(new[] { separator }, count, Native(options)), options);

        public static string[] Split(this string text, string separator,
            StringSplitOptions options = StringSplitOptions.None)
            => Finish(text.Split(new[] { separator }, Native(options)), options);

        public static string[] Split(this string text, string separator, int count,
            StringSplitOptions options = StringSplitOptions.None)
            => Finish(text.Split(new[] { separator }, count, Native(options)), options);

        public static int IndexOf(this string text, char value, StringComparison comparison)
            => text.IndexOf(value.ToString(), comparison);

        public static string Replace(this string text, string oldValue, string newValue,
            StringComparison comparison)
        {
            // Ordinal goes straight to the framework Replace; every other comparison walks the
            // matches by hand.
            if (comparison == StringComparison.Ordinal)
            {
                return text.Replace(oldValue, newValue);
            }

            if (oldValue?.Length == 0)
            {
                throw new ArgumentException("String cannot be of zero length.", nameof(oldValue));
            }

            var result = new System.Text.StringBuilder(text.Length);
            int start = 0, index;
            // Each match copies the text before it plus newValue and resumes after the match, so
            // inserted text is never rescanned. For example, "aXbx" with "x" replaced by "-" under
            // OrdinalIgnoreCase becomes "a-b-".
            while ((index = text.IndexOf(oldValue, start, comparison)) >= 0)
            {
                result.Append(text, start, index - start).Append(newValue);
                start = index + oldValue.Length;
            }

            return result.Append(text, start, text.Length - start).ToString();
        }

        /// <summary>Tüm satır sonlarını verilen diziyle değiştirir.</summary>
        public static string ReplaceLineEndings(this string text, string replacement)
            => text.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", replacement);

        /// <summary>Tüm satır sonlarını Environment.NewLine ile değiştirir.</summary>
        public static string ReplaceLineEndings(this string text) => text.ReplaceLineEndings(Environment.NewLine);
        #endregion

        #region Span

        public static System.Text.StringBuilder Append(this System.Text.StringBuilder builder, ReadOnlySpan<char> value)
            => builder.Append(value.ToString());

        public static string GetString(this System.Text.Encoding encoding, ReadOnlySpan<byte> bytes)
            => encoding.GetString(bytes.ToArray());

        public static void Write(this Stream stream, ReadOnlySpan<byte> buffer)
        {
            var bytes = buffer.ToArray();
            stream.Write(bytes, 0, bytes.Length);
        }

        public static int Read(this Stream stream, Span<byte> buffer)
        {
            var bytes = new byte[buffer.Length];
            var read = stream.Read(bytes, 0, bytes.Length);
            // Only the bytes actually read are copied back; the rest of the caller's span keeps
            // its old contents.
            bytes.AsSpan(0, read).CopyTo(buffer);
            return read;
        }
        #endregion

        #region Join

        /// <summary>
        /// The char separator becomes a one-character string for the framework Join.
        /// </summary>
        public static string Join(char separator, IEnumerable<string> values)
            => string.Join(separator.ToString(), values);
        public static string Join(char separator, params string[] values)
            => string.Join(separator.ToString(), values);
        public static string Join(char separator, params object[] values)
            => string.Join(separator.ToString(), values);
        #endregion

        #region Birleşim

        /// <summary>
        /// Builds the result by concatenating string copies of each span.
        /// </summary>
        public static string Concat(ReadOnlySpan<char> first, ReadOnlySpan<char> second)
            => first.ToString() + second.ToString();

        public static string Concat(ReadOnlySpan<char> first, ReadOnlySpan<char> second, ReadOnlySpan<char> third)
            => first.ToString() + second.ToString() + third.ToString();
        #endregion
    }
}
