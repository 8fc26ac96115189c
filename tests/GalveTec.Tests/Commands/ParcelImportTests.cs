/*
 * Drives the parcel import command against a model that already holds one property line. GeoJSON
 * files are fed in through a windowless browser set on a static runtime hook. The constructor sets
 * the Revit version and installs that browser before each test, and Dispose clears the hook again.
 * The browser records the start point and existing-line count that each run passes in, and copies
 * queued model files into the folder it is handed. This lets the tests check both what the command
 * sends out and what it writes back into the document.
 */
using Autodesk.Revit.DB;
using GalveTec.Contracts.Localization;
using GalveTec.Contracts.Services;
using GalveTec.Core.Parcel;
using GalveTec.Revit.Adapter.Commands;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Tests.Commands;

/// <summary>
/// xUnit runs the tests of one collection one after another, which is needed because both tests
/// here set the shared static browser hook.
/// </summary>
[Collection(RuntimeCollection.Name)]
public sealed class ParcelImportTests : IDisposable
{
    /// <summary>
    /// The browser looks these names up under the output's Models folder and saves each copy under
    /// the same name.
    /// </summary>
    private const string Parcel5 = "ParcelImport-101-5.json";
    private const string Parcel9 = "ParcelImport-101-9.json";

    /// <summary>
    /// xUnit builds a new instance of this class for each test, so each test gets its own harness
    /// and its own browser.
    /// </summary>
    private readonly CommandHarness _revit = CommandHarness.Open("ParcelImport");
    private readonly FileBrowser _browser = new();

    public ParcelImportTests()
    {
        // Versions before 2027 are refused (see the second test), so 2027 is the default and only
        // the refusal test lowers it.
        _revit.Application.VersionNumber = "2027";
        GalveTecRuntime.ParcelBrowser = _browser;
    }

    /// <summary>
    /// Clears the static hook so a later test cannot reach this instance's browser.
    /// </summary>
    public void Dispose() => GalveTecRuntime.ParcelBrowser = null;

    private static string Model(string file) => Path.Combine(AppContext.BaseDirectory, "Models", file);

    /// <summary>
    /// Collects only placed property lines, not their types, so the count and ids reflect what is
    /// drawn in the model.
    /// </summary>
    private List<PropertyLine> Lines() => new FilteredElementCollector(_revit.Document)
        .OfCategory(BuiltInCategory.OST_SiteProperty).WhereElementIsNotElementType().OfType<PropertyLine>().ToList();

    [Fact]
    public void ImportsTheParcel_AsPropertyLineInSharedCoordinates_StoresItsGeoJson_AndStartsTheNextQueryThere()
    {
        // The expected outline and survey values come from parsing the same file the browser hands
        // over, so they are not hard-coded.
        var plan = ParcelGeoJsonReader.Read(File.ReadAllText(Model(Parcel5))).Plan!;
        // A single queued take: the first run dequeues it, and the second run finds the queue
        // empty and receives no files.
        _browser.Takes.Enqueue([Parcel5]);

        var run = _revit.Run(new ParcelImportCommand());

        Assert.True(run.Result.Success, run.Result.Message.En);
        Assert.Contains(run.Preview!.Rows, r => r.After == "101/5");
        Assert.Contains(run.Preview.Rows, r => r.After == "TUREF / TM30 (EPSG:5254)");
        // The preview warns about the one existing line it replaces, and that same count of 1
        // reaches the browser on the first call.
        Assert.Contains(run.Preview.Warnings!, w => w.Contains("1 property line(s)"));
        Assert.Equal(1, _browser.ExistingLines[0]);
        Assert.True(File.Exists(Path.Combine(_browser.Folder!, Parcel5)));

        // The old line is replaced by the parcel drawn around the internal origin, which becomes the survey point.
        var line = Assert.Single(Lines());
        Assert.NotEqual(4001, line.Id.Value);
        var box = line.get_BoundingBox(null)!;
        // The outline is in millimetres and the box is in Revit's internal feet, so dividing by
        // 304.8 converts it; for example, 3048 mm gives 10 ft, checked to 6 decimals.
        Assert.Equal(plan.Outline.Min(p => p.X) / 304.8, box.Min.X, 6);
        Assert.Equal(plan.Outline.Max(p => p.Y) / 304.8, box.Max.Y, 6);
        var origin = SharedCoordinates.Read(_revit.Document).Origin;
        // The survey values are in metres, and dividing by 0.3048 gives feet; for example, 1000 m
        // gives about 3280.84 ft.
        Assert.Equal(plan.SurveyEastingM / 0.3048, origin.East, 6);
        Assert.Equal(plan.SurveyNorthingM / 0.3048, origin.North, 6);

        var stored = ParcelStorage.Load(_revit.Document)!;
        // The stored GeoJSON is the downloaded file text, unchanged.
        Assert.Equal(File.ReadAllText(Model(Parcel5)), stored.GeoJson);
        Assert.Equal((5254, plan.SurveyEastingM, plan.SurveyNorthingM), (stored.Epsg, stored.SurveyEastingM, stored.SurveyNorthingM));

        // The next run opens the browser at the stored parcel; taking nothing cancels.
        var again = _revit.Run(new ParcelImportCommand());

        // Starts[1] is the second call's start point, taken from the parcel stored by the first
        // run; latitude and longitude are checked to 4 decimals.
        var start = _browser.Starts[1]!;
        Assert.Equal("101/5", start.Label);
        Assert.Equal(41.00009, start.Latitude, 4);
        Assert.Equal(29.00012, start.Longitude, 4);
        Assert.Equal(1, _browser.ExistingLines[1]);
        Assert.Null(again.Preview);
        // With no files returned, the second run has no preview and ends cancelled rather than
        // failed.
        Assert.True(again.Result.IsCancelled);
    }

