// Stand-in for Revit's own part (opening a model and clicking a command), not Revit: a console host over stubs/Revit.
// It opens a model file through the Revit stand-in, creates the GalveTec command that an id names and runs it the
// way the add-in's CommandRunner does, behind the licence gate (where tests begin: no licence key is made, the licence
// service is not touched): availability (refused as the runner refuses), settings from the add-in's settings store
// (GalveTecRuntime.SettingsStore, where other commands read them) or, given a settings file (the store's JSON), from
// that file, PrepareSettings, the file's settings saved into the store where the runner saves its editor's, Preview
// (printed; no dialog, so nothing to confirm or edit), Execute in one transaction when the command modifies the
// document, then the result and what changed in the model.
// Usage: RevitHost <model file> <command id> [settings file] [output model file]
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Contracts.Services;
using GalveTec.Core.Infrastructure;
using GalveTec.Core.Interface;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;

if (args.Length is < 2 or > 4)
    return Stop(2, "Usage: RevitHost <model file> <command id> [settings file] [output model file]");
var (modelPath, commandId) = (args[0], args[1]);
var (settingsPath, outputPath) = (args.Length > 2 && args[2].Length > 0 ? args[2] : null, args.Length > 3 ? args[3] : null);
foreach (var path in new[] { modelPath, settingsPath })
    if (path != null && !File.Exists(path))
        return Stop(2, "File not found: " + path);

