/*
 * Keeps the update-check state in a per-user JSON file and runs a quiet startup check from it.
 * RunAsync calls UpdateCheck.CheckAsync at most once per date string, stores any newer server
 * version in FoundVersion, and otherwise rebuilds the result from the stored values. A notice is
 * due while FoundVersion is newer than the installed version and differs from ShownVersion, so
 * MarkShown should follow a shown notice to stop repeats.
 */
using GalveTec.Contracts.Services;
using GalveTec.Core.Infrastructure;

namespace GalveTec.Core.Updates;

/// <summary>Ayarlar okunabilir/yazılabilir olsun diye PascalCase; JSON anahtar isimleri Türkçe kalır.</summary>
public sealed class UpdateSettings
{
    /// <summary>Kapalıysa açılışta sunucu denetlenmez.</summary>
    [System.Text.Json.Serialization.JsonPropertyName("otomatikDenetim")]
    public bool AutoCheck { get; set; } = true;

    /// <summary>Son denetimin tarihi — yyyy-MM-dd; gün değişmedikçe sunucuya gitmez.</summary>
    [System.Text.Json.Serialization.JsonPropertyName("sonDenetim")]
    public string LastCheck { get; set; } = "";

    /// <summary>Son denetimde sunucuda gördüğümüz sürüm — sunucuya gitmeden uyarı göstermek için.</summary>
    [System.Text.Json.Serialization.JsonPropertyName("bulunanSurum")]
    public string FoundVersion { get; set; } = "";

    /// <summary>Hangi sürüm için uyarı zaten gösterildi — aynı sürüm için iki kez gösterilmez.</summary>
    [System.Text.Json.Serialization.JsonPropertyName("gosterilenSurum")]
    public string ShownVersion { get; set; } = "";

    [System.Text.Json.Serialization.JsonIgnore]
    private string _path = "";

    [System.Text.Json.Serialization.JsonIgnore]
    private IAppLogger _logger = NullLogger.Instance;

    /// <summary>
    /// Per-user roaming AppData, for example %APPDATA%\GalveTec\Revit\settings\guncelleme.json.
    /// </summary>
    public static string DefaultPath { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GalveTec", "Revit", "settings", "guncelleme.json");

    /// <summary>
    /// Reading skips comments and accepts trailing commas, so a hand-edited file still loads.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        ReadCommentHandling = System.Text.Json.JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
    };

    public static UpdateSettings Load(string? path = null, IAppLogger? logger = null)
    {
        path ??= DefaultPath;
        logger ??= NullLogger.Instance;
        try
        {
            if (File.Exists(path))
            {
                var loaded = System.Text.Json.JsonSerializer.Deserialize<UpdateSettings>(File.ReadAllText(path), Options);
                // A file holding only the JSON null literal deserializes to null and falls through
                // to the defaults.
                if (loaded is not null)
                {
                    // Fields ignored by JSON come back empty, so the path and logger are attached
                    // after deserialization.
                    loaded._path = path;
                    loaded._logger = logger;
                    return loaded;
                }
            }
        }
        catch (Exception ex)
        {
            // Read or parse errors are only logged; Save below then tries to write the defaults
            // over the unreadable file.
            logger.Warn("Güncelleme ayarı okunamadı, varsayılan kullanılacak: " + path, ex);
        }

        var settings = new UpdateSettings { _path = path, _logger = logger };
        settings.Save();
        return settings;
    }

    public void Save()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.WriteAllText(_path, System.Text.Json.JsonSerializer.Serialize(this, Options));
        }
        catch (Exception ex)
        {
            // Write errors are only logged and the values stay in memory; if saving LastCheck
            // fails, the next start checks the server again.
            _logger.Warn("Güncelleme ayarı yazılamadı: " + _path, ex);
        }
    }

    public void MarkShown(string version)
    {
        ShownVersion = version;
        Save();
    }
}

/// <summary>Otomatik denetimin sonucu: denetim yapıldı mı, bulunan yeni sürüm, uyarı gösterilsin mi.</summary>
public readonly record struct AutoUpdateResult(bool Checked, string? NewVersion, bool ShowNotice);

/// <summary>Revit açılırken sessiz güncelleme denetimi.
/// Günde en çok bir sunucu denetimi; günün geri kalanında kaydedilmiş sonuçtan uyarı çıkarılır.
/// Sunucu ulaşılamazsa hiçbir şey göstermeden çık (en güvenli).</summary>
public static class AutoUpdate
{
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

    public static async Task<AutoUpdateResult> RunAsync(
        UpdateSettings settings, string installedVersion, DateTime now,
        string? url = null, HttpMessageHandler? handler = null, IAppLogger? logger = null)
    {
        logger ??= NullLogger.Instance;
        try
        {
            if (!settings.AutoCheck)
            {
                logger.Info("Güncelleme: otomatik denetim kapalı (guncelleme.json)");
                return new AutoUpdateResult(false, null, false);
            }

            // The day key is compared by plain string equality, so the empty default or any other
            // day triggers a server check.
            var today = now.ToString("yyyy-MM-dd");
            if (settings.LastCheck == today)
            {
                // Bugün zaten denetlendi — kaydedilmiş sonuçtan uyarı.
                return Result(settings, installedVersion, false);
            }

            // CheckAsync turns its own failures into a result with Succeeded false, so a failed
            // check still sets LastCheck and is not retried until the date changes.
            var result = await UpdateCheck.CheckAsync(installedVersion, url, handler, Timeout).ConfigureAwait(false);
            logger.Info("Güncelleme: otomatik: " + result.Message.Tr.ReplaceLineEndings(" "));

            settings.LastCheck = today;
            // FoundVersion changes only on success: it holds the server version when that is
            // newer, or else empty; after a failure the previous value stays.
            if (result.Succeeded)
                settings.FoundVersion = result.NewVersionAvailable && result.Info is not null ? result.Info.Version : "";
            settings.Save();

            return Result(settings, installedVersion, true);
        }
        catch (Exception ex)
        {
            logger.Warn("Güncelleme: otomatik denetim başarısız", ex);
            return new AutoUpdateResult(false, null, false);
        }
    }

    private static AutoUpdateResult Result(UpdateSettings settings, string installedVersion, bool checkedNow)
    {
        // FoundVersion 2.1.0 with installed 2.0.5 gives 2.1.0; an empty or single-number string
        // does not parse and gives null.
        var found = Version.TryParse(settings.FoundVersion, out var f)
                    && Version.TryParse(installedVersion, out var v) && f > v
            ? settings.FoundVersion : null;
        // ShowNotice stays false once MarkShown has recorded this same version; a later, higher
        // FoundVersion shows again.
        return new AutoUpdateResult(checkedNow, found, found is not null && settings.ShownVersion != found);
    }
}
