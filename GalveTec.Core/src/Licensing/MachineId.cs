using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
namespace GalveTec.Core.Licensing;

/// <summary>
/// Makine kimliği. Windows'ta işletim sistemi kurulumuna sabit <c>MachineGuid</c>'den türetilir
/// ve WRV öneki altında gruplanır (WRV-XXXX-XXXX). Sıfırlanamaz: anahtar bu bilgisayara bağlıdır.
/// </summary>
public static class MachineId
{
    public const string Prefix = "WRV";
    /// <summary>
    /// Crockford-style base 32 without I, L, O and U, so IDs read aloud or typed are less
    /// ambiguous.
    /// </summary>
    private const string Alphabet = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";
    private static string? _cache;

    public static string Current => _cache ??= Compute();

    /// <summary>Anahtara gömülü kimlik, bulunulan makinenin kimliğine uyuyor mu.</summary>
    public static bool Matches(string inKey, string? current = null)
    {
        var key = Normalize(inKey);
        // An empty ID never matches, even against another empty ID, so a machine with no ID cannot
        // accept any key.
        return key.Length != 0 && key == Normalize(current ?? Current);
    }

    /// <summary>
    /// Dashes, spaces and case are ignored, so "wrv-ab12-cd34" matches "WRVAB12CD34".
    /// </summary>
    public static string Normalize(string? id) => id is null ? "" : new string(id.Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();

    public static bool IsWellFormed(string? id)
    {
        var clean = Normalize(id);
        return clean.Length == Prefix.Length + 8
               && clean.StartsWith(Prefix, StringComparison.Ordinal)
               && clean[Prefix.Length..].All(c => Alphabet.Contains(c));
    }

    /// <summary>Verilen tohumdan deterministik kimlik üretir; <see cref="Current"/> bunu makine GUID'iyle kullanır.</summary>
    public static string Create(string seed)
    {
        // The fixed prefix ties the hash to this product; the same seed always gives the same ID.
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes("GalveTec.Revit.Makine." + seed));
        var sb = new StringBuilder(Prefix);
        for (var i = 0; i < 8; i++)
        {
            if (i % 4 == 0) sb.Append('-');
            // Eight characters from the first eight hash bytes, each reduced modulo 32, in two
            // groups of four, e.g. WRV-XXXX-XXXX.
            sb.Append(Alphabet[hash[i] % Alphabet.Length]);
        }
        return sb.ToString();
    }

    private static string Compute()
    {
        try
        {
            var guid = MachineGuid();
            // With no MachineGuid, such as off Windows, the ID is empty and no key can match.
            return guid.Length > 0 ? Create(guid) : "";
        }
        catch
        {
            // Kimlik üretilemezse boş döner.
            return "";
        }
    }

    private static string MachineGuid()
    {
        if (!OperatingSystem.IsWindows()) return "";
        using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography", false);
        return key?.GetValue("MachineGuid") as string ?? "";
    }
}