var commands = typeof(GalveTecExternalCommand).Assembly.GetTypes()
    .Where(t => t.IsSubclassOf(typeof(GalveTecExternalCommand)) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
    .Select(t => (GalveTecExternalCommand)Activator.CreateInstance(t)!).ToList();
var command = commands.FirstOrDefault(c => c.Id == commandId);
if (command == null)
    return Stop(2, $"Unknown command id: {commandId}. Known ids: {string.Join(", ", commands.Select(c => c.Id).Order())}");

// Revit's own family templates: the stand-ins that stubs/Revit copies beside this program.
var application = new Application { FamilyTemplatePath = Path.Combine(AppContext.BaseDirectory, "FamilyTemplates") };
Document document;
try { document = application.OpenDocumentFile(modelPath); }
catch (Exception ex) { return Stop(2, "The model could not be opened: " + ex.Message); }
var uiApplication = new UIApplication(application, document);
var modified = new HashSet<ElementId>();
application.DocumentChanged += (_, e) => modified.UnionWith(e.GetModifiedElementIds());

var logger = new ConsoleLogger();
// The add-in's own store (GalveTecApplication), so settings carry over between runs and between commands.
GalveTecRuntime.SettingsStore = new JsonSettingsStore(InterfaceSettings.DefaultDirectory, logger);
var language = GalveTecRuntime.Language;
var context = new RevitCommandContext(uiApplication, logger, language);
var title = command.DisplayName.Get(language);
Console.WriteLine($"{title} ({command.Id}) on {document.Title}, active view: {document.ActiveView?.Name ?? "-"}");

var refusal = CommandAvailabilityCheck.Refusal(command, context);
if (refusal != null)
    return Stop(3, "Refused: " + refusal.Get(language));

var before = Snapshot(document);
if (settingsPath != null && command.SettingsType != typeof(EmptySettings)) Console.WriteLine("Settings: " + settingsPath);
ExecutionResult result;
try
{
    var settings = command.SettingsType == typeof(EmptySettings) ? EmptySettings.Instance
        : settingsPath != null ? LoadSettings(command, settingsPath)
        : GalveTecRuntime.SettingsStore.Load(command.SettingsType, command.Id);
    command.PrepareSettings(context, settings);
    // The file stands in for the editor: saved as the runner saves after its editor or settings window.
    if (settingsPath != null && settings is not EmptySettings && (command.EditorKey.Length == 0 || command.PersistsEditorSettings))
        GalveTecRuntime.SettingsStore.Save(command.Id, settings);

    if (command.Preview(context, settings) is { } preview)
    {
        Console.WriteLine($"Preview: {preview.Title.Get(language)} ({preview.Rows.Count} rows)");
        foreach (var r in preview.Rows)
            Console.WriteLine($"  {r.Target}: {r.Before} -> {r.After}{(r.Note is null ? "" : " (" + r.Note + ")")}");
        foreach (var warning in preview.Warnings ?? [])
            Console.WriteLine("  warning: " + warning);
    }

    var availability = command.Availability;
    result = availability.ModifiesDocument && context.Document != null
        ? TransactionRunner.RunSingle(context.Document, title, () => command.Execute(context, settings),
            availability.SuppressRevitWarnings)
        : command.Execute(context, settings);
}
catch (Exception ex)
{
    logger.Error("Komut başarısız: " + command.Id, ex);
    return Stop(1, "Failed: " + ex.Message);
}
if (result.IsCancelled)
    return Stop(1, "Cancelled.");

Console.WriteLine($"Result: {(result.Success ? "succeeded" : "failed")}: {result.Message.Get(language)}");
foreach (var (label, items) in new[] { ("changed", result.ChangedItems), ("unchanged", result.UnchangedItems), ("error", result.Errors) })
    foreach (var item in items ?? [])
        Console.WriteLine($"  {label}: {item}");

var after = Snapshot(document);
Console.WriteLine($"Model: {before.Count} elements before, {after.Count} after");
foreach (var id in after.Keys.Except(before.Keys))
    Console.WriteLine($"  added    {id} {after[id].Kind} '{after[id].Name}'");
foreach (var id in modified.Where(i => before.ContainsKey(i.Value) && after.ContainsKey(i.Value)).Select(i => i.Value).Order())
    Console.WriteLine($"  modified {id} {after[id].Kind} '{after[id].Name}'{(before[id].Name == after[id].Name ? "" : $" (was '{before[id].Name}')")}");
foreach (var id in before.Keys.Except(after.Keys))
    Console.WriteLine($"  deleted  {id} {before[id].Kind} '{before[id].Name}'");

if (outputPath != null)
{
    document.SaveAs(outputPath, new SaveAsOptions { OverwriteExistingFile = true });
    Console.WriteLine("Saved: " + Path.GetFullPath(outputPath));
}
return result.Success ? 0 : 1;

static int Stop(int code, string message) { Console.Error.WriteLine(message); return code; }

// The settings store reads <store dir>/<command id>.json; the given file is put there under that name.
static object LoadSettings(IGalveTecCommand command, string path)
{
    var directory = Directory.CreateTempSubdirectory("revithost-");
    try
    {
        var store = new JsonSettingsStore(directory.FullName, new ConsoleLogger());
        store.Save(command.Id, Activator.CreateInstance(command.SettingsType)!);
        File.Copy(path, Directory.GetFiles(directory.FullName).Single(), overwrite: true);
        return store.Load(command.SettingsType, command.Id);
    }
    finally { directory.Delete(true); }
}

// Each element's class and name, by id value.
static Dictionary<long, (string Kind, string Name)> Snapshot(Document document) =>
    new FilteredElementCollector(document)
        .WherePasses(new LogicalOrFilter(new ElementIsElementTypeFilter(false), new ElementIsElementTypeFilter(true)))
        .ToDictionary(e => e.Id.Value, e => (e.GetType().Name, e.Name));

sealed class ConsoleLogger : IAppLogger
{
    public void Info(string message) => Console.WriteLine("log: " + message);
    public void Warn(string message, Exception? exception = null) => Console.WriteLine("log warning: " + message + Suffix(exception));
    public void Error(string message, Exception? exception = null) => Console.Error.WriteLine("log error: " + message + Suffix(exception));
    static string Suffix(Exception? exception) => exception == null ? "" : " (" + exception.Message + ")";
}
