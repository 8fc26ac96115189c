/*
 * Collects static helpers for .NET Framework 4.8 builds that match newer framework members by
 * name. It covers clamping, ASCII character tests, array fill, hex conversion, enum listing,
 * SHA-256 hashing, path and file helpers, and enum values cast from numbers. Each method stands
 * alone and keeps no state. They are called through this class, not as extensions.
 */
using System.IO;
using System.Security.Cryptography;

namespace System
{
    internal static class GalveTecNet48StaticExtensions
    {
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;

        public static long Clamp(long value, long min, long max) => value < min ? min : value > max ? max : value;

        /// <summary>
        /// A NaN value fails both comparisons and is returned unchanged.
        /// </summary>
        public static double Clamp(double value, double min, double max) => value < min ? min : value > max ? max : value;

        /// <summary>
        /// These tests cover ASCII only; accented letters or other Unicode digits return false.
        /// </summary>
        public static bool IsAsciiDigit(char c) => c >= '0' && c <= '9';

        public static bool IsAsciiLetter(char c) => c is >= 'a' and <= 'z' or >= 'A' and <= 'Z';

        public static bool IsAsciiLetterUpper(char c) => c is >= 'A' and <= 'Z';

        public static bool IsAsciiLetterLower(char c) => c is >= 'a' and <= 'z';

        public static bool IsAsciiLetterOrDigit(char c) =>
            c is >= 'a' and <= 'z' or >= 'A' and <= 'Z' or >= '0' and <= '9';

        public static bool IsAsciiHexDigit(char c) => c is >= '0' and <= '9' or >= 'a' and <= 'f' or >= 'A' and <= 'F';

        /// <summary>
        /// Reads the id from a new Process object on each access.
        /// </summary>
        public static int ProcessId => System.Diagnostics.Process.GetCurrentProcess().Id;

        public static void Fill<T>(T[] array, T value)
        {
            for (var i = 0; i < array.Length; i++)
            {
                array[i] = value;
            }
        }

        /// <summary>
        /// Writes indexes startIndex through startIndex + count - 1; startIndex 2 with count 3 sets
        /// indexes 2, 3 and 4. Positions outside the array throw from the array access.
        /// </summary>
        public static void Fill<T>(T[] array, T value, int startIndex, int count)
        {
            for (var i = startIndex; i < startIndex + count; i++)
            {
                array[i] = value;
            }
        }

        public static bool IsFinite(double value) => !double.IsNaN(value) && !double.IsInfinity(value);

        /// <summary>
        /// BitConverter produces uppercase pairs joined by dashes, such as 0A-FF; removing the
        /// dashes leaves 0AFF.
        /// </summary>
        public static string ToHexString(byte[] bytes) =>
            BitConverter.ToString(bytes).Replace("-", string.Empty);

        /// <summary>
        /// Reads hex.Length / 2 two-character pairs in invariant culture, so "0aff" gives {0x0A,
        /// 0xFF}; a pair that is not hex makes byte.Parse throw.
        /// </summary>
        public static byte[] FromHexString(string hex)
        {
            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(hex.Substring(i * 2, 2),
                    System.Globalization.NumberStyles.HexNumber,
                    System.Globalization.CultureInfo.InvariantCulture);
            }
            return bytes;
        }

        public static TEnum[] GetValues<TEnum>() where TEnum : struct, Enum => (TEnum[])Enum.GetValues(typeof(TEnum));

        public static string[] GetNames<TEnum>() where TEnum : struct, Enum => Enum.GetNames(typeof(TEnum));

        public static bool IsWindows() =>
            Environment.OSVersion.Platform == PlatformID.Win32NT;

        public static System.Net.HttpStatusCode UnprocessableEntity => (System.Net.HttpStatusCode)422;

        public static System.Net.HttpStatusCode TooManyRequests => (System.Net.HttpStatusCode)429;

        /// <summary>
        /// Same bit value the string Split extensions treat as their trim flag.
        /// </summary>
        public static StringSplitOptions TrimEntries => (StringSplitOptions)2;

        /// <summary>
        /// Each call creates and disposes its own SHA256 instance; the stream overload hashes from
        /// the stream's current position to its end.
        /// </summary>
        public static byte[] HashData(byte[] data)
        {
            using var sha = SHA256.Create();
            return sha.ComputeHash(data);
        }

        public static byte[] HashData(Stream stream)
        {
            using var sha = SHA256.Create();
            return sha.ComputeHash(stream);
        }

        public static string GetRelativePath(string relativeTo, string path)
        {
            // Forces one trailing separator so Uri treats the base as a folder. Without it, base
            // C:\a and path C:\a\b would resolve against C:\ and give a\b instead of b.
            static string Folder(string p) =>
                Path.GetFullPath(p).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var baseUri = new Uri(Folder(relativeTo));
            var pathUri = new Uri(Path.GetFullPath(path));
            // Paths on different schemes or roots cannot be made relative, so the input is returned
            // unchanged.
            if (!string.Equals(baseUri.Scheme, pathUri.Scheme, StringComparison.OrdinalIgnoreCase) ||
                baseUri.MakeRelativeUri(pathUri).IsAbsoluteUri)
            {
                return path;
            }
            // MakeRelativeUri escapes characters such as spaces and uses forward slashes, so the
            // text is unescaped and slashes are turned into the platform separator. Base C:\work
            // with path C:\work\my docs\a.txt gives my docs\a.txt.
            var relative = Uri.UnescapeDataString(baseUri.MakeRelativeUri(pathUri).ToString())
                .Replace('/', Path.DirectorySeparatorChar);
            return relative.Length == 0 ? "." : relative;
        }

        /// <summary>
        /// Accepts two leading separators, as in \\server\share, or a drive letter, colon and
        /// separator, as in C:\. A drive-relative C:file or a rooted \dir does not count as fully
        /// qualified.
        /// </summary>
        public static bool IsPathFullyQualified(string path) =>
            path.Length >= 2 && (path[0] is '/' or '\\') && (path[1] is '/' or '\\') ||
            path.Length >= 3 && path[1] == ':' && path[2] is '/' or '\\';

        /// <summary>
        /// File.Replace needs an existing destination, so it is used only when overwriting one, and
        /// the null backup name skips a backup copy. Otherwise File.Move runs, and it fails if the
        /// destination already exists.
        /// </summary>
        public static void Move(string source, string destination, bool overwrite)
        {
            if (overwrite && File.Exists(destination))
            {
                File.Replace(source, destination, destinationBackupFileName: null);
            }
            else
            {
                File.Move(source, destination);
            }
        }
    }
}
