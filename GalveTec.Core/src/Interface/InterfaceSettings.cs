/*
 * Holds the interface-language setting and reads it straight from its JSON file when no settings
 * store is at hand.
 */
using System;
using System.IO;
using System.Text.Json;
using GalveTec.Contracts.Commands;

namespace GalveTec.Core.Interface;

public sealed class InterfaceSettings
{
    public const string CommandId = "galvetec.interface-language";

    public static string DefaultDirectory { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GalveTec",
        "settings");

    public static bool TurkishPreferred(string? settingsDirectory = null)
    {
        try
        {
            var file = Path.Combine(settingsDirectory ?? DefaultDirectory, CommandId + ".json");
            // Builds the same file name that JsonSettingsStore would use for CommandId in this
            // directory; a missing file, or a file holding null, counts as true.
            return !File.Exists(file) ||
                   (JsonSerializer.Deserialize<InterfaceSettings>(File.ReadAllText(file))
                       ?.TranslateRevitInterface ?? true);
        }
        catch (Exception)
        {
            // Any read or parse failure also falls back to true.
            return true;
        }
    }

    [SettingLabel("Revit arayüzünü Türkçe göster (Revit yeniden açılınca uygulanır)",
        "Show Revit interface in Turkish (applied when Revit restarts)")]
    public bool TranslateRevitInterface { get; set; } = true;
}
