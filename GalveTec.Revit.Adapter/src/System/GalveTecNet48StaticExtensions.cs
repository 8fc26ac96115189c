/*
 * Static helpers in namespace `System` that give .NET Framework 4.8 code counterparts of newer
 * static members: clamping, ASCII character tests, array filling, hex conversion, generic enum
 * listing, SHA-256 hashing, path helpers and an overwriting file move. None of them hold state;
 * each call works only on its arguments, the current process or the file system.
 */
#nullable disable
#pragma warning disable CS0824
using System.Net;
using System.Security.Cryptography;

namespace System;

internal static class GalveTecNet48StaticExtensions
{
    // .NET Core Math/Int32 static yardımcıları — .NET Framework 4.8'de yok.
    public static int Clamp(int value, int min, int max) => value < min ? min : (value > max ? max : value);
    public static long Clamp(long value, long min, long max) => value < min ? min : (value > max ? max : value);
    public static double Clamp(double value, double min, double max) => value < min ? min : (value > max ? max : value);

    public static bool IsAsciiDigit(char c) => c >= '0' && c <= '9';
    /// <summary>
    /// `&amp;&amp;` binds tighter than `||`, so each range test stays grouped without parentheses.
    /// </summary>
    public static bool IsAsciiLetter(char c) => c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z';
    public static bool IsAsciiLetterUpper(char c) => c >= 'A' && c <= 'Z';
    public static bool IsAsciiLetterLower(char c) => c >= 'a' && c <= 'z';
    public static bool IsAsciiLetterOrDigit(char c) => IsAsciiLetter(c) || IsAsciiDigit(c);
    public static bool IsAsciiHexDigit(char c) => c >= '0' && c <= '9' || c >= 'A' && c <= 'F' || c >= 'a' && c <= 'f';

    /// <summary>
    /// A new `Process` object is fetched on each call, and only its `Id` is read.
    /// </summary>
    public static int get_ProcessId() => global::System.Diagnostics.Process.GetCurrentProcess().Id;

    public static void Fill<T>(T[] array, T value)
    {
        for (var i = 0; i < array.Length; i++) array[i] = value;
    }
    /// <summary>
    /// Fills `count` elements from `startIndex`. A range that runs past the array end throws from
    /// the indexer after the earlier slots have been written.
    /// </summary>
    public static void Fill<T>(T[] array, T value, int startIndex, int count)
    {
        for (var i = startIndex; i < startIndex + count; i++) array[i] = value;
    }

    public static bool IsFinite(double value) => !double.IsNaN(value) && !double.IsInfinity(value);

    /// <summary>
    /// `BitConverter` output is uppercase and dash-separated, so {0x0A, 0xFF} becomes "0A-FF" and
    /// then "0AFF".
    /// </summary>
    public static string ToHexString(byte[] bytes) => BitConverter.ToString(bytes).Replace("-", string.Empty);

    /// <summary>
    /// Reads two characters per byte using invariant hex parsing. The length is halved with integer
    /// division, so an odd trailing character is not read, and non-hex pairs throw
    /// `FormatException`.
    /// </summary>
    public static byte[] FromHexString(string hex)
    {
        var bytes = new byte[hex.Length / 2];
        for (var i = 0; i < bytes.Length; i++)
            bytes[i] = byte.Parse(hex.Substring(i * 2, 2), global::System.Globalization.NumberStyles.HexNumber,
                global::System.Globalization.CultureInfo.InvariantCulture);
        return bytes;
    }

    public static TEnum[] GetValues<TEnum>() where TEnum : struct, Enum => (TEnum[])Enum.GetValues(typeof(TEnum));
    public static string[] GetNames<TEnum>() where TEnum : struct, Enum => Enum.GetNames(typeof(TEnum));

    public static bool IsWindows() => Environment.OSVersion.Platform == PlatformID.Win32NT;

    public static HttpStatusCode get_UnprocessableEntity() => (HttpStatusCode)422;
    public static HttpStatusCode get_TooManyRequests() => (HttpStatusCode)429;
    public static StringSplitOptions get_TrimEntries() => (StringSplitOptions)0x2;

    /// <summary>
    /// A fresh SHA-256 instance is created and disposed on every call, so concurrent callers share
    /// nothing.
    /// </summary>
    public static byte[] HashData(byte[] data)
    {
        using var sha = SHA256.Create();
        return sha.ComputeHash(data);
    }
    public static byte[] HashData(global::System.IO.Stream stream)
    {
        using var sha = SHA256.Create();
        return sha.ComputeHash(stream);
    }
    public static string GetRelativePath(string relativeTo, string path)
    {
        // Appends exactly one trailing separator so `Uri` treats the base as a folder. Without it,
        // "C:\a" would resolve relative to "C:\".
        string Folder(string p) => global::System.IO.Path.GetFullPath(p).TrimEnd(global::System.IO.Path.DirectorySeparatorChar)
            + global::System.IO.Path.DirectorySeparatorChar;

        var baseUri = new Uri(Folder(relativeTo));
        var fileUri = new Uri(global::System.IO.Path.GetFullPath(path));
        // Paths on different schemes or roots cannot be made relative, so the input path is
        // returned unchanged.
        if (!string.Equals(baseUri.Scheme, fileUri.Scheme, StringComparison.OrdinalIgnoreCase) ||
            baseUri.MakeRelativeUri(fileUri).IsAbsoluteUri)
            return path;

        // Example: base "C:\a" and path "C:\a\b\c.txt" give the relative URI "b/c.txt", which is
        // unescaped (so %20 becomes a space) and turned into "b\c.txt".
        var relative = Uri.UnescapeDataString(baseUri.MakeRelativeUri(fileUri).ToString())
            .Replace('/', global::System.IO.Path.DirectorySeparatorChar);
        // An empty relative result is reported as the current folder.
        return relative.Length == 0 ? "." : relative;
    }

    /// <summary>
    /// True for paths starting with two separators, such as UNC paths, or a drive letter followed
    /// by a separator. "C:foo" and "\foo" return false.
    /// </summary>
    public static bool IsPathFullyQualified(string path) =>
        (path.Length >= 2 && (path[0] == '/' || path[0] == '\\') && (path[1] == '/' || path[1] == '\\')) ||
        (path.Length >= 3 && path[1] == ':' && (path[2] == '/' || path[2] == '\\'));

    /// <summary>
    /// `File.Replace` is used only when the destination already exists and overwriting is
    /// requested. The plain `Move` otherwise throws if the destination exists.
    /// </summary>
    public static void Move(string source, string destination, bool overwrite)
    {
        if (overwrite && global::System.IO.File.Exists(destination))
            global::System.IO.File.Replace(source, destination, null);
        else
            global::System.IO.File.Move(source, destination);
    }
}
