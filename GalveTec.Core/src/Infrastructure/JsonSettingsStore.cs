/*
 * Stores one settings object per command id as an indented JSON file in one directory. Load falls
 * back to a new default instance on a missing, unreadable or null file, and Save logs failures
 * instead of throwing them.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using GalveTec.Contracts.Services;

namespace GalveTec.Core.Infrastructure;

public sealed class JsonSettingsStore : ISettingsStore
{
    /// <summary>
    /// Enums are written and read as their names rather than numbers.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    private readonly string _directory;
    private readonly IAppLogger _logger;

    public JsonSettingsStore(string directory, IAppLogger logger)
    {
        _directory = directory;
        _logger = logger;
    }

    public object Load(Type settingsType, string commandId)
    {
        var path = PathFor(commandId);
        try
        {
            // A file holding the literal null deserialises to null, fails the pattern and also
            // gets the defaults.
            if (File.Exists(path) &&
                JsonSerializer.Deserialize(File.ReadAllText(path), settingsType, Options) is { } loaded)
            {
                return loaded;
            }
        }
        catch (Exception ex)
        {
            _logger.Warn("Ayar dosyası okunamadı, varsayılanlar kullanılacak: " + path, ex);
        }

        // Needs a public parameterless constructor on settingsType; otherwise Activator throws and
        // the exception reaches the caller.
        return Activator.CreateInstance(settingsType) ?? throw new InvalidOperationException(
            "Ayar tipi oluşturulamadı: " + settingsType.FullName);
    }

    public void Save(string commandId, object settings)
    {
        var path = PathFor(commandId);
        try
        {
            // Save creates the directory, while Load never does, since a missing file already
            // means defaults.
            Directory.CreateDirectory(_directory);
            File.WriteAllText(path, JsonSerializer.Serialize(settings, settings.GetType(), Options));
        }
        catch (Exception ex)
        {
            _logger.Error("Ayar dosyası yazılamadı: " + path, ex);
        }
    }

    private string PathFor(string commandId)
    {
        // Each invalid file-name character becomes an underscore, so "a/b" maps to "a_b.json"; two
        // ids that differ only in such characters share a file.
        var safe = string.Join("_", commandId.Split(Path.GetInvalidFileNameChars()));
        return Path.Combine(_directory, safe + ".json");
    }
}
