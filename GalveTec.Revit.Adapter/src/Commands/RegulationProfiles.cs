/*
 * Builds the regulation-profile folder path under the user's roaming application data, loads the
 * profile through the profile store, and returns that profile even when the store reports an
 * error, which is logged to the command context.
 */
using System;
using System.IO;
using GalveTec.Contracts.Commands;
using GalveTec.Core.Regulation;

namespace GalveTec.Revit.Adapter.Commands;

public static class RegulationProfiles
{
    public static string Directory => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GalveTec", "yonetmelik");

    public static RegulationProfile Load(ICommandContext context)
    {
        var profile = RegulationProfileStore.LoadOrCreate(Directory, out var error);
        if (error is not null)
            context.LogError($"Kural profili okunamadı, varsayılan kullanılıyor: {error}");
        return profile;
    }
}
