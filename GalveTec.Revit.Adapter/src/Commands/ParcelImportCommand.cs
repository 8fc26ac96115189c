/*
 * Brings one or more parcels picked in the parcel browser into the Revit document as a property
 * line, and stores their raw GeoJSON in the project. PrepareSettings resets the per-run fields,
 * asks the browser for GeoJSON, reads each result and merges them when there are several, leaving
 * the outcome in instance fields. Preview and Execute only read those fields, so PrepareSettings
 * must run first in each cycle. Execute places the outline relative to the project's shared
 * coordinates, deletes earlier property lines and captions, then does the optional writes chosen
 * by the settings object, collecting one summary line per outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Geometry;
using GalveTec.Contracts.Localization;
using GalveTec.Contracts.Services;
using GalveTec.Core.Parcel;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;
using ApplicationException = Autodesk.Revit.Exceptions.ApplicationException;

namespace GalveTec.Revit.Adapter.Commands;

/// <summary>
/// Imports a TKGM parcel as the project's boundary.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class ParcelImportCommand : GalveTecExternalCommand
{
    /// <summary>About 1 km, in feet.</summary>
    private const double WarningDistanceFeet = 3280.0;

    /// <summary>Parcels farther than this from the internal origin (about 20 km, in feet) are refused.</summary>
    private const double RefusalDistanceFeet = 65600.0;

    /// <summary>
    /// The parcel to draw: a single read plan or the merged plan. Null means there is nothing to
    /// import, and Execute then either cancels or fails depending on _readFailed.
    /// </summary>
    private ParcelPlan? _plan;
    /// <summary>
    /// Raw GeoJSON saved into the project with the plan: the single download as is, or a
    /// FeatureCollection wrapping every download when parcels were merged.
    /// </summary>
    private string? _geoJson;
    /// <summary>
    /// Separates a failure from a cancel when _plan is null, so Execute can report an error instead
    /// of returning Cancelled.
    /// </summary>
    private bool _readFailed;
    /// <summary>
    /// Number of parcels merged into _plan; zero means a single parcel, and this zero check gates
    /// the merge notes in Preview and the merge row text.
    /// </summary>
    private int _mergedFrom;
    /// <summary>
    /// Shared edges the merger dropped, shown only in the merge summary row.
    /// </summary>
    private int _removedSharedEdges;

    /// <summary>Previously-placed parcel outlines this one replaces; deleted on import.</summary>
    private int _replacedParcelLines;

    /// <summary>Why the merge was refused, when that is why nothing was produced.</summary>
    private ParcelMergeResult? _mergeError;

    /// <summary>
    /// Handed to the parcel browser in PrepareSettings and read by Execute to decide which optional
    /// writes (survey point, parameters, address, site note) run.
    /// </summary>
    private readonly ParcelImportSettings _options = new();

    /// <summary>The property-line API needs Revit 2027; on older builds the command is inert.</summary>
    private bool _unsupported;

    /// <inheritdoc />
    public override string Id => "galvetec.parcel-import";

    /// <inheritdoc />
    public override LocalizedText DisplayName => new(Tr: "Ada/Parsel", En: "Block/Parcel");

    /// <inheritdoc />
    public override LocalizedText Description => new(
        Tr: "TKGM parsel sorgusunu açar; haritadan seçilen parseli sınır olarak projeye çizer.",
        En: "Opens the TKGM parcel query; draws the parcel picked on the map as a property line.");

    /// <inheritdoc />
    public override string TabKey => "galvetec.mimari";

    /// <inheritdoc />
    public override string PanelKey => "mimari.proje";

    /// <inheritdoc />
    public override string? IconKey => "parcel_info";

    /// <inheritdoc />
    public override Type SettingsType => typeof(EmptySettings);

    /// <summary>
    /// Clears any parcel left over from a previous Generate/Cancel cycle, then takes the new one
    /// from the parcel browser the add-in hands in.
    /// </summary>
    public override void PrepareSettings(ICommandContext context, object settings)
    {
        // Every run starts from a clean state so nothing from an earlier Generate/Cancel cycle
        // leaks into Preview or Execute.
        _plan = null;
        _geoJson = null;
        _readFailed = false;
        _mergedFrom = 0;
        _removedSharedEdges = 0;
        _replacedParcelLines = 0;
        _mergeError = null;
        var revit = (IRevitCommandContext)context;
        // A version string that does not parse as an integer counts as unsupported, the same as
        // any version below 2027.
        _unsupported = !int.TryParse(revit.UiApplication.Application.VersionNumber, out var version) || version < 2027;
        // Returning here leaves _plan null and _readFailed false; Execute then fails when the
        // version is unsupported, and cancels when there is no browser or no open document.
        if (_unsupported || GalveTecRuntime.ParcelBrowser is not { } browser || revit.Document is not { } document)
        {
            return;
        }

        // The browser asks before replacing the lines already drawn; an empty result is a cancel.
        _replacedParcelLines = ExistingParcelLines(document).Count;
        // The count of existing lines is passed so the browser can ask before replacing them, and
        // the stored parcel is offered as the starting location.
        var download = browser.Download(DownloadDirectory, revit.UiApplication.MainWindowHandle, context.Language, _options, StartFromProject(revit), _replacedParcelLines);
        var reads = download.Result.Select(ParcelGeoJsonReader.Read).ToList();
        // Only the first invalid read is kept, so with several bad downloads the log names just
        // one of them.
        var failed = reads.FirstOrDefault(read => !read.IsValid);
        _readFailed = download.Failure is not null || failed is not null;
        if (_readFailed)
        {
            // A download failure takes priority in the log text; only without one does the
            // reader's error and detail appear.
            context.LogError("Parsel: " + (download.Failure ?? $"{failed!.Error} — {failed.Detail}"));
            return;
        }

        // Zero results also land here: _plan and _geoJson stay null, which Execute treats as a
        // cancel because _readFailed is false.
        if (reads.Count <= 1)
        {
            _plan = reads.FirstOrDefault()?.Plan;
            _geoJson = download.Result.FirstOrDefault();
            return;
        }

        // Several parcels: merged into one; the raw GeoJSON of each is kept side by side.
        var merge = ParcelMerger.Merge(reads.Select(read => read.Plan!).ToList());
        // A refused merge is kept for its reason and flagged as a failure, so Execute reports why
        // instead of cancelling.
        if (!merge.IsValid)
        {
            _mergeError = merge;
            _readFailed = true;
            return;
        }

        _plan = merge.Plan;
        // Each downloaded string goes verbatim into the features array; with two downloads A and B
        // the result is {"type":"FeatureCollection","features":[A,B]}.
        _geoJson = $"{{\"type\":\"FeatureCollection\",\"features\":[{string.Join(",", download.Result)}]}}";
        _mergedFrom = reads.Count;
        _removedSharedEdges = merge.RemovedSharedEdges;
    }

    /// <summary>Where the parcel browser saves the taken parcels and the site's downloads.</summary>
    private static string DownloadDirectory => System.IO.Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GalveTec", "parsel");

    /// <inheritdoc />
    public override PreviewResult? Preview(ICommandContext context, object settings)
    {
        // No plan means no preview at all, which covers cancel, failure and unsupported versions.
        var plan = _plan;
        if (plan is null)
        {
            return null;
        }

        // Rows show each attribute through Row, which replaces an empty value with a dash.
        var attributes = plan.Attributes;
        var rows = new List<PreviewRow>
        {
            Row(context, "İl / İlçe", "Province / District", $"{attributes.Il} / {attributes.Ilce}"),
            Row(context, "Mahalle", "Neighbourhood", attributes.Mahalle),
            Row(context, "Ada / Parsel", "Block / Parcel", attributes.AdaParsel),
            Row(context, "Nitelik", "Nature", attributes.Nitelik),
            Row(context, "Mevkii", "Locality", attributes.Mevkii),
            Row(context, "Pafta", "Sheet", attributes.Pafta),
            Row(context, "Tevhit", "Merge", MergeSummary(context)),
            Row(context, "Köşe sayısı", "Corner count", plan.Outline.Count.ToString()),
            Row(context, "Hesaplanan alan", "Computed area", $"{plan.ProjectedAreaM2:N2} m²"),
            Row(context, "Tapudaki alan", "Title deed area", attributes.DeclaredAreaM2 is { } d ? $"{d:N2} m²" : "—"),
            Row(context, "Koordinat sistemi", "Coordinate system", $"TUREF / TM{plan.CentralMeridian} (EPSG:{plan.Epsg})"),
            Row(context, "Survey Point", "Survey Point", $"D {plan.SurveyEastingM:N2} m · K {plan.SurveyNorthingM:N2} m"),
        };

        var notes = new List<string>();
        // The note appears only when the gap exceeds 5% of the computed area: computed 1000 m² and
        // deed 1060 m² give 60 > 50, so a note; deed 1040 m² gives 40, so no note.
        if (attributes.DeclaredAreaM2 is { } declared && Math.Abs(declared - plan.ProjectedAreaM2) is var difference && difference > plan.ProjectedAreaM2 * 0.05)
        {
            notes.Add(L(
                context,
                $"Hesaplanan alan tapudakinden {difference:N2} m² farklı. "
                + "Site koordinatları yuvarladığı için küçük fark normaldir; büyük fark yanlış parsel işareti olabilir.",
                $"The computed area differs from the title deed by {difference:N2} m². "
                + "A small difference is normal because the site rounds coordinates; a large one may mean the wrong parcel."));
        }

        // Both merge notes depend only on _mergedFrom being non-zero; a single parcel gets
        // neither.
        if (_mergedFrom > 0)
        {
            notes.Add(L(
                context,
                "Bitişiklik yalnız tapu sınırlarına göre denetlendi; imar planındaki ya da tapuya işlenmemiş yollar bu veride yoktur. "
                + "İmar durumuyla doğrulayın.",
                "Adjacency was checked against title-deed boundaries only; zoning-plan or unregistered roads are not in this data. "
                + "Verify against the zoning certificate."));
        }

        if (_mergedFrom > 0)
        {
            notes.Add(L(
                context,
                "Bu bir tevhit TASARISIDIR, yasal birleştirme değildir. Tapuda tevhit yapılana kadar ada/parsel numarası üretilmez; "
                + "girdilerin numaraları yan yana yazılır. Sınır, TKGM'nin ~1 m'ye yuvarladığı koordinatlardan kurulur.",
                "This is a PROPOSED merge, not a legal one. No new block/parcel number is invented; the source numbers are "
                + "listed together. The boundary comes from TKGM coordinates rounded to about a metre."));
        }

        // The count is the number of property lines found in PrepareSettings, and all of them will
        // be deleted.
        if (_replacedParcelLines > 0)
        {
            notes.Add(L(
                context,
                $"Projedeki {_replacedParcelLines} parsel sınırı ve parsel künyesi silinip yerine bu parsel çizilecek.",
                $"The project's {_replacedParcelLines} property line(s) and parcel caption will be deleted and replaced by this parcel."));
        }

        // Any parcel record already in the project is overwritten by Save in Execute, so the
        // preview warns with its stored UTC timestamp.
        var previous = ParcelStorage.Load(((IRevitCommandContext)context).Document);
        if (previous is not null)
        {
            notes.Add(L(
                context,
                $"Bu projede zaten bir parsel kaydı var ({previous.QueriedAtUtc} UTC). Üzerine yazılacak.",
                $"This project already holds a parcel record ({previous.QueriedAtUtc} UTC). It will be replaced."));
        }

        // A null notes list is passed when there is nothing to warn about, rather than an empty
        // one.
        return new PreviewResult(
            DisplayName,
            rows,
            notes.Count > 0 ? notes : null);
    }

    /// <inheritdoc />
    public override ExecutionResult Execute(ICommandContext context, object settings)
    {
        var options = _options;
        var document = ((IRevitCommandContext)context).Document;

        // The version check comes before the plan check so an unsupported Revit always gets this
        // explanation and not a cancel.
        if (_unsupported)
        {
            return ExecutionResult.Fail(new LocalizedText(
                Tr: "Parsel Al, Revit 2027 ister: parsel sınırını (Property Line) koddan oluşturan API bu Revit sürümünde yok.",
                En: "Import Parcel requires Revit 2027: the API that creates property lines is not available in this Revit version."));
        }

        var plan = _plan;
        var geoJson = _geoJson;

        // With no plan, a cancel and a failure are told apart only by _readFailed, and a stored
        // merge error gives a more specific message than the generic read failure.
        if (plan is null || geoJson is null)
        {
            if (!_readFailed)
            {
                return ExecutionResult.Cancelled;
            }

            var merge = _mergeError;
            return merge is not null
                ? ExecutionResult.Fail(MergeFailureText(merge))
                : ExecutionResult.Fail(new LocalizedText(
                    Tr: "Parsel alınamadı — veri okunamadı. Ayrıntı günlükte.",
                    En: "The parcel could not be imported — the data could not be read. Details in the log."));
        }

        // The fields are cleared once used, so a second Execute without a fresh PrepareSettings
        // cancels instead of drawing the same parcel again.
        _plan = null;
        _geoJson = null;

        // Survey coordinates are in metres; they go to millimetres and then to feet, so an easting
        // of 500000 m becomes 500,000,000 mm, about 1,640,420 ft.
        var centreEasting = UnitConversion.MmToFeet(plan.SurveyEastingM * 1000.0);
        var centreNorthing = UnitConversion.MmToFeet(plan.SurveyNorthingM * 1000.0);

        var coordinates = SharedCoordinates.Read(document);
        var established = false;
        XYZ centre;
        // With shared coordinates in place, the survey point is mapped into internal coordinates
        // and the outline is drawn around that point.
        if (coordinates.IsEstablished)
        {
            var internalCentre = coordinates.ToInternal(centreEasting, centreNorthing);
            if (internalCentre is null)
            {
                return ExecutionResult.Fail(new LocalizedText(
                    Tr: "Projenin paylaşılan koordinat dönüşümü çözülemedi.",
                    En: "The project's shared coordinate transform could not be resolved."));
            }

            // Distance from the project's internal origin; past the limit the import is refused.
            var distanceFeet = Math.Sqrt((internalCentre.X * internalCentre.X) + (internalCentre.Y * internalCentre.Y));
            // Feet to millimetres, then divided by 1e6 for kilometres: an internal centre at
            // (3000, 4000) ft is 5000 ft away, 1,524,000 mm, shown as 1.5 km.
            var distanceKm = UnitConversion.FeetToMm(distanceFeet) / 1e6;
            // Only the refusal limit is checked, about 20 km; anything closer is placed without a
            // warning.
            if (distanceFeet > RefusalDistanceFeet)
            {
                return ExecutionResult.Fail(new LocalizedText(
                    Tr: $"Parsel, projenin iç orijininden {distanceKm:N1} km uzağa düşüyor. "
                        + "Revit bu uzaklıkta geometriyi güvenilir kuramaz. "
                        + "Önce projenin paylaşılan koordinatını parsele yakın bir noktaya taşıyın.",
                    En: $"The parcel would land {distanceKm:N1} km from the project's internal origin. "
                        + "Revit cannot build reliable geometry at that distance. "
                        + "Move the project's shared coordinates near the parcel first."));
            }

            centre = internalCentre;
        }
        else
        {
            // No shared coordinates: place the parcel around the internal origin.
            centre = XYZ.Zero;
            // Without shared coordinates, the survey point is moved only when the settings ask for
            // it; otherwise the parcel sits at the internal origin with no real-world link.
            if (options.WriteSharedCoordinates)
            {
                SharedCoordinates.SetOrigin(document, centreEasting, centreNorthing);
                established = true;
            }
        }

        // Old lines must go before the new one is created, because DeleteOldParcel collects every
        // property line in the document and would otherwise remove the new one too.
        var deleted = _replacedParcelLines > 0 ? DeleteOldParcel(document) : (Lines: 0, Captions: 0);
        PropertyLine.Create(document, BuildLoop(plan.Outline, centre));
        // The timestamp is UTC in an invariant "yyyy-MM-dd HH:mm" format; Preview later shows it
        // with a UTC label.
        ParcelStorage.Save(document, new StoredParcel(geoJson, DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture), plan.Epsg, plan.SurveyEastingM, plan.SurveyNorthingM));

        var areaSquareMetres = plan.ProjectedAreaM2;
        var changed = new List<string>
        {
            L(context, $"Parsel sınırı oluşturuldu ({plan.Outline.Count} köşe, {areaSquareMetres:N2} m²).", $"Property line created ({plan.Outline.Count} corners, {areaSquareMetres:N2} m²)."),
            L(context, "Ham GeoJSON proje dosyasına kaydedildi.", "Raw GeoJSON stored in the project file."),
        };

        if (deleted.Lines > 0 || deleted.Captions > 0)
        {
            // Inserted at the front so the deletion reads first in the run summary, ahead of the
            // creation line.
            changed.Insert(0, L(
                context,
                $"Eski parsel silindi: {deleted.Lines} sınır, {deleted.Captions} künye.",
                $"Old parcel deleted: {deleted.Lines} property line(s), {deleted.Captions} caption(s)."));
        }

        // Reported only when this run moved the survey point, not when shared coordinates were
        // already in place.
        if (established)
        {
            changed.Add(L(context, $"Survey Point gerçek koordinata oturtuldu (EPSG:{plan.Epsg}).", $"Survey Point set to the real coordinate (EPSG:{plan.Epsg})."));
        }

        if (options.WriteProjectParameters)
        {
            WriteParameters(context, document, plan, changed);
        }

        // The address line is added only when TryWriteAddress both found a writable parameter and
        // the write succeeded.
        if (options.WriteProjectAddress && TryWriteAddress(document, plan.Attributes, options.Overwrite))
        {
            changed.Add(L(context, "Proje Bilgisi → Adres dolduruldu.", "Project Information → Address filled."));
        }

        if (options.WriteSiteNote)
        {
            PlaceSiteNote(context, document, plan, centre, areaSquareMetres, changed);
        }

        return ExecutionResult.Ok(
            new LocalizedText(
                Tr: $"{plan.Attributes.AdaParsel} parseli alındı — {plan.ProjectedAreaM2:N2} m².",
                En: $"Parcel {plan.Attributes.AdaParsel} imported — {plan.ProjectedAreaM2:N2} m²."),
            changed: changed);
    }

    /// <summary>
    /// Writes the parcel attributes into project parameters and appends a summary line for what was
    /// written and what was skipped. A Revit application exception is caught, logged and reported,
    /// so the import itself still succeeds.
    /// </summary>
    private static void WriteParameters(
        ICommandContext context,
        Document document,
        ParcelPlan plan,
        List<string> changed)
    {
        var attributes = plan.Attributes;
        // Area prefers the title deed value and falls back to the computed area. The query date
        // uses local time as dd.MM.yyyy, unlike the UTC stamp kept with the stored parcel.
        var values = new Dictionary<ParcelParameter, string>
        {
            [ParcelParameters.Il] = attributes.Il,
            [ParcelParameters.Ilce] = attributes.Ilce,
            [ParcelParameters.Mahalle] = attributes.Mahalle,
            [ParcelParameters.Mevkii] = attributes.Mevkii,
            [ParcelParameters.Ada] = attributes.Ada,
            [ParcelParameters.Parsel] = attributes.Parsel,
            [ParcelParameters.Pafta] = attributes.Pafta,
            [ParcelParameters.Nitelik] = attributes.Nitelik,
            [ParcelParameters.Alan] = attributes.DeclaredAreaM2 is { } declared
                ? $"{declared:N2} m²"
                : $"{plan.ProjectedAreaM2:N2} m²",
            [ParcelParameters.Koordinat] = $"TUREF / TM{plan.CentralMeridian} (EPSG:{plan.Epsg})",
            [ParcelParameters.SorguTarihi] = DateTime.Now.ToString("dd.MM.yyyy"),
        };

        try
        {
            var report = Services.ParcelParameters.Write(
                document,
                ((IRevitCommandContext)context).UiApplication.Application,
                values);

            if (report.Written.Count > 0)
            {
                changed.Add(L(context, $"Proje Bilgileri'ne {report.Written.Count} alan yazıldı: {string.Join(", ", report.Written)}.", $"{report.Written.Count} fields written to Project Information: {string.Join(", ", report.Written)}."));
            }

            // Skipped fields are both logged and listed in the summary, so the user sees which
            // names could not be filled.
            if (report.Skipped.Count > 0)
            {
                context.LogInfo("Parsel: yazılamayan proje parametreleri: " + string.Join(", ", report.Skipped));
                changed.Add(L(
                    context,
                    "Yazılamayan alanlar (salt okunur ya da ad çakışması): "
                        + string.Join(", ", report.Skipped) + ".",
                    "Fields that could not be written (read-only or name clash): "
                        + string.Join(", ", report.Skipped) + "."));
            }
        }
        catch (ApplicationException error)
        {
            context.LogError("Parsel: proje parametreleri yazılamadı.", error);
            changed.Add(L(context, "Proje Bilgileri alanları yazılamadı; ayrıntı günlükte.", "Project Information fields could not be written; see the log."));
        }
    }

    /// <summary>
    /// Builds a multi-line caption from the non-empty attributes and asks SitePlanNote to place it
    /// in a view near the parcel outline. Reports placement, no suitable view, or a caught Revit
    /// exception as summary lines.
    /// </summary>
    private static void PlaceSiteNote(
        ICommandContext context,
        Document document,
        ParcelPlan plan,
        XYZ centre,
        double area,
        List<string> changed)
    {
        var attributes = plan.Attributes;
        var parts = new List<string>();
        // Empty attributes are left out, but the area and the TUREF line are always added;
        // DeleteOldParcel finds old captions by the "Ada/Parsel:" and "TUREF / TM" texts, so a
        // caption without a block/parcel number is not matched later.
        if (attributes.Mahalle.Length > 0)
        {
            parts.Add(attributes.Mahalle + " Mahallesi");
        }

        if (attributes.Mevkii.Length > 0)
        {
            parts.Add(attributes.Mevkii + " Mevkii");
        }

        if (attributes.AdaParsel.Length > 0)
        {
            parts.Add("Ada/Parsel: " + attributes.AdaParsel);
        }

        if (attributes.Pafta.Length > 0)
        {
            parts.Add("Pafta: " + attributes.Pafta);
        }

        if (attributes.Nitelik.Length > 0)
        {
            parts.Add("Nitelik: " + attributes.Nitelik);
        }

        parts.Add(attributes.DeclaredAreaM2 is { } declared
            ? $"Alan: {declared:N2} m² (tapu)"
            : $"Alan: {area:N2} m²");
        parts.Add($"TUREF / TM{plan.CentralMeridian}");

        try
        {
            // The active view may be null; SitePlanNote receives it as is and reports the view it
            // actually used.
            var view = ((IRevitCommandContext)context).UiDocument?.ActiveView;
            var placement = SitePlanNote.Place(
                document,
                view,
                plan.Outline.Select(p => Internal(p, centre)).ToList(),
                string.Join("\n", parts));

            // Success needs both a note and the view it went into; anything else counts as no site
            // plan found.
            if (placement.Note is not null && placement.View is { } placedView)
            {
                changed.Add(L(context, $"Parsel künyesi '{placedView.Name}' görünümüne yazıldı.", $"Parcel caption written to the '{placedView.Name}' view."));
            }
            else
            {
                changed.Add(L(
                    context,
                    "Vaziyet planı bulunamadı; künye yazılmadı. "
                        + "Adında 'Vaziyet' ya da 'Site' geçen bir plan görünümü açın.",
                    "No site plan found; the caption was not written. Open a plan view named 'Site' or 'Vaziyet'."));
            }
        }
        catch (ApplicationException error)
        {
            // A failed caption is logged and reported instead of failing the import.
            context.LogError("Parsel: vaziyet planı künyesi yazılamadı.", error);
            changed.Add(L(context, "Vaziyet planı künyesi yazılamadı; ayrıntı günlükte.", "The site plan caption could not be written; see the log."));
        }
    }

    /// <summary>
    /// Outline points are treated as millimetre offsets from the centre, converted to feet and
    /// added to it, keeping the centre's Z.
    /// </summary>
    private static XYZ Internal(Point2D point, XYZ centre) => new(
        centre.X + UnitConversion.MmToFeet(point.X),
        centre.Y + UnitConversion.MmToFeet(point.Y),
        centre.Z);

    /// <summary>
    /// The parcel already stored in the project, as a start for the next query.
    /// If the stored data cannot be read, there is no start.
    /// </summary>
    private static ParcelStart? StartFromProject(IRevitCommandContext context)
    {
        // Any failure along the way yields null, and the browser then starts without a stored
        // location.
        var document = context.Document;
        if (document is null)
        {
            return null;
        }

        // The parcel's own number comes back out of the stored GeoJSON.
        StoredParcel? stored;
        try
        {
            // A Revit exception while loading the stored record is treated as having no start, not
            // as an error.
            stored = ParcelStorage.Load(document);
        }
        catch (ApplicationException)
        {
            return null;
        }

        // The stored survey coordinates and EPSG code are turned into latitude and longitude; no
        // result means no start.
        if (stored is null
            || ParcelQueryLink.Locate(stored.SurveyEastingM, stored.SurveyNorthingM, stored.Epsg) is not { } where)
        {
            return null;
        }

        var read = ParcelGeoJsonReader.Read(stored.GeoJson);
        // The label comes from the stored GeoJSON's block/parcel number, falling back to a fixed
        // Turkish label when the data cannot be read or has no number.
        var number = read is { IsValid: true, Plan: not null } && read.Plan.Attributes.AdaParsel.Length > 0
            ? read.Plan.Attributes.AdaParsel
            : "kayıtlı parsel";
        return new ParcelStart(where.Latitude, where.Longitude, Label: number);
    }

    /// <summary>
    /// Squares the metres-per-foot factor, about 0.3048, so 100 ft² gives about 9.29 m².
    /// </summary>
    private static double SquareFeetToSquareMetres(double squareFeet)
    {
        var metersPerFoot = UnitConversion.FeetToMm(1.0) / 1000.0;
        return squareFeet * metersPerFoot * metersPerFoot;
    }

    private static CurveLoop BuildLoop(IReadOnlyList<Point2D> outline, XYZ centre)
    {
        // Same point transform as Internal, giving Revit points in feet around the centre.
        var points = outline.Select(p => new XYZ(
            centre.X + UnitConversion.MmToFeet(p.X),
            centre.Y + UnitConversion.MmToFeet(p.Y),
            centre.Z)).ToList();

        var loop = new CurveLoop();
        // The modulo joins the last point back to the first: with 4 corners, i = 3 connects
        // points[3] to points[0], closing the loop without repeating a corner.
        for (var i = 0; i < points.Count; i++)
        {
            loop.Append(Line.CreateBound(points[i], points[(i + 1) % points.Count]));
        }

        return loop;
    }

    /// <summary>
    /// Fills the Project Information address from the parcel attributes and returns whether it was
    /// written. A missing or read-only parameter returns false, and so does a non-blank address
    /// unless overwrite is set.
    /// </summary>
    private static bool TryWriteAddress(Document document, ParcelAttributes attributes, bool overwrite)
    {
        var information = document.ProjectInformation;
        var address = information?.get_Parameter(BuiltInParameter.PROJECT_ADDRESS);
        if (address is null || address.IsReadOnly)
        {
            return false;
        }

        if (!overwrite && !string.IsNullOrWhiteSpace(address.AsString()))
        {
            return false;
        }

        // Empty parts are dropped before joining: with no locality, neighbourhood X, block/parcel
        // 12/3, district Y and province Z the address becomes "X Mah. / 12/3 (ada/parsel) / Y /
        // Z".
        var parts = new[]
        {
            attributes.Mevkii,
            attributes.Mahalle.Length > 0 ? attributes.Mahalle + " Mah." : "",
            attributes.AdaParsel.Length > 0 ? attributes.AdaParsel + " (ada/parsel)" : "",
            attributes.Ilce,
            attributes.Il,
        }.Where(part => part.Length > 0);

        // The result is whatever Set reports, so a rejected value also counts as not written.
        return address.Set(string.Join(" / ", parts));
    }

    /// <summary>
    /// All property lines in the document, taken as the previous parcel's outline.
    /// </summary>
    private static List<PropertyLine> ExistingParcelLines(Document document)
        => new FilteredElementCollector(document)
            .OfCategory(BuiltInCategory.OST_SiteProperty)
            .WhereElementIsNotElementType()
            .OfType<PropertyLine>()
            .ToList();

    /// <summary>Removes the previous parcel's lines and captions before the new one is drawn.
    /// Returns how many went, for the run summary.</summary>
    private static (int Lines, int Captions) DeleteOldParcel(Document document)
    {
        // Every property line counts as part of the old parcel, matching the count shown in the
        // preview.
        var lineIds = ExistingParcelLines(document).Select(line => line.Id).ToList();

        // Captions are found by content, not by stored ids: only text notes holding both markers
        // that PlaceSiteNote writes are removed.
        var captionIds = new FilteredElementCollector(document)
            .OfClass(typeof(TextNote))
            .OfType<TextNote>()
            .Where(note => note.Text.Contains("Ada/Parsel:", StringComparison.Ordinal)
                           && note.Text.Contains("TUREF / TM", StringComparison.Ordinal))
            .Select(note => note.Id)
            .ToList();

        // Delete is called once for lines and captions together, and skipped entirely when there
        // is nothing to remove.
        if (lineIds.Count + captionIds.Count > 0)
        {
            document.Delete(lineIds.Concat(captionIds).ToList());
        }

        return (lineIds.Count, captionIds.Count);
    }

    /// <summary>
    /// Turns each merge refusal into a bilingual message; for non-adjacent parcels every gap is
    /// listed as "first ↔ second distance m" and joined with "; ". Any other error kind falls back
    /// to a generic message pointing to the log.
    /// </summary>
    private static LocalizedText MergeFailureText(ParcelMergeResult merge) => merge.Error switch
    {
        ParcelMergeError.DifferentZones => new LocalizedText(
            Tr: $"Parseller farklı koordinat dilimlerinde ({merge.Detail}); birlikte alınamaz.",
            En: $"The parcels are in different coordinate zones ({merge.Detail}); they cannot be combined."),

        ParcelMergeError.NotAdjacent => new LocalizedText(
            Tr: $"Seçilen parseller bitişik değil; tevhit yalnız ortak sınırı olan parsellerle yapılır. "
                + $"Aradaki boşluklar: {string.Join("; ", merge.Gaps.Select(g => $"{g.First} ↔ {g.Second} {g.DistanceM:N2} m"))}.",
            En: $"The selected parcels are not adjacent; only parcels sharing a boundary can be merged. "
                + $"Gaps: {string.Join("; ", merge.Gaps.Select(g => $"{g.First} ↔ {g.Second} {g.DistanceM:N2} m"))}."),

        ParcelMergeError.BoundariesDoNotMatch => new LocalizedText(
            Tr: "Parseller bitişik ama ortak sınırları tam örtüşmüyor; bozuk bir sınır çizmemek için tevhit yapılmadı.",
            En: "The parcels are adjacent but their shared boundaries do not line up; not merged to avoid a broken boundary."),

        _ => new LocalizedText(
            Tr: "Parseller birleştirilemedi. Ayrıntı günlükte.",
            En: "The parcels could not be merged. Details in the log."),
    };

    /// <summary>
    /// Feeds the merge row of the preview; zero merged parcels reads as a single parcel.
    /// </summary>
    private string MergeSummary(ICommandContext context)
        => _mergedFrom == 0
            ? L(context, "Yok — tek parsel", "None — single parcel")
            : L(
                context,
                $"{_mergedFrom} parsel tek sınırda birleşti ({_removedSharedEdges} ortak kenar atıldı)",
                $"{_mergedFrom} parcels merged into one boundary ({_removedSharedEdges} shared edges removed)");

    /// <summary>
    /// The middle column is always empty, and an empty value is shown as a dash so no row looks
    /// blank.
    /// </summary>
    private static PreviewRow Row(ICommandContext context, string tr, string en, string value)
        => new(L(context, tr, en), string.Empty, value.Length > 0 ? value : "—");

    /// <summary>
    /// Turkish text only when the context language is Turkish; every other language gets English.
    /// </summary>
    private static string L(ICommandContext context, string tr, string en)
        => context.Language == AppLanguage.Turkish ? tr : en;
}