    [Fact]
    public void Refuses_OnRevitBefore2027_AndParcelsThatAreNotAdjacent_LeavingTheModelAlone()
    {
        _revit.Application.VersionNumber = "2026";
        var old = _revit.Run(new ParcelImportCommand());

        Assert.Contains("requires Revit 2027", old.Result.Message.En);
        // No start was recorded, so the refused run never opened the browser.
        Assert.Empty(_browser.Starts);

        _revit.Application.VersionNumber = "2027";
        // Two parcels in one take trigger the adjacency check.
        _browser.Takes.Enqueue([Parcel5, Parcel9]);
        var run = _revit.Run(new ParcelImportCommand());

        Assert.Null(run.Preview);
        Assert.False(run.Result.Success);
        Assert.Contains("not adjacent", run.Result.Message.En);
        Assert.Contains("101/5 ↔ 101/9", run.Result.Message.En);
        Assert.Equal(4001, Assert.Single(Lines()).Id.Value);
        Assert.Null(ParcelStorage.Load(_revit.Document));
    }

    /// <summary>The add-in's browser without a window: "downloads" the queued GeoJSON files into the folder it is given.</summary>
    private sealed class FileBrowser : IParcelBrowser
    {
        /// <summary>
        /// Each Download call dequeues one entry. When the queue is empty, an empty file list comes
        /// back, which the command treats as a cancel.
        /// </summary>
        public Queue<string[]> Takes { get; } = new();
        public List<ParcelStart?> Starts { get; } = [];
        public List<int> ExistingLines { get; } = [];
        public string? Folder { get; private set; }

        public ParcelDownload Download(string downloadDirectory, nint ownerWindow, AppLanguage language, object? settings,
            ParcelStart? start = null, int existingParcelLines = 0)
        {
            // The folder and the arguments are recorded before any copying, so even a call that
            // copies nothing leaves a trace.
            Folder = downloadDirectory;
            Starts.Add(start);
            ExistingLines.Add(existingParcelLines);
            Directory.CreateDirectory(downloadDirectory);
            var files = Takes.Count > 0 ? Takes.Dequeue() : [];
            var saved = files.Select(file => Path.Combine(downloadDirectory, file)).ToList();
            foreach (var file in files)
                File.Copy(Model(file), Path.Combine(downloadDirectory, file), overwrite: true);
            // The contents are read from the copied files, so the returned text matches what was
            // saved in the download folder.
            return new ParcelDownload(saved.Select(File.ReadAllText).ToList(), null, saved);
        }
    }
}
