/*
 * Loads a profile from a JSON file named after the id and creates that file from the default when
 * it is absent; IO, access and parse failures go to problem, and the default is returned.
 */
using System;
using System.IO;

namespace GalveTec.Core.Regulation;

/// <summary>Kural dosyası: <c>{directory}\{profileId}.json</c> — yoksa varsayılanla
/// <b>otomatik oluşturulur</b>, dosya elle düzenlenebilir.</summary>
public static class RegulationProfileStore
{
    public static string FileNameOf(string profileId) => profileId + ".json";

    public static RegulationProfile LoadOrCreate(string directory, out string? problem, string? profileId = null)
    {
        problem = null;
        var fallback = RegulationProfile.Default();
        // A null or whitespace id falls back to the default's Id, so both call forms share one
        // file.
        var id = string.IsNullOrWhiteSpace(profileId) ? fallback.Id : profileId!;
        var path = Path.Combine(directory, FileNameOf(id));
        try
        {
            if (File.Exists(path))
                return RegulationProfile.FromJson(File.ReadAllText(path));
            Directory.CreateDirectory(directory);
            File.WriteAllText(path, fallback.ToJson());
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or System.Text.Json.JsonException or InvalidDataException)
        {
            problem = path + ": " + exception.Message;
        }

        // Also reached after a new file is written, with problem still null.
        return fallback;
    }
}
