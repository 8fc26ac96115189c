/*
 * Reports GalveTec's version in Turkish and English. The report gives the assembly version, the
 * host Revit version and sub-version, the .NET runtime description, an approximate build time and
 * the install folder. Execute assembles these parts and gets the time and folder from BuildInfo,
 * which falls back to "?" instead of failing.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using Autodesk.Revit.Attributes;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Revit.Adapter.Framework;

namespace GalveTec.Revit.Adapter.Commands;

[Transaction(TransactionMode.Manual)]
public sealed class AboutCommand : GalveTecExternalCommand
{
    public override string Id => "galvetec.about";
    public override LocalizedText DisplayName => new("Hakkında", "About");
    public override LocalizedText Description =>
        new("GalveTec sürüm bilgisini gösterir.", "Shows GalveTec version information.");
    public override string TabKey => "galvetec.mimari";
    public override string PanelKey => "mimari.ayarlar";
    public override string IconKey => "about";

    public override CommandAvailability Availability =>
        new(false, false, ViewKind.Any, false, false);

    public override ExecutionResult Execute(ICommandContext context, object? settings)
    {
        var assembly = Assembly.GetExecutingAssembly();
        var version = assembly.GetName().Version?.ToString(3) ?? "?";
        var (directory, builtAt) = BuildInfo(assembly);
        // Throws InvalidCastException if the context is not the Revit implementation.
        var revit = ((IRevitCommandContext)context).UiApplication.Application;
        var host = "Revit " + revit.VersionNumber + " (" + revit.SubVersionNumber + ")";
        return ExecutionResult.Ok(new(
            "GalveTec for Revit — sürüm " + version + " (" + host + ", " + RuntimeInformation.FrameworkDescription + ")\n\nDerleme zamanı: " + builtAt + "\n" + directory,
            "GalveTec for Revit — version " + version + " (" + host + ", " + RuntimeInformation.FrameworkDescription + ")\n\nBuilt at: " + builtAt + "\n" + directory));
    }

    /// <summary>
    /// The build time is approximated by the newest write time among the GalveTec DLLs beside this
    /// assembly. Any I/O failure yields "?" rather than an error.
    /// </summary>
    private static (string Directory, string BuiltAt) BuildInfo(Assembly assembly)
    {
        try
        {
            var directory = Path.GetDirectoryName(assembly.Location);
            // With no folder to search, both the folder and the time fall back to "?".
            if (string.IsNullOrEmpty(directory))
                return ("?", "?");
            // Max throws on an empty sequence, so DefaultIfEmpty supplies default(DateTime) when
            // no GalveTec DLL matches, and the next line turns that into "?".
            var newest = Directory.EnumerateFiles(directory, "GalveTec*.dll")
                .Select(File.GetLastWriteTime).DefaultIfEmpty().Max();
            return (directory!, newest == default ? "?" : newest.ToString("dd.MM.yyyy HH:mm"));
        }
        catch (Exception)
        {
            // The directory is also replaced by "?" here, even if it was found before the failure.
            return ("?", "?");
        }
    }
}
