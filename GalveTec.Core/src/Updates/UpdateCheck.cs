/*
 * Fetches a JSON version document over HTTP and compares its version with the installed one.
 * CheckAsync turns 404 or 410, other non-success statuses and any exception into failed results
 * with Turkish and English messages, and hands a successful body to Compare. Compare reports
 * success only when both version strings parse, comparing them as System.Version values.
 */
using System.Text.Json;
using GalveTec.Contracts.Localization;
using GalveTec.Core.Licensing;

namespace GalveTec.Core.Updates;

/// <summary>Sunucudaki sürüm bilgisi; JSON anahtar isimleri Türkçe kalır.</summary>
public sealed class VersionInfo
{
    [System.Text.Json.Serialization.JsonPropertyName("surum")]
    public string Version { get; set; } = "";
    [System.Text.Json.Serialization.JsonPropertyName("tarih")]
    public string Date { get; set; } = "";
    [System.Text.Json.Serialization.JsonPropertyName("notlar")]
    public string Notes { get; set; } = "";
    [System.Text.Json.Serialization.JsonPropertyName("indirme")]
    public string Download { get; set; } = "";

    /// <summary>İndirme adresi güvenilir değilse sabit indirme sayfasına gider.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public string SafeDownloadUrl => ProductInfo.IsTrustedUrl(Download) ? Download : "https://updates.example/indir";
}

/// <summary>
/// Succeeded false always comes with NewVersionAvailable false; Info can still be set when only a
/// version string failed to parse.
/// </summary>
public readonly record struct UpdateResult(bool Succeeded, bool NewVersionAvailable, VersionInfo? Info, LocalizedText Message);

/// <summary>Sunucudaki en yeni sürüm bilgisini yüklü sürümle kıyaslar.</summary>
public static class UpdateCheck
{
    public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(8);

    public static async Task<UpdateResult> CheckAsync(string installedVersion, string? url = null,
        HttpMessageHandler? handler = null, TimeSpan? timeout = null)
    {
        try
        {
            var wait = timeout ?? DefaultTimeout;
            // An HttpClient built on a caller's handler disposes that handler along with the
            // client, so the handler cannot be reused after the call.
            var client = handler is null ? new HttpClient { Timeout = wait } : new HttpClient(handler) { Timeout = wait };
            using (client)
            {
                client.DefaultRequestHeaders.Add("User-Agent", "GalveTec-Revit/" + installedVersion);
                using var response = await client.GetAsync(url ?? "https://updates.example/revit/surum.json").ConfigureAwait(false);
                // Not Found and Gone mean no published version information, and are reported apart
                // from other errors.
                if (response.StatusCode is System.Net.HttpStatusCode.NotFound or System.Net.HttpStatusCode.Gone)
                    return new UpdateResult(false, false, null, new LocalizedText(
                        "Revit için yayımlanmış sürüm bilgisi bulunamadı.",
                        "No published version information was found for Revit."));
                if (!response.IsSuccessStatusCode)
                    return new UpdateResult(false, false, null, new LocalizedText(
                        "Güncelleme sunucusu beklenmedik bir yanıt verdi (" + (int)response.StatusCode + ").",
                        "The update server returned an unexpected response (" + (int)response.StatusCode + ")."));

                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return Compare(installedVersion, json);
            }
        }
        catch (Exception ex)
        {
            // Timeouts and DNS or connection errors all land here as unreachable, with the
            // exception text appended after a blank line.
            return new UpdateResult(false, false, null, new LocalizedText(
                "Güncelleme sunucusuna ulaşılamadı. İnternet bağlantınızı denetleyip yeniden deneyin.\n\n" + ex.Message,
                "The update server could not be reached. Check your internet connection and try again.\n\n" + ex.Message));
        }
    }

    public static UpdateResult Compare(string installedVersion, string json)
    {
        VersionInfo? info;
        // Default options match property names case-sensitively, so only the exact surum, tarih,
        // notlar and indirme keys fill VersionInfo; invalid JSON or a non-object body throws
        // JsonException.
        try { info = JsonSerializer.Deserialize<VersionInfo>(json); }
        catch (JsonException) { return new UpdateResult(false, false, null, new LocalizedText("Sürüm bilgisi okunamadı.", "The version information could not be read.")); }
        // A missing surum key leaves Version at its empty default, so it is reported as empty
        // information.
        if (info is null || info.Version.Length == 0)
            return new UpdateResult(false, false, null, new LocalizedText("Sürüm bilgisi boş.", "The version information is empty."));

        if (!Version.TryParse(info.Version, out var available))
            return new UpdateResult(false, false, info, new LocalizedText("Sunucudaki sürüm numarası tanınmadı: " + info.Version, "The server version number was not recognised: " + info.Version));
        if (!Version.TryParse(installedVersion, out var installed))
            return new UpdateResult(false, false, info, new LocalizedText("Yüklü sürüm numarası tanınmadı: " + installedVersion, "The installed version number was not recognised: " + installedVersion));

        var when = info.Date.Length > 0 ? " (" + info.Date + ")" : "";
        // Only a strictly greater server version counts as new: 2.1.0 over 2.0.9 is newer, while
        // 2.1 is less than 2.1.0 because a missing build number compares as -1, and an older
        // server version reads as up to date.
        return available > installed
            ? new UpdateResult(true, true, info, new LocalizedText("Yeni sürüm yayımlandı: " + info.Version + when, "A new version is available: " + info.Version + when))
            : new UpdateResult(true, false, info, new LocalizedText("En güncel sürümü kullanıyorsunuz (" + installedVersion + ").", "You are using the latest version (" + installedVersion + ")."));
    }
}
