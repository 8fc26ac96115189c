/*
 * Reads keys made of two base64url parts joined by one dot: the exact UTF-8 JSON bytes of
 * LicenseContent, and an RSA-PSS SHA-256 signature over those bytes. Parse cleans the text and
 * checks the signature against the embedded or supplied public key. It then deserializes the
 * content and applies the product, package, machine, trial, date and offline-permit rules in that
 * order. The first failure is returned as a Turkish and English message. Create writes the same
 * format using the same serializer options.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using GalveTec.Contracts.Localization;

namespace GalveTec.Core.Licensing
{
    /// <summary>The key content, i.e. what the signature covers.</summary>
    public sealed class LicenseContent
    {
        /// <summary>
        /// These JSON names are the wire format inside signed keys. If one is renamed, existing
        /// keys deserialize with that field left at its default.
        /// </summary>
        [JsonPropertyName("ad")] public string Name { get; set; } = "";
        [JsonPropertyName("kurum")] public string Organization { get; set; } = "";
        [JsonPropertyName("urun")] public string Product { get; set; } = "";
        [JsonPropertyName("paket")] public string PackageName { get; set; } = "";
        [JsonPropertyName("makine")] public string Machine { get; set; } = "";
        [JsonPropertyName("no")] public string Number { get; set; } = "";

        [JsonPropertyName("baslangic")] public DateOnly? Start { get; set; }
        [JsonPropertyName("bitis")] public DateOnly? End { get; set; }
        /// <summary>
        /// Parse accepts only protocol 2. It then requires IssuedAt and OfflineUntil with a zero
        /// offset, and OfflineUntil must fall after IssuedAt by at most MaxOfflinePermit.
        /// </summary>
        [JsonPropertyName("protokol")] public int Protocol { get; set; }
        [JsonPropertyName("verilis")] public DateTimeOffset? IssuedAt { get; set; }
        [JsonPropertyName("cevrimdisiSon")] public DateTimeOffset? OfflineUntil { get; set; }

        [JsonIgnore] public Package Package => Packages.Parse(PackageName);
    }

    /// <summary>Outcome of a key check. A short message always explains a refusal.</summary>
    public readonly record struct KeyResult(bool IsValid, LicenseContent? Content, LocalizedText Message)
    {
        public static KeyResult Fail(string tr, string en) => new KeyResult(false, null, new LocalizedText(tr, en));
        public static KeyResult Fail(LocalizedText message) => new KeyResult(false, null, message);
        public static KeyResult Ok(LicenseContent content) => new KeyResult(true, content, new LocalizedText("", ""));
    }

    /// <summary>Verifies signed license keys. The embedded public key only checks them.</summary>
    public static class LicenseKey
    {
        /// <summary>Public key used to verify key signatures.</summary>
        public const string PublicKey =
            "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAxtOzdXQ1pnI4ag7G20L/wwd4dUYzJCAaL4HSV8vVWtwJ14AmIxsAF07Pv7oIA5JGifVb55Q/Ya/Ntoj9B3EQZckgMz8SKMX1PfjoC7LAIdTjkTsYahulUOq4h4hss350SCjZCOsO3NdJhdKgbBN+mzonNhn5DdRqkVpYz+KVUJy1sWNG4S96u+JrmxMjws6+8dQTfJVrV31uGMrTj8TfwlRb2+iO4zs9SBUd5WqPMDxnS0QdPJ3vHt+/uo8LWjv7eKqK30i10dVre22Owr/VgWO+gFLlONZ+oFH+Mo0A1Po/1/9FqX7p4uPYPmCM0QGvX2tnFuJhYazvB5K8POLabQIDAQAB";

        /// <summary>
        /// This is the upper bound on the gap between IssuedAt and OfflineUntil. A permit of
        /// exactly 72 hours is still accepted.
        /// </summary>
        public static readonly TimeSpan MaxOfflinePermit = TimeSpan.FromHours(72);

        /// <summary>
        /// Create and Parse share these options. Relaxed escaping leaves non-ASCII text, such as
        /// Turkish names, unescaped in the signed bytes.
        /// </summary>
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        /// <summary>Validate a pasted, file or clipboard key.</summary>
        public static KeyResult Parse(string key, string? publicKey = null)
        {
            // Whitespace and control characters are stripped first, so a key that was broken
            // across lines or padded when pasted still parses.
            var cleaned = Clean(key);
            if (cleaned.Length == 0)
                return KeyResult.Fail("Lisans anahtarı boş.", "The license key is empty.");

            var parts = cleaned.Split('.');
            if (parts.Length != 2)
                return KeyResult.Fail("Anahtar biçimi tanınmadı.", "The key format was not recognised.");

            byte[] contentBytes, signature;
            try
            {
                contentBytes = Base64UrlDecode(parts[0]);
                signature = Base64UrlDecode(parts[1]);
            }
            catch (FormatException)
            {
                return KeyResult.Fail("Anahtar okunamadı; eksik ya da bozuk kopyalanmış olabilir.",
                    "The key could not be read; it may have been copied incompletely.");
            }

            try
            {
                using var rsa = CreateRsa();
                // A caller-supplied public key, in base64 SubjectPublicKeyInfo form, replaces the
                // embedded one. Any exception during import or verification is reported as a
                // generic verification failure.
                rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey ?? PublicKey), out _);
                // The signature is checked over the raw decoded bytes before any JSON parsing, so
                // the content is interpreted only after it verifies.
                if (!rsa.VerifyData(contentBytes, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pss))
                    return KeyResult.Fail("Anahtarın imzası doğrulanamadı.", "The key signature could not be verified.");
            }
            catch (Exception)
            {
                return KeyResult.Fail("Anahtar doğrulanamadı.", "The key could not be verified.");
            }

            LicenseContent? content;
            try { content = JsonSerializer.Deserialize<LicenseContent>(Encoding.UTF8.GetString(contentBytes), Options); }
            catch (JsonException)
            {
                return KeyResult.Fail("Anahtarın içeriği okunamadı.", "The key content could not be read.");
            }
            if (content == null) return KeyResult.Fail("Anahtarın içeriği boş.", "The key content is empty.");
            // An explicit JSON null overrides the property initializers, so these three properties
            // are reset to empty strings.
            content.Name ??= "";
            content.Organization ??= "";
            content.Number ??= "";

            // The product is compared case-insensitively against one fixed identifier, and the
            // failure message echoes the key's own product value.
            if (!string.Equals(content.Product, "galvetec-revit", StringComparison.OrdinalIgnoreCase))
                return KeyResult.Fail(
                    "Bu anahtar başka bir ürün için verilmiş (" + content.Product + ").",
                    "This key was issued for another product (" + content.Product + ").");

            // Package.Unlicensed covers any unrecognised package name (Packages.Parse).
            if (content.Package == Package.Unlicensed)
                return KeyResult.Fail("Paket tanınmadı. Ücretsiz lisans bulunmuyor.",
                    "Package not recognised. There is no free license.");

            // Only the form of the machine value is checked here, not whether it belongs to this
            // computer.
            if (!MachineId.IsWellFormed(content.Machine))
                return KeyResult.Fail("Lisans bu bilgisayarın WRV kimliğine bağlı olmalıdır.",
                    "The license must be bound to this computer's WRV ID.");

            if (content.Package == Package.Trial)
            {
                // A trial key needs both dates, a start year of 9998 or earlier, and an end
                // exactly equal to Packages.TrialEnd(start). Anything else fails.
                if (content.Start is DateOnly trialStart
                    && trialStart.Year <= 9998
                    && content.End is DateOnly trialEnd
                    && trialEnd == Packages.TrialEnd(trialStart))
                {
                    // Complete trial metadata is present.
                }
                else return KeyResult.Fail(string.Format("Deneme süresi ilk etkinleştirmeden itibaren {0} gün olmalıdır.", 90),
                    string.Format("The trial must last {0} days from first activation.", 90));
            }

            // This check applies to every package. A start equal to the end is allowed, and a
            // missing date skips the check.
            if (content.Start is DateOnly start && content.End is DateOnly end && end < start)
                return KeyResult.Fail("Lisans tarihleri geçersiz.", "The license dates are invalid.");

            if (content.Protocol != 2
                || content.IssuedAt is not DateTimeOffset issuedAt
                || content.OfflineUntil is not DateTimeOffset offlineUntil
                || issuedAt.Offset != TimeSpan.Zero
                || offlineUntil.Offset != TimeSpan.Zero
                || offlineUntil <= issuedAt
                || offlineUntil - issuedAt > MaxOfflinePermit)
                return KeyResult.Fail("Bu anahtar güncel çevrimdışı izin içermiyor. İnternete bağlanıp Lisansı Yenile ile güncelleyin.",
                    "This key has no current offline permit. Connect to the internet and use Renew License.");
            // One tick is subtracted so that a permit ending exactly at local midnight counts
            // toward the previous day. At +3 hours, an OfflineUntil of 21:00 UTC is midnight local
            // time and maps to the day before, which may equal End.
            if (content.End is DateOnly productEnd
                && LicenseCalendar.Day(offlineUntil - TimeSpan.FromTicks(1)) > productEnd)
                return KeyResult.Fail("Çevrimdışı izin ürün hakkının bitişini aşamaz.",
                    "The offline permit cannot extend beyond the license end date.");

            return KeyResult.Ok(content);
        }

        /// <summary>Sign content with a private key.</summary>
        public static string Create(LicenseContent content, RSA privateKey)
        {
            // The signature covers exactly these bytes, and Parse verifies the bytes as received
            // rather than re-serializing them.
            var contentBytes = JsonSerializer.SerializeToUtf8Bytes(content, Options);
            var signature = privateKey.SignData(contentBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
            return Base64UrlEncode(contentBytes) + "." + Base64UrlEncode(signature);
        }

        private static RSA CreateRsa()
        {
            return new RSACng();
        }

        /// <summary>
        /// Null yields an empty string, which Parse reports as an empty key.
        /// </summary>
        public static string Clean(string? key) =>
            key == null ? ""
            : new string(key.Where(c => !char.IsWhiteSpace(c) && !char.IsControl(c)).ToArray());

        private static string Base64UrlEncode(byte[] data) =>
            Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        private static byte[] Base64UrlDecode(string text)
        {
            var s = text.Replace('-', '+').Replace('_', '/');
            // Padding restores a multiple of four characters. Six characters get two '=', while
            // five get three, which is not valid base64 and throws FormatException, so Parse
            // reports the key as unreadable.
            return Convert.FromBase64String(s.PadRight((s.Length + 3) / 4 * 4, '='));
        }
    }
}
