/*
 * Places up to three kinds of Revit dimension rows for each grid group in the active plan view: an
 * opening row along the facade, a chain across the grids and an overall dimension. Preview builds
 * a plan from the view's straight grids through GridDimensionPlanner and caches it. BuildPlan also
 * fills the grid lookup, dimension elevation and building geometry that Execute later reads, so
 * BuildPlan must run before any dimension is created. For each group, Execute resolves the grid
 * references and gathers facade references from walls, columns, openings and cross walls. It then
 * creates the rows and tags every kept dimension in extensible storage, so that later runs can
 * find and replace it. Earlier tagged dimensions are deleted only after every new row was created
 * without error.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Geometry;
using GalveTec.Contracts.Localization;
using GalveTec.Core.GridDimensioning;
using GalveTec.Core.GridNaming;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Revit.Adapter.Commands;

[Transaction(TransactionMode.Manual)]
public sealed partial class GridDimensionCommand : GalveTecExternalCommand
{
    /// <summary>
    /// Plan computed by Preview and consumed once by Execute. Execute resets it to null, so a later
    /// run without a preview builds a fresh plan.
    /// </summary>
    private GridDimensionPlan? _plan;
    /// <summary>
    /// Maps the element-id key used inside the plan back to its Grid. BuildPlan fills it and
    /// Execute reads it, so BuildPlan must have run first.
    /// </summary>
    private Dictionary<string, Grid>? _gridsByKey;
    /// <summary>
    /// Elevation in feet of the active plan view's generating level, or 0 when there is none.
    /// ToModelLine puts every dimension line at this height.
    /// </summary>
    private double _zFeet;
    /// <summary>
    /// Number of tagged dimensions already in the view when the plan was last built. Only Preview
    /// reports it.
    /// </summary>
    private int _previousDimensionCount;
    /// <summary>
    /// Building geometry gathered in BuildPlan. It supplies the plan bounds and the overall
    /// references when the total is measured to the building envelope.
    /// </summary>
    private BuildingDimensionGeometry? _building;

    /// <summary>
    /// Second command id accepted by FindGalveTecDimensions. Dimensions tagged with it are counted
    /// and replaced just like those tagged with Id.
    /// </summary>
    private const string LegacyCommandId = "weldator.grid-dimensions";

    public override string Id => "galvetec.grid-dimensions";
    public override LocalizedText DisplayName => new("Aks Ölçülendirme", "Grid Dimensions");
    public override LocalizedText Description => new(
        "Detay + aks aralık + toplam ölçü sıralarını plan görünümüne otomatik yerleştirir.",
        "Places detail + grid interval + overall dimension rows automatically in the plan view.");
    public override string TabKey => "galvetec.mimari";
    public override string PanelKey => "mimari.olculendirme";
    public override string IconKey => "grid_dimensions";
    public override Type SettingsType => typeof(GridDimensionSettings);

    public override CommandAvailability Availability =>
        new(true, false, ViewKind.PlanLike, true, false);

    /// <summary>
    /// Fills the settings' list of dimension type names offered to the user. With no open document
    /// the list is left untouched.
    /// </summary>
    public override void PrepareSettings(ICommandContext context, object settings)
    {
        var typed = (GridDimensionSettings)settings;
        var document = ((IRevitCommandContext)context).Document;
        if (document is null)
        {
            return;
        }

        // Only linear styles are offered because every row is a straight linear dimension. Blank
        // names are dropped. Distinct is case-sensitive, so "Arrow" and "arrow" stay as two
        // entries, which the culture-aware, case-insensitive sort then places next to each other.
        typed.AvailableDimensionTypes =
        [
            .. new FilteredElementCollector(document)
                .OfClass(typeof(DimensionType))
                .Cast<DimensionType>()
                .Where(dt => dt.StyleType is DimensionStyleType.Linear or DimensionStyleType.LinearFixed)
                .Select(dt => dt.Name)
                .Where(n => !string.IsNullOrWhiteSpace(n))
                .Distinct()
                .OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase)
        ];
    }

    /// <summary>
    /// Builds the plan, caches it for Execute and turns each group into one preview row. A row
    /// shows the group label with its grid count, which rows will be made, and the intervals in
    /// centimetres followed by the outer total.
    /// </summary>
    public override PreviewResult Preview(ICommandContext context, object settings)
    {
        var settingsTyped = (GridDimensionSettings)settings;
        var warnings = new List<string>();
        // Besides the plan, this call refreshes the grid map, elevation, building geometry and
        // previous-dimension count used below and by Execute.
        _plan = BuildPlan((IRevitCommandContext)context, settingsTyped, warnings);

        // Intervals of 3000 and 4500 mm with a total of 7500 mm read "300 · 450  (Outer bounds:
        // 750 cm)".
        var rows = _plan.Groups.Select(g => new PreviewRow(
            $"{GroupLabel(context, g.Orientation, g.Side)} ({g.GridKeys.Count})",
            RowSummary(context, g),
            string.Join(" · ", g.IntervalsMm.Select(FormatCm)) +
                $"  ({L(context, "Dış sınır", "Outer bounds")}: {FormatCm(g.TotalMm)} cm)")).ToList();

        // An invalid plan still produces its rows; the planner's error is shown as a warning
        // rather than stopping the preview.
        if (!_plan.IsValid)
        {
            warnings.Add(ErrorMessage(_plan.Error).Get(context.Language));
        }

        // Skipped groups carry no side, so GroupLabel gets null and prints the orientation alone.
        foreach (var skipped in _plan.SkippedGroups)
        {
            warnings.Add(L(context, $"{GroupLabel(context, skipped, null)}: ölçü için en az 2 aks gerekir, atlandı.",
                $"{GroupLabel(context, skipped, null)}: at least 2 grids are required, skipped."));
        }

        // The wording depends on ReplaceExisting: with it, the tagged dimensions will be deleted;
        // without it, the new rows are added beside them.
        if (_previousDimensionCount > 0)
        {
            warnings.Add(settingsTyped.ReplaceExisting
                ? L(context, $"Bu görünümdeki {_previousDimensionCount} önceki GalveTec aks ölçüsü silinip yeniden oluşturulacak.",
                    $"{_previousDimensionCount} previous GalveTec grid dimensions in this view will be replaced.")
                : L(context, $"Bu görünümde {_previousDimensionCount} önceki GalveTec aks ölçüsü var; silme kapalı olduğundan üst üste binebilir.",
                    $"This view has {_previousDimensionCount} previous GalveTec grid dimensions; replacement is off, so they may overlap."));
        }

        // Warnings are passed as null rather than as an empty list when there are none.
        return new PreviewResult(DisplayName, rows, warnings.Count > 0 ? warnings : null);
    }

    /// <summary>
    /// Creates the chain, overall and opening rows of each planned group, each inside its own
    /// exception handling so that one failing row only adds an error. Success messages collected in
    /// warnings double as the count of created rows in the final summary.
    /// </summary>
    public override ExecutionResult Execute(ICommandContext context, object settings)
    {
        var revit = (IRevitCommandContext)context;
        var settingsTyped = (GridDimensionSettings)settings;
        // Reuses the previewed plan when there is one. Otherwise BuildPlan runs here, and it also
        // sets _gridsByKey, _zFeet and _building for the code below.
        var plan = _plan ?? BuildPlan(revit, settingsTyped, new List<string>());
        // Clearing the cache means a preview's plan is used by at most one execution.
        _plan = null;

        if (!plan.IsValid)
        {
            return ExecutionResult.Fail(ErrorMessage(plan.Error));
        }

        var document = revit.Document;
        var view = document.ActiveView;
        // Non-null because BuildPlan has run, either during Preview or on the plan line above.
        var gridsByKey = _gridsByKey!;
        // Null when no name is set or no type matches exactly. CreateDimension then falls back to
        // the document's default type.
        var dimensionType = ResolveDimensionType(document, settingsTyped.DimensionTypeName);

        // Core wall faces are computed only in Core mode and only when a detail or total row is
        // wanted. The grid chain never uses them.
        WallCoreFaces? coreFaces = null;
        if (settingsTyped.DetailWallReference == WallReferenceKind.Core && (settingsTyped.IncludeDetail || settingsTyped.IncludeTotal))
        {
            coreFaces = new WallCoreFaces(document, view);
        }

        var deleted = 0;
        // Tagged dimensions are collected before anything is created, so the new dimensions, which
        // get the same tag, never land in this list.
        var previous = settingsTyped.ReplaceExisting
            ? FindGalveTecDimensions(document, view)
            : new List<ElementId>();
        var warnings = new List<string>();
        var errors = new List<string>();

        foreach (var group in plan.Groups)
        {
            var label = GroupLabel(context, group.Orientation, group.Side);

            // References follow the group's key order. A grid without a reference is reported and
            // left out, so the chain may have fewer points than the group has grids.
            var gridReferences = new List<(string Key, Reference Reference)>();
            foreach (var key in group.GridKeys)
            {
                var grid = gridsByKey[key];
                var gridRef = FindGridReference(grid, view, context);
                if (gridRef is null)
                {
                    errors.Add(L(context, $"{label}: '{grid.Name}' aksının referansı alınamadı.",
                        $"{label}: could not obtain a reference for grid '{grid.Name}'."));
                    continue;
                }

                gridReferences.Add((key, gridRef));
            }

            var trace = new List<string>();
            // Facade references come back sorted along the measure axis, with entries within 10 mm
            // of each other merged. Problems are appended to errors, and decisions are appended to
            // trace for the log line below.
            var facade = CollectFacadeReferences(group.Orientation, group.Side, document, view, settingsTyped, coreFaces, trace, errors);
            context.LogInfo($"{Id}: {label} → cephe referansı {facade.Count}: " +
                string.Join(" ", facade.Select(f => $"{f.Kind}@{FormatCm(f.AlongMm)}")) + " || " + string.Join(" ", trace));

            // A chain needs two references. If one reference is missing in a two-grid group, both
            // the chain and the grid-to-grid total are lost.
            var canChain = gridReferences.Count >= 2;
            // The error is reported only when the plan actually asked for a chain row.
            if (!canChain && group.ChainLine is not null)
            {
                errors.Add(L(context, $"{label}: yeterli aks referansı yok, aks/toplam sıraları atlandı.",
                    $"{label}: not enough grid references, chain/overall rows skipped."));
            }

            try
            {
                if (canChain && group.ChainLine is { } chainLine)
                {
                    var refs = new ReferenceArray();
                    foreach (var gridReference in gridReferences)
                    {
                        refs.Append(gridReference.Reference);
                    }

                    // The plan's line is in millimetres. ToModelLine converts it to feet at the
                    // level elevation before Revit creates the dimension.
                    MarkAsGalveTec(CreateDimension(document, view, ToModelLine(chainLine), refs, dimensionType));
                    // Each success message is also counted as one created row in the summary.
                    warnings.Add(L(context, $"{label}: aks aralık sırası", $"{label}: grid interval row"));
                }

                if (group.TotalLine is { } totalLine)
                {
                    // Building mode measures between the building extremes. Grid mode reuses the
                    // first and last grid references of the chain.
                    var useBuildingEnvelope = settingsTyped.TotalReference == TotalReferenceKind.Building;
                    // Starts as the planner's total. In building mode it is replaced by the length
                    // expected from the building references and used in the check below.
                    var overallMm = group.TotalMm;
                    ReferenceArray? totalRefs;
                    if (useBuildingEnvelope)
                    {
                        // Null when no building geometry was collected or it gave no references.
                        // That case falls through to the skipped-total error below.
                        totalRefs = _building?.OverallReferences(group.Orientation, document, coreFaces, out overallMm);
                    }
                    else if (canChain)
                    {
                        totalRefs = new ReferenceArray();
                        totalRefs.Append(gridReferences[0].Reference);
                        totalRefs.Append(gridReferences[^1].Reference);
                    }
                    else
                    {
                        totalRefs = null;
                    }

                    if (totalRefs is null)
                    {
                        errors.Add(L(context, $"{label}: Balkonlar dahil bina sınırlarında referans bulunamadı; toplam atlandı.",
                            $"{label}: no references at the building extremes including balconies; overall skipped."));
                    }
                    else
                    {
                        var overall = CreateDimension(document, view, ToModelLine(totalLine), totalRefs, dimensionType);
                        // Regenerating makes overall.Value reflect the placed references before it
                        // is compared.
                        document.Regenerate();

                        // A building total is kept only if Revit's measured value is within 1 mm
                        // of the expected length. For example, 12450 mm expected and 12452 mm
                        // measured deletes it, and a missing value deletes it too. Grid-mode
                        // totals are never checked.
                        if (useBuildingEnvelope
                            && (overall.Value is not { } measuredFeet || Math.Abs(UnitConversion.FeetToMm(measuredFeet) - overallMm) > 1.0))
                        {
                            document.Delete(overall.Id);
                            errors.Add(L(context,
                                $"{label}: Revit ölçüsü bina sınırıyla uyuşmadı; toplam oluşturulmadı.",
                                $"{label}: Revit measurement did not match the building bounds; overall skipped."));
                        }
                        else
                        {
                            MarkAsGalveTec(overall);
                            warnings.Add(useBuildingEnvelope
                                ? L(context, $"{label}: bina toplamı (balkonlar dahil)", $"{label}: building overall (including balconies)")
                                : L(context, $"{label}: aks toplamı", $"{label}: overall dimension (grid to grid)"));
                        }
                    }
                }
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException exception)
            {
                // A Revit failure here is logged with its exception and reported. A chain already
                // created for this group before the failure stays in place.
                context.LogError($"{Id}: aks/toplam ölçü oluşturulamadı ({group.Orientation}/{group.Side}).", exception);
                errors.Add(L(context, $"{label}: aks/toplam ölçü oluşturulamadı ({exception.Message})",
                    $"{label}: chain/overall dimension could not be created ({exception.Message})"));
            }

            // The opening row exists only when the plan gives a position for its dimension line.
            if (group.DetailAxisMm is { } detailMm)
            {
                // At least two facade references are needed to form one segment.
                if (facade.Count < 2)
                {
                    errors.Add(L(context, $"{label}: boşluk sırası için uygun duvar/açıklık bulunamadı, atlandı.",
                        $"{label}: no suitable walls/openings for the opening row, skipped."));
                }
                else
                {
                    try
                    {
                        // For vertical grids the row runs along X at Y = detailMm; for horizontal
                        // grids it runs along Y at X = detailMm. With facade stations from 0 to
                        // 9000 and detailMm -1500, a vertical group gets the line
                        // (0,-1500)–(9000,-1500).
                        var measureLine = group.Orientation == GridOrientation.Vertical
                            ? new Line2D(new Point2D(facade[0].AlongMm, detailMm), new Point2D(facade[^1].AlongMm, detailMm))
                            : new Line2D(new Point2D(detailMm, facade[0].AlongMm), new Point2D(detailMm, facade[^1].AlongMm));
                        var modelLine = ToModelLine(measureLine);
                        // Replaces the geometric estimates with positions measured by Revit itself
                        // and drops coinciding references, so the count can shrink.
                        var resolvedFacade = ResolveFacadePositions(document, view, modelLine, facade, dimensionType);
                        context.LogInfo($"{Id}: {label}: gerçek konum denetimi {facade.Count} → {resolvedFacade.Count} referans.");
                        if (resolvedFacade.Count < 2)
                        {
                            // Thrown so the catch below logs and reports it exactly like a Revit
                            // failure.
                            throw new InvalidOperationException("Birbirinden farklı en az iki ölçü referansı bulunamadı.");
                        }

                        var refs = new ReferenceArray();
                        foreach (var item in resolvedFacade)
                        {
                            refs.Append(item.Reference);
                        }

                        var dimension = CreateDimension(document, view, modelLine, refs, dimensionType);
                        // Segment values are available only after regeneration.
                        document.Regenerate();
                        // A segment without a value or no longer than 1 mm makes the whole row
                        // invalid. The dimension is deleted instead of keeping a chain with a
                        // collapsed segment.
                        var hasZeroSegment = dimension.Segments.Cast<DimensionSegment>()
                            .Any(segment => segment.Value is not { } segmentValue || segmentValue <= UnitConversion.MmToFeet(1));
                        if (hasZeroSegment)
                        {
                            document.Delete(dimension.Id);
                            throw new InvalidOperationException("Detay zincirinde sıfır veya çözülemeyen ölçü bulundu; sıra oluşturulmadı.");
                        }

                        MarkAsGalveTec(dimension);
                        warnings.Add(L(context, $"{label}: boşluk sırası ({resolvedFacade.Count} referans)",
                            $"{label}: opening row ({resolvedFacade.Count} references)"));
                    }
                    catch (Exception exception) when (exception is Autodesk.Revit.Exceptions.ApplicationException or InvalidOperationException)
                    {
                        context.LogError($"{Id}: boşluk sırası oluşturulamadı ({group.Orientation}/{group.Side}).", exception);
                        errors.Add(L(context, $"{label}: boşluk sırası oluşturulamadı ({exception.Message})",
                            $"{label}: opening row could not be created ({exception.Message})"));
                    }
                }
            }
        }

        // Each problem is written to the log in addition to being returned with the result.
        foreach (var error in errors)
        {
            context.LogInfo($"{Id}: ölçü sorunu: {error}");
        }

        // With nothing created the run fails. Old dimensions are not touched, because deletion
        // happens further down.
        if (warnings.Count == 0)
        {
            return ExecutionResult.Fail(
                new LocalizedText("Hiçbir ölçü oluşturulamadı.", "No dimensions could be created."), errors);
        }

        // When replacing and any row failed, the run fails before deletion. Old dimensions are
        // kept rather than mixed with an incomplete new set.
        if (previous.Count > 0 && errors.Count > 0)
        {
            return ExecutionResult.Fail(
                new LocalizedText("Bazı ölçüler oluşturulamadı; önceki ölçüler korundu, yenileme geri alındı.",
                    "Some dimensions failed; previous dimensions were preserved and replacement was rolled back."), errors);
        }

        if (previous.Count > 0)
        {
            // Reached only when every row succeeded, or when replacement is off and the list is
            // empty.
            document.Delete(previous);
            deleted = previous.Count;
        }

        // Example: 4 rows, 3 deleted, no errors gives "4 dimensions created, 3 old dimensions
        // deleted." in English.
        var summary = $"{warnings.Count} ölçü oluşturuldu"
            + (deleted > 0 ? $", {deleted} eski ölçü silindi" : "")
            + (errors.Count > 0 ? $", {errors.Count} sorun var." : ".");
        var summaryEn = $"{warnings.Count} dimensions created"
            + (deleted > 0 ? $", {deleted} old dimensions deleted" : "")
            + (errors.Count > 0 ? $", {errors.Count} issues." : ".");

        // Errors are attached only when there are some. Warnings carry the per-row success
        // messages.
        return ExecutionResult.Ok(new LocalizedText(summary, summaryEn), warnings) with {
            Errors = errors.Count > 0 ? errors : null
        };
    }

    /// <summary>
    /// Collects the straight grids visible in the active view and refreshes the instance state that
    /// Preview and Execute read. It then passes the grid lines, in millimetres, to the planner. The
    /// building geometry is collected on every call because Execute's building-mode total reads it
    /// even when no bounds are passed.
    /// </summary>
    private GridDimensionPlan BuildPlan(IRevitCommandContext context, GridDimensionSettings settings, List<string> warnings)
    {
        var document = context.Document;
        var inputs = new List<GridInput>();
        var arcGrids = new List<string>();
        _gridsByKey = new Dictionary<string, Grid>();
        // Only a ViewPlan with a generating level supplies an elevation; any other view uses 0.
        _zFeet = (document.ActiveView as ViewPlan)?.GenLevel?.Elevation ?? 0.0;
        _building = BuildingDimensionGeometry.Collect(document, document.ActiveView);

        // Passing the view id limits the collector to grids visible in that view.
        foreach (var grid in new FilteredElementCollector(document, document.ActiveView.Id)
                     .OfCategory(BuiltInCategory.OST_Grids)
                     .OfClass(typeof(Grid))
                     .Cast<Grid>())
        {
            // Any grid whose curve is not a Line is listed by name and left out of planning.
            if (grid.Curve is not Line line)
            {
                arcGrids.Add(grid.Name);
                continue;
            }

            // The element id written with the invariant culture is the key shared by the plan and
            // _gridsByKey.
            var key = grid.Id.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            _gridsByKey[key] = grid;

            inputs.Add(new GridInput(
                key,
                grid.Name,
                new Line2D(UnitConversion.ToPoint2DMm(line.GetEndPoint(0)), UnitConversion.ToPoint2DMm(line.GetEndPoint(1)))));
        }

        if (arcGrids.Count > 0)
        {
            warnings.Add(L(context, "Yay biçimli akslar ölçülendirilemez, atlandı: " + string.Join(", ", arcGrids),
                "Arc-shaped grids cannot be dimensioned, skipped: " + string.Join(", ", arcGrids)));
        }

        // Counted before anything changes, so Preview can say how many dimensions would be
        // replaced.
        _previousDimensionCount = FindGalveTecDimensions(document, document.ActiveView).Count;

        // Only the building-envelope total mode bounds the plan by the building outline.
        var useBuildingBounds = settings.TotalReference == TotalReferenceKind.Building;
        // A view without walls, floors or columns has no building geometry; the plan then falls back to the grid extents.
        return GridDimensionPlanner.Plan(inputs, settings, useBuildingBounds ? _building?.Bounds : null);
    }

    /// <summary>
    /// Exact, case-sensitive name match; the first type found wins. A blank name skips the search.
    /// </summary>
    private static DimensionType? ResolveDimensionType(Document document, string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        return new FilteredElementCollector(document)
            .OfClass(typeof(DimensionType))
            .Cast<DimensionType>()
            .FirstOrDefault(dt => string.Equals(dt.Name, name, StringComparison.Ordinal));
    }

    /// <summary>
    /// With no type given, Revit's overload without a type places the dimension in the default
    /// type.
    /// </summary>
    private static Dimension CreateDimension(Document document, View view, Line line, ReferenceArray references, DimensionType? dimensionType)
        => dimensionType is not null
            ? document.Create.NewDimension(view, line, references, dimensionType)
            : document.Create.NewDimension(view, line, references);

    /// <summary>
    /// Measures each facade reference's real position. For each one, a temporary two-reference
    /// dimension is drawn from the first reference, its value is read and then rolled back.
    /// Positions become base plus measured distance; for example, a base at 1200 mm and a value of
    /// 3.5 ft give 1200 + 1066.8 = 2266.8 mm.
    /// </summary>
    private static List<FacadeReference> ResolveFacadePositions(
        Document document,
        View view,
        Line line,
        List<FacadeReference> facade,
        DimensionType? dimensionType)
    {
        var baseRef = facade[0];
        var resolved = new List<FacadeReference> { baseRef };
        // Stable representations drop references to the same geometry before any probe dimension
        // is made.
        var seen = new HashSet<string> { baseRef.Reference.ConvertToStableRepresentation(document) };

        foreach (var candidate in facade.Skip(1))
        {
            if (!seen.Add(candidate.Reference.ConvertToStableRepresentation(document)))
            {
                continue;
            }

            // Each probe gets its own sub-transaction, and the finally block rolls it back, so no
            // temporary dimension survives. A thrown exception still propagates to Execute's
            // catch.
            using var probe = new SubTransaction(document);
            probe.Start();
            try
            {
                var probeRefs = new ReferenceArray();
                probeRefs.Append(baseRef.Reference);
                probeRefs.Append(candidate.Reference);
                var dim = CreateDimension(document, view, line, probeRefs, dimensionType);
                document.Regenerate();
                // A probe with no value or a non-finite value aborts the whole row.
                if (dim.Value is not { } feet || !double.IsFinite(feet))
                {
                    throw new InvalidOperationException("Cephe referansının gerçek mesafesi çözülemedi.");
                }

                resolved.Add(candidate with { AlongMm = baseRef.AlongMm + UnitConversion.FeetToMm(feet) });
            }
            finally
            {
                probe.RollBack();
            }
        }

        // Duplicates within one millimetre add nothing to a dimension.
        var distinct = new List<FacadeReference>();
        // Each item is compared with the last one kept. Stations 0, 0.6 and 1.8 mm therefore keep
        // 0 and 1.8.
        foreach (var reference in resolved.OrderBy(r => r.AlongMm))
        {
            if (distinct.Count == 0 || reference.AlongMm - distinct[^1].AlongMm > 1)
            {
                distinct.Add(reference);
            }
        }

        return distinct;
    }

    /// <summary>
    /// Builds the opening-row references for one side of one grid group. Walls parallel to the
    /// measure axis are scanned, and column face spans join them as extra pieces. FacadePlanner
    /// picks the exposed pieces on the wanted side and their corner ends. Corners, free wall ends,
    /// jambs, opening references and optional partition faces are then gathered, sorted and thinned
    /// at 10 mm. The result is empty when the view has no straight walls or no usable parallel
    /// wall.
    /// </summary>
    private static List<FacadeReference> CollectFacadeReferences(
        GridOrientation orientation,
        DimensionSide side,
        Document document,
        View view,
        GridDimensionSettings settings,
        WallCoreFaces? coreFaces,
        List<string> trace,
        List<string> errors)
    {
        // Vertical grids are measured along X with depth in Y; horizontal grids swap the two axes.
        var measureDir = orientation == GridOrientation.Vertical ? XYZ.BasisX : XYZ.BasisY;
        var perpDir = orientation == GridOrientation.Vertical ? XYZ.BasisY : XYZ.BasisX;
        System.Func<XYZ, double> alongFeet = orientation == GridOrientation.Vertical ? p => p.X : p => p.Y;
        System.Func<XYZ, double> perpFeet = orientation == GridOrientation.Vertical ? p => p.Y : p => p.X;
        // Any side other than LowSide takes the facade at the maximum depth.
        var wantMax = side != DimensionSide.LowSide;

        // Only walls with a straight location curve take part; curved walls are dropped here.
        var walls = new FilteredElementCollector(document, view.Id)
            .OfCategory(BuiltInCategory.OST_Walls)
            .WhereElementIsNotElementType()
            .OfType<Wall>()
            .Select(w => (Wall: w, Line: (w.Location as LocationCurve)?.Curve as Line))
            .Where(t => t.Line is not null)
            .Select(t => (t.Wall, Line: t.Line!))
            .ToList();

        if (walls.Count == 0)
        {
            return [];
        }

        // Null for non-plan views or when the view range can't be read. A null value turns off the
        // cut-plane filters in ScanWall and AddColumnFaces.
        var cutZ = CutPlaneElevation(view);
        // Windows and doors are picked by category id and later matched to walls through their
        // host.
        var openings = new FilteredElementCollector(document, view.Id)
            .OfClass(typeof(FamilyInstance))
            .OfType<FamilyInstance>()
            .Where(f => f.Category?.Id.Value == (long)BuiltInCategory.OST_Windows || f.Category?.Id.Value == (long)BuiltInCategory.OST_Doors)
            .ToList();
        var scans = new Dictionary<string, WallScan>();
        // A dot product above 0.95 keeps walls within about 18 degrees of the measure direction.
        foreach (var (wall, line) in walls.Where(t => Math.Abs(t.Line.Direction.DotProduct(measureDir)) > 0.95))
        {
            // Opening bounding boxes are taken without a view, in model coordinates, and only for
            // openings hosted by this wall.
            var scan = ScanWall(wall, line, alongFeet, perpFeet, cutZ,
                openings.Where(f => f.Host?.Id == wall.Id).Select(f => f.get_BoundingBox(null)).Where(b => b is not null).ToList());
            if (scan is not null)
            {
                // Keyed by the wall's element id string, the same key handed to FacadePlanner, so
                // exposed pieces map back to their scans.
                scans[wall.Id.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)] = scan;
            }
        }

        if (scans.Count == 0)
        {
            return [];
        }

        // Columns are opaque: each column's face span joins the facade as an extra wall piece.
        var columnFaces = ColumnFaces(document, view, measureDir, alongFeet, perpFeet, cutZ);
        var facadeWalls = scans.Select(s => new FacadeWall(s.Key, s.Value.FromMm, s.Value.ToMm, s.Value.DepthMm)).ToList();
        // Each column's face stations give its span along the axis.
        foreach (var column in columnFaces.GroupBy(c => c.ColumnId))
        {
            var from = column.Min(c => c.Reference.AlongMm);
            var to = column.Max(c => c.Reference.AlongMm);
            var perp = column.First().PerpMm;
            // The host is the wall nearest in depth, within 500 mm, whose span overlaps the
            // column's span with 50 mm slack. Its depth puts the column in line with that facade;
            // without a host the column's own depth is used.
            var host = scans.Values
                .Where(w => Math.Abs(w.DepthMm - perp) <= 500 && w.ToMm >= from - 50 && w.FromMm <= to + 50)
                .OrderBy(w => Math.Abs(w.DepthMm - perp))
                .FirstOrDefault();
            // A column whose face stations span 50 mm or less, such as one with a single
            // qualifying face, adds no piece.
            if (to - from > 50)
            {
                facadeWalls.Add(new FacadeWall($"kolon:{column.Key}", from, to, host?.DepthMm ?? perp));
            }
        }

        // Exposed pieces of the wanted side and their corner ends drive everything collected
        // below.
        var exposed = FacadePlanner.Exposed(facadeWalls, wantMax);
        var cornerEnds = FacadePlanner.CornerEnds(exposed, wantMax);
        var corners = cornerEnds.Select(c => c.AlongMm).ToList();
        // Cross walls are walls within about 18 degrees of the depth direction. Each carries its
        // depth span in mm and the stations of its references along the measure axis, taken from
        // core faces in Core mode and from the chosen wall reference kind otherwise.
        var crossWalls = walls
            .Where(t => Math.Abs(t.Line.Direction.DotProduct(perpDir)) > 0.95)
            .Select(t => (
                t.Wall,
                FromMm: UnitConversion.FeetToMm(Math.Min(perpFeet(t.Line.GetEndPoint(0)), perpFeet(t.Line.GetEndPoint(1)))),
                ToMm: UnitConversion.FeetToMm(Math.Max(perpFeet(t.Line.GetEndPoint(0)), perpFeet(t.Line.GetEndPoint(1)))),
                Refs: (coreFaces is not null
                    ? coreFaces.References(t.Wall, alongFeet)
                    : GetWallReferences(t.Wall, t.Line, settings.DetailWallReference, view, alongFeet)).ToList()))
            .ToList();
        trace.Add("parça:" + string.Join(",", exposed.Select(e => FormatCm(e.FromMm) + "-" + FormatCm(e.ToMm) + "@" + FormatCm(e.DepthMm))));

        var result = new List<FacadeReference>();
        // End faces of every scanned wall serve as the last fallback for corners.
        var ends = scans.Values.SelectMany(s => s.Ends).ToList();

        // A corner prefers a column face, then the outer face of a cross wall, then the facade wall's own end.
        foreach (var cornerEnd in cornerEnds)
        {
            var corner = cornerEnd.AlongMm;
            // Picks the cross wall that has a face within 350 mm of the corner, nearest first.
            var nearby = crossWalls
                .Where(c => c.Refs.Any(r => Math.Abs(r.Mm - corner) <= 350))
                .OrderBy(c => c.Refs.Min(r => Math.Abs(r.Mm - corner)))
                .FirstOrDefault();

            FacadeReference? wallFace = null;
            // With no cross wall, FirstOrDefault returns a default tuple whose Refs is null, and
            // the pattern below fails.
            var faces = nearby.Refs;
            if (faces is { Count: > 0 })
            {
                // An upper corner end takes the cross wall's face with the largest station and a
                // lower end the smallest, which is the face on the outward side along the axis.
                var face = cornerEnd.IsUpperEnd ? faces.MaxBy(r => r.Mm) : faces.MinBy(r => r.Mm);
                wallFace = new FacadeReference(face.Mm, face.Reference, FacadeKind.Kose);
                trace.Add($"köşe{FormatCm(corner)}:duvar{nearby.Wall.Id.Value}" + "["
                    + string.Join("/", faces.OrderBy(r => r.Mm).Select(r => FormatCm(r.Mm)))
                    + "]→" + (cornerEnd.IsUpperEnd ? "üst" : "alt") + "yüz" + FormatCm(face.Mm));
            }

            // The nearest scanned wall end within 350 mm, as a nullable value so that "none" is
            // distinguishable.
            var endFace = ends
                .Where(e => Math.Abs(e.AlongMm - corner) <= 350)
                .OrderBy(e => Math.Abs(e.AlongMm - corner))
                .Select(e => (FacadeReference?)e)
                .FirstOrDefault();
            // A column face counts only within 20 mm of the corner, a much tighter window than the
            // 350 mm used for walls.
            var columnFace = columnFaces
                .Where(c => Math.Abs(c.Reference.AlongMm - corner) <= 20)
                .OrderBy(c => Math.Abs(c.Reference.AlongMm - corner))
                .Select(c => (FacadeReference?)c.Reference)
                .FirstOrDefault();

            var chosen = columnFace ?? wallFace ?? endFace;
            // In Core mode, a corner backed only by a wall end is reported and dropped rather than
            // measured to the finish face.
            if (coreFaces is not null && columnFace is null && wallFace is null)
            {
                errors.Add($"Çekirdek köşe referansı doğrulanamadı ({FormatCm(corner)} cm); bitmiş yüz kullanılmadı.");
                chosen = null;
            }

            trace.Add($"köşe{FormatCm(corner)}→" + (columnFace is not null ? "kolon" : wallFace is not null ? "duvar" : endFace is not null ? "UÇ(bitmiş)" : "YOK"));

            if (chosen is { } reference)
            {
                result.Add(reference);
            }
        }

        // Column pieces have keys absent from scans, so only wall pieces continue.
        foreach (var segment in exposed)
        {
            if (!scans.TryGetValue(segment.Key, out var scan))
            {
                continue;
            }

            // A 5 mm tolerance keeps references lying exactly on a piece's end.
            bool InSegment(double alongMm) => alongMm > segment.FromMm - 5 && alongMm < segment.ToMm + 5;

            // Ends within 350 mm of any corner are skipped here because the corner loop above
            // already covered them.
            foreach (var end in scan.Ends.Where(e => InSegment(e.AlongMm) && corners.All(c => Math.Abs(c - e.AlongMm) > 350)))
            {
                if (coreFaces is null)
                {
                    // Outside Core mode, free ends are used as scanned.
                    result.Add(end);
                    continue;
                }

                // The cross wall must span the piece's depth within 500 mm and have a face within
                // 350 mm of the end.
                var cross = crossWalls
                    .Where(w => w.FromMm <= segment.DepthMm + 500 && w.ToMm >= segment.DepthMm - 500)
                    .Where(w => w.Refs.Any(r => Math.Abs(r.Mm - end.AlongMm) <= 350))
                    .OrderBy(w => w.Refs.Min(r => Math.Abs(r.Mm - end.AlongMm)))
                    .FirstOrDefault();

                FacadeReference? cap = null;
                var crossFaces = cross.Refs;
                if (crossFaces is { Count: > 0 })
                {
                    // The end counts as upper when it lies nearer the wall's maximum station than
                    // its minimum.
                    var isUpper = Math.Abs(end.AlongMm - scan.ToMm) < Math.Abs(end.AlongMm - scan.FromMm);
                    var attachment = IsAttachment(scans.Values, scan, end.AlongMm, isUpper, UnitConversion.FeetToMm(cross.Wall.Width));
                    // FacadePlanner chooses a target station from the cross wall's faces. The
                    // actual face nearest that station supplies the reference.
                    var faceMm = FacadePlanner.CapFace([.. crossFaces.Select(r => r.Mm)], end.AlongMm, isUpper, attachment);
                    var face = crossFaces.MinBy(r => Math.Abs(r.Mm - faceMm));
                    cap = new FacadeReference(face.Mm, face.Reference, FacadeKind.Kose);
                    trace.Add("uç" + FormatCm(end.AlongMm) + ":" + (isUpper ? "bitiş" : "başlangıç")
                        + $"{(attachment ? "(eklenti)" : "")}:duvar{scan.Wall.Id.Value}"
                        + $"→dik{cross.Wall.Id.Value}"
                        + "[" + string.Join("/", crossFaces.OrderBy(r => r.Mm).Select(r => FormatCm(r.Mm))) + "]→" + FormatCm(face.Mm));
                }

                if (cap is { } capReference)
                {
                    result.Add(capReference);
                }
                else if (IsInternalJoint(scans.Values, scan, end.AlongMm))
                {
                    // An end meeting another wall on the same line keeps its scanned face as the
                    // joint position.
                    result.Add(end);
                    trace.Add("ek" + FormatCm(end.AlongMm) + "→birleşim");
                }
                else
                {
                    // As a last resort, a core reference is derived for the free end. If none can
                    // be derived, the reason is reported and no finish face is used.
                    var unwrapped = coreFaces.UnwrappedEndReference(scan.Wall, end.Reference, measureDir, out var reason);
                    if (unwrapped is not null)
                    {
                        result.Add(end with { Reference = unwrapped });
                    }
                    else
                    {
                        errors.Add($"Serbest duvar ucunda çekirdek referansı alınamadı ({FormatCm(end.AlongMm)} cm, duvar {scan.Wall.Id.Value}): {reason}; bitmiş yüz kullanılmadı.");
                    }
                }
            }

            // In JambLines mode, jambs are paired around each hosted opening, and only those
            // within the piece are kept.
            if (settings.OpeningReference == OpeningReferenceKind.JambLines)
            {
                result.AddRange(PairJambs(document, scan, alongFeet).Where(j => InSegment(j.AlongMm)));
            }

            // Opening references for the configured kind are added in every mode, filtered to the
            // piece's span.
            result.AddRange(FamilyOpeningReferences(document, scan.Wall, settings.OpeningReference, scan.Jambs, alongFeet)
                .Where(r => InSegment(r.AlongMm)));

            if (settings.IncludePartitionWalls)
            {
                // A partition qualifies when either end lies within 500 mm of the piece's depth.
                // Its faces within 350 mm of the piece's ends are skipped, leaving those areas to
                // the corner and end logic.
                foreach (var partition in crossWalls
                    .Where(c => Math.Abs(c.FromMm - segment.DepthMm) <= 500 || Math.Abs(c.ToMm - segment.DepthMm) <= 500))
                {
                    result.AddRange(partition.Refs
                        .Where(r => r.Mm > segment.FromMm + 350 && r.Mm < segment.ToMm - 350)
                        .Select(r => new FacadeReference(r.Mm, r.Reference, FacadeKind.Bolme)));
                }
            }
        }

        // References closer than 10 mm to the previous one add nothing to the row.
        var final = new List<FacadeReference>();
        // Stations 1000, 1008 and 1015 keep 1000 and 1015, since 1008 is within 10 mm of the last
        // kept station.
        foreach (var item in result.OrderBy(i => i.AlongMm))
        {
            if (final.Count == 0 || item.AlongMm - final[^1].AlongMm > 10)
            {
                final.Add(item);
            }
        }

        return final;
    }

    /// <summary>
    /// For each hosted opening, the nearest jamb on either side within half its width plus 150 mm;
    /// jambs lying between such a pair are consumed, all others are passed through.
    /// </summary>
    internal static List<FacadeReference> PairJambs(Document document, WallScan scan, Func<XYZ, double> alongFeet)
    {
        // Jamb indices inside a matched pair are claimed, so the pass-through at the end does not
        // repeat them.
        var result = new List<FacadeReference>();
        var claimed = new HashSet<int>();
        foreach (var openingId in scan.Wall.FindInserts(true, false, false, false))
        {
            // Inserts that are not family instances, or that have no point location, are skipped.
            if (document.GetElement(openingId) is not FamilyInstance opening
                || (opening.Location as LocationPoint)?.Point is not { } point)
            {
                continue;
            }

            var centerMm = UnitConversion.FeetToMm(alongFeet(point));
            var halfWidthMm = UnitConversion.FeetToMm(OpeningWidth(opening)) / 2;
            // Openings whose width reads as zero or less are skipped, and their jambs stay
            // unclaimed.
            if (halfWidthMm <= 0)
            {
                continue;
            }

            // A 900 mm opening has a half width of 450 and a reach of 600. Its jambs must lie
            // within 600 mm of the centre and more than 50 mm to one side of it.
            var reach = halfWidthMm + 150;
            var low = -1;
            var high = -1;
            for (var i = 0; i < scan.Jambs.Count; i++)
            {
                var along = scan.Jambs[i].AlongMm;
                if (Math.Abs(along - centerMm) > reach)
                {
                    continue;
                }

                // Keeps the jamb closest to the centre on the low side; the block below does the
                // same on the high side.
                if (along < centerMm - 50 && (low < 0 || along > scan.Jambs[low].AlongMm))
                {
                    low = i;
                }

                if (along > centerMm + 50 && (high < 0 || along < scan.Jambs[high].AlongMm))
                {
                    high = i;
                }
            }

            // Without a jamb on both sides the opening adds nothing, and its jambs pass through
            // unpaired.
            if (low < 0 || high < 0)
            {
                continue;
            }

            // Everything from the low jamb to the high jamb, with 1 mm slack, is claimed, the pair
            // included. The pair is added once just below.
            for (var i = 0; i < scan.Jambs.Count; i++)
            {
                if (scan.Jambs[i].AlongMm >= scan.Jambs[low].AlongMm - 1 && scan.Jambs[i].AlongMm <= scan.Jambs[high].AlongMm + 1)
                {
                    claimed.Add(i);
                }
            }

            result.Add(scan.Jambs[low]);
            result.Add(scan.Jambs[high]);
        }

        // Unclaimed jambs are passed through in their scanned order.
        result.AddRange(scan.Jambs.Where((_, i) => !claimed.Contains(i)));
        return result;
    }

    /// <summary>
    /// Kose is assigned to corners, wall ends and column faces, Bosluk to opening jambs and Bolme
    /// to partition faces. The kind is printed in the execution log.
    /// </summary>
    internal enum FacadeKind
    {
        Kose,
        Bosluk,
        Merkez,
        Bolme,
    }

    /// <summary>
    /// AlongMm is the station along the group's measure axis in millimetres, and Reference is what
    /// Revit dimensions to.
    /// </summary>
    internal readonly record struct FacadeReference(double AlongMm, Reference Reference, FacadeKind Kind);

    /// <summary>
    /// A facade wall's extent along the measure axis and its depth across it (all mm, world frame),
    /// with its end faces and its opening jamb faces.
    /// </summary>
    internal sealed record WallScan(Wall Wall, double FromMm, double ToMm, double DepthMm, List<FacadeReference> Ends, List<FacadeReference> Jambs);

    /// <summary>
    /// Column faces normal to the measure direction that the cut plane crosses, each with its column id and
    /// the column's depth across the measure axis (mm).
    /// </summary>
    private static List<(FacadeReference Reference, long ColumnId, double PerpMm)> ColumnFaces(
        Document document,
        View view,
        XYZ measureDir,
        Func<XYZ, double> alongFeet,
        Func<XYZ, double> perpFeet,
        double? cutZ)
    {
        // ComputeReferences is required so that faces carry references usable in dimensions.
        var result = new List<(FacadeReference, long, double)>();
        var options = new Options { ComputeReferences = true };

        // Both structural and architectural columns visible in the view are collected.
        foreach (var column in new FilteredElementCollector(document, view.Id)
                     .WherePasses(new ElementMulticategoryFilter(new List<BuiltInCategory> { BuiltInCategory.OST_StructuralColumns, BuiltInCategory.OST_Columns }))
                     .WhereElementIsNotElementType())
        {
            var geometry = column.get_Geometry(options);
            if (geometry is null)
            {
                continue;
            }

            // Columns without a point location are skipped, because their depth comes from that
            // point.
            if (column.Location is not LocationPoint { Point: { } point })
            {
                continue;
            }

            var faces = new List<FacadeReference>();
            foreach (var obj in geometry)
            {
                // Direct solids are already in model coordinates. Instance solids are symbol
                // geometry and get the instance transform.
                if (obj is Solid solid)
                {
                    AddColumnFaces(faces, solid, Transform.Identity, measureDir, alongFeet, cutZ);
                }
                else if (obj is GeometryInstance gi)
                {
                    foreach (var symbolSolid in gi.GetSymbolGeometry().OfType<Solid>())
                    {
                        AddColumnFaces(faces, symbolSolid, gi.Transform, measureDir, alongFeet, cutZ);
                    }
                }
            }

            // The column's depth across the axis is the perpendicular coordinate of its insertion
            // point.
            var perpMm = UnitConversion.FeetToMm(perpFeet(point));
            result.AddRange(faces.Select(face => (face, column.Id.Value, perpMm)));
        }

        return result;
    }

    /// <summary>
    /// Adds every planar face of a solid whose transformed normal is within about 18 degrees of the
    /// measure direction, that has a reference, and that the cut plane crosses. A null cut keeps
    /// all such faces.
    /// </summary>
    private static void AddColumnFaces(
        List<FacadeReference> faces,
        Solid solid,
        Transform transform,
        XYZ measureDir,
        Func<XYZ, double> alongFeet,
        double? cutZ)
    {
        if (solid.Faces.IsEmpty)
        {
            return;
        }

        // A face's station is the mean along-position of its tessellated edge points.
        foreach (Face face in solid.Faces)
        {
            // Faces without a reference can't be dimensioned, and faces not facing along the axis
            // have no single station.
            if (face is not PlanarFace planar || face.Reference is null || Math.Abs(transform.OfVector(planar.FaceNormal).DotProduct(measureDir)) < 0.95)
            {
                continue;
            }

            // Vertices shared by edges are counted once per edge, so the mean is weighted by
            // tessellated points. A flat face with every point at X = 2 ft still yields 609.6 mm.
            var alongSum = 0.0;
            var zMin = double.MaxValue;
            var zMax = double.MinValue;
            var count = 0;
            foreach (EdgeArray loop in planar.EdgeLoops)
            {
                foreach (Edge edge in loop)
                {
                    foreach (var local in edge.Tessellate())
                    {
                        var world = transform.OfPoint(local);
                        alongSum += alongFeet(world);
                        zMin = Math.Min(zMin, world.Z);
                        zMax = Math.Max(zMax, world.Z);
                        count++;
                    }
                }
            }

            if (count == 0)
            {
                continue;
            }

            // The face must straddle the cut elevation; a face entirely above or below the cut is
            // skipped.
            if (cutZ is { } cut && (cut < zMin || cut > zMax))
            {
                continue;
            }

            faces.Add(new FacadeReference(UnitConversion.FeetToMm(alongSum / count), planar.Reference, FacadeKind.Kose));
        }
    }

    /// <summary>
    /// True when another scanned wall within 500 mm in depth continues just past this end and has a
    /// base offset more than 1 ft higher. For an upper end, that wall must start between 50 mm
    /// before the end and the cross width plus 150 mm after it; lower ends mirror this. A 200 mm
    /// cross wall gives a reach of 350 mm.
    /// </summary>
    private static bool IsAttachment(IEnumerable<WallScan> scans, WallScan owner, double endMm, bool endIsUpper, double crossWidthMm)
    {
        var reach = crossWidthMm + 150;
        var ownHeight = WallBaseOffset(owner.Wall);
        return scans.Any(other =>
            other != owner
            && Math.Abs(other.DepthMm - owner.DepthMm) <= 500
            && (endIsUpper ? other.FromMm >= endMm - 50 && other.FromMm <= endMm + reach
                           : other.ToMm <= endMm + 50 && other.ToMm >= endMm - reach)
            && WallBaseOffset(other.Wall) > ownHeight + 1);
    }

    /// <summary>
    /// An end that meets the end of another wall on the same line is a joint between walls.
    /// </summary>
    private static bool IsInternalJoint(IEnumerable<WallScan> scans, WallScan owner, double alongMm)
        => scans.Any(other => other != owner
            && Math.Abs(other.DepthMm - owner.DepthMm) <= 100
            && (Math.Abs(other.FromMm - alongMm) <= 50 || Math.Abs(other.ToMm - alongMm) <= 50));

    /// <summary>
    /// Planar faces thin along the wall, spanning most of its width and at least 300 mm high are end or
    /// jamb faces; faces within 20 mm of the wall's extent are ends, the others jambs. A face the cut plane
    /// misses is kept only next to a hosted opening.
    /// </summary>
    internal static WallScan? ScanWall(Wall wall, Line wallLine, Func<XYZ, double> alongFeet, Func<XYZ, double> perpFeet, double? cutZ, IReadOnlyList<BoundingBoxXYZ> openingBounds)
    {
        // Wall geometry is requested with references so that end and jamb faces can be
        // dimensioned.
        if (wall.get_Geometry(new Options { ComputeReferences = true }) is not { } geometry)
        {
            return null;
        }

        double min = double.MaxValue, max = double.MinValue;
        var refs = new List<(double Along, Reference Reference)>();
        // For a 250 mm wall, a face must span at least 150 mm across, at most 5 mm along and at
        // least 300 mm in height.
        var minimumCrossWidth = wall.Width * 0.6;
        var maximumExtent = UnitConversion.MmToFeet(5);
        var minimumHeight = UnitConversion.MmToFeet(300);

        // Wall solids are read without a transform, so their points are already in model
        // coordinates.
        foreach (var solid in geometry.OfType<Solid>().Where(s => !s.Faces.IsEmpty))
        {
            foreach (Face face in solid.Faces)
            {
                var minAlong = double.MaxValue;
                var maxAlong = double.MinValue;
                var minPerp = double.MaxValue;
                var maxPerp = double.MinValue;
                var minWorldZ = double.MaxValue;
                var maxWorldZ = double.MinValue;

                foreach (EdgeArray loop in face.EdgeLoops)
                {
                    foreach (Edge edge in loop)
                    {
                        foreach (var point in edge.Tessellate())
                        {
                            var along = alongFeet(point);
                            var perp = perpFeet(point);
                            minAlong = Math.Min(minAlong, along);
                            maxAlong = Math.Max(maxAlong, along);
                            minPerp = Math.Min(minPerp, perp);
                            maxPerp = Math.Max(maxPerp, perp);
                            minWorldZ = Math.Min(minWorldZ, point.Z);
                            maxWorldZ = Math.Max(maxWorldZ, point.Z);
                        }
                    }
                }

                // A face with no tessellated points leaves the minimum above the maximum and is
                // ignored.
                if (minAlong > maxAlong)
                {
                    continue;
                }

                // The wall's extent uses every face, including those rejected as references below.
                min = Math.Min(min, minAlong);
                max = Math.Max(max, maxAlong);

                if (face is not PlanarFace planar || face.Reference is null
                    || maxAlong - minAlong > maximumExtent || maxPerp - minPerp < minimumCrossWidth || maxWorldZ - minWorldZ < minimumHeight)
                {
                    continue;
                }

                // A face the cut plane misses is kept only when some opening box overlaps it in
                // height and the face's midpoint lies within the box's span along the axis,
                // widened by 150 mm. This keeps jambs of openings above or below the cut.
                if (cutZ is { } cut && (cut < minWorldZ || cut > maxWorldZ)
                    && !openingBounds.Any(b => maxWorldZ >= b.Min.Z && minWorldZ <= b.Max.Z
                        && (minAlong + maxAlong) / 2 >= Math.Min(alongFeet(b.Min), alongFeet(b.Max)) - UnitConversion.MmToFeet(150)
                        && (minAlong + maxAlong) / 2 <= Math.Max(alongFeet(b.Min), alongFeet(b.Max)) + UnitConversion.MmToFeet(150)))
                {
                    continue;
                }

                refs.Add(((minAlong + maxAlong) / 2, planar.Reference));
            }
        }

        // A wall with no measurable faces yields no scan.
        if (min > max)
        {
            return null;
        }

        var endTolerance = UnitConversion.MmToFeet(20);
        var ends = new List<FacadeReference>();
        var jambs = new List<FacadeReference>();
        foreach (var (along, reference) in refs)
        {
            // A wall spanning 0 to 5000 mm turns a face at 10 mm into an end and a face at 1200 mm
            // into a jamb.
            var isEnd = along - min < endTolerance || max - along < endTolerance;
            (isEnd ? ends : jambs).Add(new FacadeReference(UnitConversion.FeetToMm(along), reference, isEnd ? FacadeKind.Kose : FacadeKind.Bosluk));
        }

        // Depth is the perpendicular coordinate of the location line's midpoint.
        var depth = (perpFeet(wallLine.GetEndPoint(0)) + perpFeet(wallLine.GetEndPoint(1))) / 2;
        return new WallScan(wall, UnitConversion.FeetToMm(min), UnitConversion.FeetToMm(max), UnitConversion.FeetToMm(depth), ends, jambs);
    }

    /// <summary>
    /// Gives the cut plane's elevation in feet from the project base. It is the cut level's project
    /// elevation plus the cut offset, falling back to the generating level. Non-plan views and
    /// view-range errors give null.
    /// </summary>
    internal static double? CutPlaneElevation(View view)
    {
        if (view is not ViewPlan plan)
        {
            return null;
        }

        try
        {
            var range = plan.GetViewRange();
            var level = plan.Document.GetElement(range.GetLevelId(PlanViewPlane.CutPlane)) as Level ?? plan.GenLevel;
            return (level?.ProjectElevation ?? 0.0) + range.GetOffset(PlanViewPlane.CutPlane);
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException)
        {
            return null;
        }
    }

    /// <summary>
    /// Geometry reference first; if the grid's geometry exposes none, a reference to the grid element itself.
    /// </summary>
    private static Reference? FindGridReference(Grid grid, View view, ICommandContext context)
    {
        // Four option sets are tried in turn: without and with the view, each without and with
        // non-visible objects. The first Line carrying a reference wins.
        var attempts = new[]
        {
            new Options { ComputeReferences = true },
            new Options { ComputeReferences = true, IncludeNonVisibleObjects = true },
            new Options { ComputeReferences = true, View = view },
            new Options { ComputeReferences = true, View = view, IncludeNonVisibleObjects = true },
        };
        // Records what each attempt returned, so the log explains why the fallback was needed.
        var seen = new List<string>();
        for (var i = 0; i < attempts.Length; i++)
        {
            var geometry = grid.get_Geometry(attempts[i]);
            if (geometry is null)
            {
                seen.Add($"v{i}:null");
                continue;
            }

            foreach (var obj in geometry)
            {
                if (obj is Line { Reference: { } reference })
                {
                    return reference;
                }

                seen.Add($"v{i}:{obj.GetType().Name}" + (obj is Line ? "(ref yok)" : ""));
            }
        }

        context.LogInfo($"Aks '{grid.Name}' geometri referansı yok, datum referansı denenecek. "
            + (seen.Count > 0 ? string.Join(", ", seen) : "geometri boş"));
        try
        {
            // A failure to build the element reference returns null, and Execute then reports the
            // grid as having no reference.
            return new Reference(grid);
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException)
        {
            return null;
        }
    }

    /// <summary>
    /// Converts millimetres to feet and puts both ends at the level elevation held in _zFeet.
    /// </summary>
    private Line ToModelLine(Line2D line)
        => Line.CreateBound(
            new XYZ(UnitConversion.MmToFeet(line.Start.X), UnitConversion.MmToFeet(line.Start.Y), _zFeet),
            new XYZ(UnitConversion.MmToFeet(line.End.X), UnitConversion.MmToFeet(line.End.Y), _zFeet));

    /// <summary>
    /// Rounds half away from zero: 1234 mm gives 123, 1235 gives 124 and -1235 gives -124.
    /// </summary>
    private static string FormatCm(double mm)
        => ((long)Math.Round(mm / 10.0, MidpointRounding.AwayFromZero)).ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Lists the planned rows in detail, grid, total order, or a dash when the group plans none.
    /// </summary>
    private static string RowSummary(ICommandContext context, GridDimensionGroup group)
    {
        var parts = new List<string>();
        if (group.DetailAxisMm is not null)
        {
            parts.Add(L(context, "detay", "detail"));
        }

        if (group.ChainLine is not null)
        {
            parts.Add(L(context, "aks", "grid"));
        }

        if (group.TotalLine is not null)
        {
            parts.Add(L(context, "toplam", "total"));
        }

        return parts.Count > 0
            ? string.Join(" + ", parts)
            : "—";
    }

    /// <summary>
    /// Returns the orientation alone when side is null; otherwise it appends a side word that
    /// depends on the orientation.
    /// </summary>
    private static string GroupLabel(ICommandContext context, GridOrientation orientation, DimensionSide? side)
    {
        var axis = orientation == GridOrientation.Vertical ? L(context, "Düşey akslar", "Vertical grids") : L(context, "Yatay akslar", "Horizontal grids");
        if (side is null)
        {
            return axis;
        }

        // LowSide is the bottom row for vertical grids and the left row for horizontal ones.
        var suffix = orientation == GridOrientation.Vertical
            ? (side == DimensionSide.LowSide ? L(context, "alt", "bottom") : L(context, "üst", "top"))
            : (side == DimensionSide.LowSide ? L(context, "sol", "left") : L(context, "sağ", "right"));

        return $"{axis} — {suffix}";
    }

    /// <summary>
    /// Tags written under this GUID and the CommandId field are what FindGalveTecDimensions
    /// matches. Changing either leaves earlier dimensions untagged for replacement.
    /// </summary>
    private static readonly Guid SchemaGuid = new("5a1f0c2e-9b7d-4c43-a1d2-7e0a4c9f3b61");

    /// <summary>
    /// Reuses a schema already registered in the session; otherwise it builds one with a single
    /// public string field.
    /// </summary>
    private static Schema EnsureSchema()
    {
        var existing = Schema.Lookup(SchemaGuid);
        if (existing is not null)
        {
            return existing;
        }

        var builder = new SchemaBuilder(SchemaGuid);
        builder.SetSchemaName("WeldatorGridDimensions");
        builder.SetReadAccessLevel(AccessLevel.Public);
        builder.SetWriteAccessLevel(AccessLevel.Public);
        builder.AddSimpleField("CommandId", typeof(string));
        return builder.Finish();
    }

    /// <summary>
    /// Writes the current Id, never LegacyCommandId. The first tagged dimension also registers the
    /// schema.
    /// </summary>
    private void MarkAsGalveTec(Dimension dimension)
    {
        var entity = new Entity(EnsureSchema());
        entity.Set("CommandId", Id);
        dimension.SetEntity(entity);
    }

    /// <summary>
    /// Without a registered schema no dimension can carry the tag, so the result is empty.
    /// Otherwise it lists dimensions in the view tagged with either command id.
    /// </summary>
    private ICollection<ElementId> FindGalveTecDimensions(Document document, View view)
    {
        var schema = Schema.Lookup(SchemaGuid);
        if (schema is null)
        {
            return new List<ElementId>();
        }

        return new FilteredElementCollector(document, view.Id)
            .OfClass(typeof(Dimension))
            .Where(d =>
            {
                var entity = d.GetEntity(schema);
                // An invalid entity means the dimension carries no data under this schema.
                if (!entity.IsValid())
                {
                    return false;
                }

                var commandId = entity.Get<string>("CommandId");
                return commandId is not null && (commandId == Id || commandId == LegacyCommandId);
            })
            .Select(d => d.Id)
            .ToList();
    }

    /// <summary>
    /// Any kind not listed, Core included, yields no references. In Core mode the cross-wall
    /// references come from WallCoreFaces instead.
    /// </summary>
    private static IEnumerable<(double Mm, Reference Reference)> GetWallReferences(Wall wall, Line line, WallReferenceKind kind, View view,
        Func<XYZ, double> alongFeet)
        => kind switch
        {
            WallReferenceKind.Centerline => CenterlineRef(wall, line, alongFeet),
            WallReferenceKind.Interior => FinishRefs(wall, ShellLayerType.Interior, alongFeet),
            WallReferenceKind.Finish => FinishRefs(wall, ShellLayerType.Exterior, alongFeet),
            _ => Array.Empty<(double, Reference)>()
        };

    /// <summary>
    /// Yields at most one reference: the location curve's reference, at the station of the line's
    /// midpoint. A Revit error or a null reference yields nothing.
    /// </summary>
    private static IEnumerable<(double Mm, Reference Reference)> CenterlineRef(Wall wall, Line line, Func<XYZ, double> alongFeet)
    {
        Reference? reference = null;
        try
        {
            reference = ((LocationCurve)wall.Location).Curve.Reference;
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException)
        {
        }

        if (reference is null)
        {
            yield break;
        }

        var mid = (line.GetEndPoint(0) + line.GetEndPoint(1)) / 2;
        yield return (UnitConversion.FeetToMm(alongFeet(mid)), reference);
    }

    /// <summary>
    /// Yields the side faces of the given shell layer, with Finish using the exterior layer.
    /// Errors, null results and non-planar faces are skipped.
    /// </summary>
    private static IEnumerable<(double Mm, Reference Reference)> FinishRefs(Wall wall, ShellLayerType layer, Func<XYZ, double> alongFeet)
    {
        IList<Reference> sides;
        try
        {
            sides = HostObjectUtils.GetSideFaces(wall, layer);
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException)
        {
            yield break;
        }

        if (sides is null)
        {
            yield break;
        }

        foreach (var reference in sides)
        {
            if (wall.GetGeometryObjectFromReference(reference) is not PlanarFace face)
            {
                continue;
            }

            // For a face whose normal lies along the measure axis, the origin's coordinate on that
            // axis is the face's station.
            yield return (UnitConversion.FeetToMm(alongFeet(face.Origin)), reference);
        }
    }

    /// <summary>
    /// Returns the base offset in Revit's internal feet, or 0 when the wall has no such parameter.
    /// </summary>
    internal static double WallBaseOffset(Wall wall)
        => wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET)?.AsDouble() ?? 0.0;

    private static GalveTec.Contracts.Localization.LocalizedText ErrorMessage(GridDimensionError error) => error switch
    {
        GridDimensionError.NoGrids => new GalveTec.Contracts.Localization.LocalizedText(
            "Görünümde ölçülendirilebilecek aks grubu yok (her grupta en az 2 düz aks gerekir).",
            "No grid group can be dimensioned in this view (each group needs at least 2 straight grids)."),
        GridDimensionError.InvalidOffset => new GalveTec.Contracts.Localization.LocalizedText(
            "Uzaklık değerleri geçersiz: akslardan uzaklık pozitif, sıra mesafesi negatif olmayan olmalı.",
            "Invalid offsets: grid offset must be positive and row spacing non-negative."),
        _ => new GalveTec.Contracts.Localization.LocalizedText("Bilinmeyen hata.", "Unknown error.")
    };

    /// <summary>
    /// Turkish text is returned only for the Turkish language; every other language gets English.
    /// </summary>
    private static string L(ICommandContext context, string tr, string en)
        => context.Language == GalveTec.Contracts.Localization.AppLanguage.Turkish ? tr : en;
}
