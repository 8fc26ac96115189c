using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Core.Infrastructure;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;

// Commands share the per-user folder (%APPDATA%\GalveTec: the shared parameter file, settings), as they do
// in one Revit session, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalveTec.Tests.Commands;

public sealed record CommandRun(object Settings, PreviewResult? Preview, ExecutionResult Result);

/// <summary>
/// Runs a command on a stand-in document the way the add-in's runner does behind the licence gate:
/// PrepareSettings, the editor's changes, Preview, then Execute (inside one transaction when the
/// command's Availability.ModifiesDocument says so). Each harness opens a copy of
/// Models/&lt;name&gt;.json in a folder of its own, since commands may write beside the model.
/// %APPDATA% points at a temporary folder for the whole test run.
/// </summary>
public sealed class CommandHarness
{
    private static readonly string Root = Path.Combine(Path.GetTempPath(), "GalveTec.Tests-" + Environment.ProcessId);

    static CommandHarness()
    {
        // GetFolderPath gives "" for a folder that does not exist, so the folder is made first.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Root, "appdata")).FullName);
        // The test host may end without ProcessExit, so folders of earlier runs are removed here.
        foreach (var stale in Directory.GetDirectories(Path.GetTempPath(), "GalveTec.Tests-*"))
            if (int.TryParse(Path.GetFileName(stale)[15..], out var id) && !Running(id))
                try { Directory.Delete(stale, true); } catch (IOException) { }
    }

    private static bool Running(int processId)
    {
        try { System.Diagnostics.Process.GetProcessById(processId).Dispose(); return true; }
        catch (ArgumentException) { return false; }
    }

    private CommandHarness(string? model, AppLanguage language)
    {
        Folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Folder);
        Language = language;
        Document? document = null;
        if (model != null)
        {
            var path = Path.Combine(Folder, model + ".json");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Models", model + ".json"), path);
            document = Application.OpenDocumentFile(path);
        }
        UiApplication = new UIApplication(Application, document);
        Context = new RevitCommandContext(UiApplication, NullLogger.Instance, language);
    }

    public static CommandHarness Open(string? model, AppLanguage language = AppLanguage.English) => new(model, language);

    public string Folder { get; }
    public AppLanguage Language { get; }
    public Application Application { get; } = new();
    public UIApplication UiApplication { get; private set; }
    public RevitCommandContext Context { get; private set; }
    public Document Document => Context.Document!;

    public T Get<T>(long id) where T : Element => (T)Document.GetElement(new ElementId(id))!;

    public void Select(params long[] ids) =>
        UiApplication.ActiveUIDocument!.Selection.SetElementIds(ids.Select(id => new ElementId(id)).ToList());

    public CommandRun Run<TSettings>(IGalveTecCommand command, Action<TSettings> edit) => Run(command, s => edit((TSettings)s));

    public CommandRun Run(IGalveTecCommand command, Action<object>? edit = null)
    {
        var settings = command.SettingsType == typeof(EmptySettings)
            ? EmptySettings.Instance
            : Activator.CreateInstance(command.SettingsType)!;
        command.PrepareSettings(Context, settings);
        edit?.Invoke(settings);
        var preview = command.Preview(Context, settings);
        var result = command.Availability.ModifiesDocument
            ? TransactionRunner.RunSingle(Document, command.DisplayName.Get(Language), () => command.Execute(Context, settings),
                command.Availability.SuppressRevitWarnings)
            : command.Execute(Context, settings);
        return new CommandRun(settings, preview, result);
    }

    /// <summary>What each dimension in the document measures (mm, by id): one value, or its segments.</summary>
    public List<string> DimensionValuesMm() => new FilteredElementCollector(Document)
        .OfClass(typeof(Dimension)).Cast<Dimension>().OrderBy(d => d.Id.Value)
        .Select(d => d.Segments.Size == 0 ? Mm(d.Value) : string.Join(" ", d.Segments.Cast<DimensionSegment>().Select(s => Mm(s.Value))))
        .ToList();

    private static string Mm(double? feet) => feet is { } f ? Math.Round(UnitConversion.FeetToMm(f)).ToString() : "?";

    /// <summary>Saves the model and opens it again, as the next Revit session would see it.</summary>
    public Document Reload()
    {
        var path = Document.PathName;
        Document.Save();
        Document.Close(false);
        UiApplication = new UIApplication(Application, Application.OpenDocumentFile(path));
        Context = new RevitCommandContext(UiApplication, NullLogger.Instance, Language);
        return Document;
    }
}

/// <summary>Tests that set GalveTecRuntime's process-wide slots run one after another.</summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class RuntimeCollection
{
    public const string Name = "GalveTecRuntime";
}
