/*
 * Reads the axis-parallel walls and rooms of the active plan view, and optionally door/window
 * jambs and wall ends. It hands them to InteriorDimensionPlanner and turns each planned dimension
 * into a Revit dimension line. Preview and Execute both run ReadModel and the planner; Preview
 * only formats rows and warnings. Execute resolves every planned face position to a Reference
 * through FaceResolver, creates the dimension and stamps it with an Extensible Storage entity
 * holding the command Id. Walls and detail points are keyed by the wall element id as a string,
 * which links planner output back to Revit elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.Exceptions;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Geometry;
using GalveTec.Contracts.Localization;
using GalveTec.Core.InteriorDimensioning;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Revit.Adapter.Commands;

/// <summary>
/// İç Ölçülendirme: her odanın eni ile boyu için ayrı birer ölçü ve iç ölçü
/// zincirleri oluşturur; istenirse kapı/pencere kenarlarını ve duvar uçlarını
/// zincirlere ek nokta olarak verir. Oluşturulan ölçüler bir Extensible Storage
/// işaretiyle damgalanır; yenileme seçiliyse yalnızca kendi ölçülerimiz silinip
/// yeniden oluşturulur, başkasının ölçüsüne dokunulmaz.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class InteriorDimensionCommand : GalveTecExternalCommand
{
    /// <summary>
    /// A wall line counts as horizontal or vertical only when the matching component of its unit
    /// direction exceeds this, which allows roughly 0.08 degrees of rotation: a wall turned 0.05°
    /// (cos ≈ 0.99999962) is accepted, while one turned 0.1° (cos ≈ 0.9999985) is counted as
    /// skewed.
    /// </summary>
    private const double AxisTolerance = 0.999999;

    /// <summary>
    /// EnsureSchema and FindOwnDimensions both look the schema up by this value, so changing it
    /// would leave stamps on dimensions already in a model unrecognised.
    /// </summary>
    private static readonly Guid SchemaGuid = new("8d3b6f7a-2c1e-4f59-9a64-1b7e5d0c3a92");

    public override string Id => "galvetec.interior-dimensions";
    
    public override LocalizedText DisplayName => new("İç Ölçülendirme", "Interior Dimensions");
    
    public override LocalizedText Description => new(
        "Odalara en/boy ölçüsü ve odalar ile duvar kalınlıkları boyunca ölçü zincirleri " +
        "yerleştirir.",
        "Places width/depth dimensions in rooms and dimension chains running through rooms and wall " +
        "thicknesses.");
    
    public override string TabKey => "galvetec.mimari";

    public override string PanelKey => "mimari.olculendirme";

    public override string IconKey => "dimension_interior";

    public override Type SettingsType => typeof(InteriorDimensionSettings);

    public override CommandAvailability Availability =>
        new(RequiresActiveDocument: true, RequiresSelection: false, AllowedViews: ViewKind.PlanLike);

    /// <summary>
    /// Fills the list of dimension type names the settings offer; with no document, the list is
    /// left as it was.
    /// </summary>
    public override void PrepareSettings(ICommandContext context, object settings)
    {
        var document = ((IRevitCommandContext)context).Document;
        if (document is null)
        {
            return;
        }

        var interiorSettings = (InteriorDimensionSettings)settings;
        
        var options = new List<string>();
        // Only linear dimension type names are offered, without duplicates and sorted
        // case-insensitively by the current culture.
        options.AddRange(new FilteredElementCollector(document)
            .OfClass(typeof(DimensionType))
            .Cast<DimensionType>()
            .Where(dt => dt.StyleType == DimensionStyleType.Linear)
            .Select(dt => dt.Name)
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .Distinct()
            .OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase)
            .ToList());

        // Execute later matches DimensionTypeName against these names using an ordinal,
        // case-sensitive comparison.
        interiorSettings.AvailableDimensionTypes = options;
    }

    /// <summary>
    /// Chain rows show each gap between consecutive faces in centimetres plus the sum, while width
    /// and depth rows show only the total: faces at 0, 1200 and 3650 mm give "120 · 245  (Σ 365)".
    /// </summary>
    public override PreviewResult Preview(ICommandContext context, object settings)
    {
        var revit = (IRevitCommandContext)context;
        var interiorSettings = (InteriorDimensionSettings)settings;
        var model = ReadModel(revit, interiorSettings);
        
        var plan = InteriorDimensionPlanner.Plan(
            model.Rooms,
            model.Walls.Values.Select(w => w.Wall).ToList(),
            model.Points.Keys.ToArray(),
            interiorSettings);

        var rows = plan.Dimensions.Select(d => new PreviewRow(
            d.RoomName,
            KindLabel(context, d),
            d.Kind is not (InteriorDimensionKind.RoomWidth or InteriorDimensionKind.RoomDepth)
                ? string.Join(" · ", Intervals(d).Select(FormatCm)) + "  (Σ " + FormatCm(d.TotalMm) + ")"
                : FormatCm(d.TotalMm))).ToList();
        
        var warnings = Warnings(context, model, plan);
        // Counted regardless of ReplaceExisting, but the replacement warning is only added when
        // replacement will actually happen.
        var existing = FindOwnDimensions(revit.Document, revit.Document.ActiveView).Count;
        if (existing > 0 && interiorSettings.ReplaceExisting)
        {
            warnings.Add(L(context, $"Bu görünümdeki {existing} önceki GalveTec iç ölçüsü silinip yeniden oluşturulacak.",
                                    $"{existing} previous GalveTec interior dimensions in this view will be replaced."));
        }

        if (rows.Count == 0)
        {
            warnings.Add(L(context, "Ölçülendirilecek oda bulunamadı.", "No rooms to dimension."));
        }

        return new PreviewResult(DisplayName, rows, warnings);
    }

    public override ExecutionResult Execute(ICommandContext context, object settings)
    {
        var revit = (IRevitCommandContext)context;
        var interiorSettings = (InteriorDimensionSettings)settings;
        Document document = revit.Document;
        View view = document.ActiveView;
        
        var model = ReadModel(revit, interiorSettings);
        var plan = InteriorDimensionPlanner.Plan(
            model.Rooms,
            model.Walls.Values.Select(w => w.Wall).ToList(),
            model.Points.Keys.ToArray(),
            interiorSettings);

        // Returning here, before any deletion, leaves earlier stamped dimensions untouched when
        // the plan is empty.
        if (plan.Dimensions.Count == 0)
        {
            return ExecutionResult.Fail(
                new LocalizedText("Ölçülendirilecek oda bulunamadı.", "No rooms to dimension."),
                Warnings(context, model, plan));
        }

        var replaced = 0;
        if (interiorSettings.ReplaceExisting)
        {
            // Old stamped dimensions are deleted before any new ones are created, so the lookup
            // never picks up dimensions made in this run.
            var existing = FindOwnDimensions(document, view);
            if (existing != null && existing.Count > 0)
            {
                replaced = existing.Count;
                document.Delete(existing);
            }
        }

        // An empty name, or a name with no matching type, leaves this null, and the overload
        // without a type is used.
        var dimensionType = string.IsNullOrWhiteSpace(interiorSettings.DimensionTypeName)
            ? null
            : new FilteredElementCollector(document)
                .OfClass(typeof(DimensionType))
                .Cast<DimensionType>()
                .FirstOrDefault(dt => string.Equals(dt.Name, interiorSettings.DimensionTypeName, StringComparison.Ordinal));
            
        // A single resolver serves every planned dimension, so each wall's candidate faces are
        // read at most once per run.
        var faces = new FaceResolver(
            document,
            view,
            interiorSettings.Face,
            model.Walls,
            model.Points);
        // Dimension lines lie at the elevation of the view's level, in feet, or at 0 when the view
        // has no level.
        var z = view.GenLevel?.ProjectElevation ?? 0;
        var created = new List<string>();
        // Issues start with the same planning warnings that Preview shows; per-dimension problems
        // are appended below.
        var issues = Warnings(context, model, plan);

        foreach (InteriorDimension dimension in plan.Dimensions)
        {
            var label = dimension.RoomName + ": " + KindLabel(context, dimension);
            var references = new ReferenceArray();
            var missing = new List<string>();
            
            // Every face must resolve; one miss skips the whole dimension instead of creating a
            // chain with fewer references.
            foreach (FaceHit hit in dimension.Faces)
            {
                Reference? reference = faces.Resolve(hit);
                if (reference is not null)
                {
                    references.Append(reference);
                }
                else
                {
                    // Reports the Revit element id of the wall named by the hit's WallKey.
                    missing.Add(model.Walls[hit.WallKey].Element.Id.Value.ToString());
                }
            }

            if (missing.Count > 0)
            {
                issues.Add(L(context,
                    label + ": duvar yüzü referansı alınamadı (duvar " + string.Join(", ", missing.Distinct()) + "); ölçü atlandı.",
                    label + ": wall face reference unavailable (wall " + string.Join(", ", missing.Distinct()) + "); skipped."));
                continue;
            }

            try
            {
                // The line runs from the first to the last face position, so the planner's face
                // order sets its extent; LineMm is the fixed coordinate across the measured
                // direction.
                var from = dimension.Faces[0].PositionMm;
                var to = dimension.Faces[^1].PositionMm;
                var line = dimension.MeasuresAlongX
                    ? Line.CreateBound(Point(from, dimension.LineMm, z), Point(to, dimension.LineMm, z))
                    : Line.CreateBound(Point(dimension.LineMm, from, z), Point(dimension.LineMm, to, z));

                Dimension result = dimensionType is null
                    ? document.Create.NewDimension(view, line, references)
                    : document.Create.NewDimension(view, line, references, dimensionType);
                
                // Stamped straight after creation so a later run with ReplaceExisting finds and
                // replaces it.
                Mark(result);
                
                created.Add(label + " = " + FormatCm(dimension.TotalMm));
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException ex)
            {
                revit.LogError(Id + ": ölçü oluşturulamadı (" + label + ").", ex);
                issues.Add(label + ": " + ex.Message);
            }
        }

        revit.LogInfo(
            Id + ": oda=" + model.Rooms.Count + " duvar=" + model.Walls.Count + " eğik=" + model.SkewedWalls + " " +
            "plan=" + plan.Dimensions.Count + " oluşan=" + created.Count + " silinen=" + replaced + " sorun=" + issues.Count + " " +
            "yüz=" + interiorSettings.Face + " düzen=" + interiorSettings.Mode + " detay=" + interiorSettings.IncludeOpeningDetail + " nokta=" + model.Points.Count + " " +
            "tür=" + string.Join(",", plan.Dimensions.GroupBy(d => d.Kind).Select(g => $"{g.Key}:{g.Count()}")));

        // The run fails only when nothing was created; partial success still returns Ok with the
        // issues attached as Errors.
        if (created.Count == 0)
        {
            return ExecutionResult.Fail(
                new LocalizedText("Hiçbir iç ölçü oluşturulamadı.", "No interior dimensions could be created."),
                issues);
        }

        // For example, 12 created, 3 replaced and 2 issues give "12 interior dimensions created, 3
        // old ones replaced, 2 issues."
        return ExecutionResult.Ok(
            new LocalizedText(
                $"{created.Count} iç ölçü oluşturuldu"
                + (replaced > 0 ? $", {replaced} eski ölçü yenilendi" : "")
                + (issues.Count > 0 ? $", {issues.Count} sorun var." : "."),
                $"{created.Count} interior dimensions created"
                + (replaced > 0 ? $", {replaced} old ones replaced" : "")
                + (issues.Count > 0 ? $", {issues.Count} issues." : ".")),
            changed: created) with { Errors = issues.Count > 0 ? issues : null };
    }

    /// <summary>
    /// Walls come from the active view and rooms from the whole document, filtered by the view's
    /// level and, optionally, by the selection. All coordinates handed to the planner are in
    /// millimetres.
    /// </summary>
    private static Model ReadModel(IRevitCommandContext context, InteriorDimensionSettings settings)
    {
        Document document = context.Document;
        var view = document.ActiveView;
        var walls = new Dictionary<string, WallEntry>();
        var points = new Dictionary<InteriorDetailPoint, Reference>();
        var skewed = 0;
        // The cut plane elevation is only needed when scanning walls for opening detail.
        var cutZ = settings.IncludeOpeningDetail ? GridDimensionCommand.CutPlaneElevation(view) : (double?)null;
        var openings = settings.IncludeOpeningDetail
            ? new FilteredElementCollector(document, view.Id)
                .OfClass(typeof(FamilyInstance))
                .OfType<FamilyInstance>()
                .Where(f => f.Category?.Id.Value is (long)BuiltInCategory.OST_Doors or (long)BuiltInCategory.OST_Windows)
                .ToList()
            : new List<FamilyInstance>();

        foreach (Wall wall in new FilteredElementCollector(document, view.Id)
                         .OfCategory(BuiltInCategory.OST_Walls)
                         .WhereElementIsNotElementType()
                         .OfType<Wall>())
        {
            // Walls whose location is not a straight line, such as arcs, or that have no location
            // curve, are counted as skewed and left out.
            if (wall.Location is not LocationCurve { Curve: Line line })
            {
                skewed++;
                continue;
            }

            WallAxis axis;
            if (Math.Abs(line.Direction.X) > AxisTolerance)
            {
                axis = WallAxis.Horizontal;
            }
            else if (Math.Abs(line.Direction.Y) > AxisTolerance)
            {
                axis = WallAxis.Vertical;
            }
            else
            {
                skewed++;
                continue;
            }

            // Projects a point onto the wall's own direction and converts the result from feet to
            // millimetres.
            Func<XYZ, double> along = point => UnitConversion.FeetToMm(axis == WallAxis.Horizontal ? point.X : point.Y);
            
            // A wall whose side faces cannot be read is dropped without being counted as skewed.
            if (FacePositions(wall, axis, settings.Face) is not (var start, var end))
            {
                continue;
            }

            var startAlong = along(line.GetEndPoint(0));
            var endAlong = along(line.GetEndPoint(1));
            
            var key = wall.Id.Value.ToString();
            
            // Start and end are ordered so the extent is always min..max: a wall drawn from x =
            // 5000 to x = 1000 mm is stored as 1000..5000.
            walls[key] = new WallEntry(
                wall,
                new InteriorWall(key, axis, Math.Min(startAlong, endAlong), Math.Max(startAlong, endAlong), start, end));

            if (settings.IncludeOpeningDetail)
            {
                AddDetailPoints(points, document, wall, line, key, axis, cutZ, openings);
            }
        }

        HashSet<ElementId>? selected = null;
        if (settings.OnlySelectedRooms && context.UiDocument is not null)
        {
            selected = context.UiDocument.Selection.GetElementIds()
                .Select(document.GetElement)
                .OfType<Room>()
                .Select(r => r.Id)
                .ToHashSet();
        }

        // A selection with no rooms in it is treated as no filter, so all rooms on the level are
        // dimensioned rather than none.
        if (selected is { Count: 0 })
        {
            selected = null;
        }

        var rooms = new List<InteriorRoom>();
        var unplaced = 0;
        // When the view has no level, rooms from every level pass the filter.
        var levelId = view.GenLevel?.Id;
        
        foreach (Room room in new FilteredElementCollector(document)
                         .OfCategory(BuiltInCategory.OST_Rooms)
                         .WhereElementIsNotElementType()
                         .OfType<Room>()
                         .Where(r => levelId is null || r.LevelId == levelId)
                         .Where(r => selected is null || selected.Contains(r.Id)))
        {
            // Rooms with zero area or no location point are counted as unplaced, which drives the
            // unplaced-rooms warning.
            if (room.Area <= 0 || room.Location is not LocationPoint { Point: { } point })
            {
                unplaced++;
                continue;
            }

            // Only the first boundary loop is used. Skip(1) drops each tessellated segment's start
            // point, which repeats the previous segment's end, so the outline has no consecutive
            // duplicates. A missing boundary gives an empty outline.
            IList<IList<BoundarySegment>>? boundary = room.GetBoundarySegments(new SpatialElementBoundaryOptions());
            var outline = (boundary?.FirstOrDefault()
                        ?.SelectMany<BoundarySegment, XYZ>(segment => segment.GetCurve().Tessellate().Skip(1))
                        .Select(UnitConversion.ToPoint2DMm)
                        .ToList()) ?? new List<Point2D>();
            var department = room.get_Parameter(BuiltInParameter.ROOM_DEPARTMENT)?.AsString();
            
            // The label is the department followed by the number in brackets: department "A" with
            // number "12" gives "A (12)", and without a department it is just "12".
            rooms.Add(new InteriorRoom(
                room.Id.Value.ToString(),
                string.IsNullOrWhiteSpace(department) ? room.Number : department + " (" + room.Number + ")",
                UnitConversion.ToPoint2DMm(point),
                outline));
        }

        return new Model(rooms, walls, points, skewed, unplaced);
    }

    /// <summary>
    /// Scans one wall for the doors and windows it hosts and for its ends, storing each found
    /// reference under an InteriorDetailPoint tied to the wall key.
    /// </summary>
    private static void AddDetailPoints(
        Dictionary<InteriorDetailPoint, Reference> points,
        Document document,
        Wall wall,
        Line line,
        string key,
        WallAxis axis,
        double? cutZ,
        List<FamilyInstance> openings)
    {
        // Unlike ReadModel's projection, these return raw coordinates in feet, without conversion.
        Func<XYZ, double> along = axis == WallAxis.Horizontal ? p => p.X : p => p.Y;
        Func<XYZ, double> across = axis == WallAxis.Horizontal ? p => p.Y : p => p.X;
        GridDimensionCommand.WallScan scan;
        // A scan that throws or returns null adds no detail points, but the wall stays in the
        // model.
        try
        {
            scan = GridDimensionCommand.ScanWall(
                wall,
                line,
                along,
                across,
                cutZ,
                openings.Where(f => f.Host?.Id == wall.Id)
                        .Select(f => f.get_BoundingBox(null))
                        .Where(b => b is not null).ToList());
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException)
        {
            return;
        }

        if (scan is null)
        {
            return;
        }

        // The counter is shared by both loops, so keys stay unique within a wall: two jambs and
        // two ends give ":s0", ":s1", ":u2", ":u3" after the wall id.
        var i = 0;
        foreach (GridDimensionCommand.FacadeReference jamb in GridDimensionCommand.PairJambs(document, scan, along))
        {
            points[new InteriorDetailPoint(key + ":s" + i++, key, jamb.AlongMm, DetailPointKind.Opening)] = jamb.Reference;
        }

        foreach (GridDimensionCommand.FacadeReference end in scan.Ends)
        {
            points[new InteriorDetailPoint(key + ":u" + i++, key, end.AlongMm, DetailPointKind.WallEnd)] = end.Reference;
        }
    }

    /// <summary>
    /// Returns the across-wall coordinates, in millimetres, of the two outer faces, or, for
    /// FinishFace when layer data exists, of a band measured from the exterior face. Null means the
    /// faces could not be read.
    /// </summary>
    private static (double Start, double End)? FacePositions(Wall wall, WallAxis axis, InteriorFaceKind kind)
    {
        Func<XYZ, double> across = p => axis == WallAxis.Horizontal ? p.Y : p.X;
        try
        {
            var exterior = SideFacePositions(wall, ShellLayerType.Exterior, across);
            var interior = SideFacePositions(wall, ShellLayerType.Interior, across);
            if (exterior.Count == 0 || interior.Count == 0)
            {
                return null;
            }

            // Several faces per side are averaged to find the wall's centre, and the face farthest
            // from that centre is taken on each side.
            var middle = (exterior.Average() + interior.Average()) / 2;
            var first = exterior.MaxBy(v => Math.Abs(v - middle));
            var second = interior.MaxBy(v => Math.Abs(v - middle));
            
            if (kind == InteriorFaceKind.FinishFace && WallCoreFaces.Layers(wall) is (var offset, var thickness, _))
            {
                // The sign points from the exterior face toward the interior one. With the
                // exterior at 0 ft, the interior at 1 ft, offset 0.1 and thickness 0.6, near is
                // 0.1 and far is 0.7, giving 30.48..213.36 mm.
                var sign = Math.Sign(second - first);
                var near = first + sign * offset;
                var far = first + sign * (offset + thickness);
                return (UnitConversion.FeetToMm(Math.Min(near, far)), UnitConversion.FeetToMm(Math.Max(near, far)));
            }

            return (UnitConversion.FeetToMm(Math.Min(first, second)), UnitConversion.FeetToMm(Math.Max(first, second)));
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException)
        {
            return null;
        }
    }

    /// <summary>
    /// Non-planar faces are ignored; the values stay in feet.
    /// </summary>
    private static List<double> SideFacePositions(Wall wall, ShellLayerType side, Func<XYZ, double> across)
    {
        var result = new List<double>();
        foreach (Reference reference in HostObjectUtils.GetSideFaces(wall, side))
        {
            if (wall.GetGeometryObjectFromReference(reference) is PlanarFace face)
            {
                result.Add(across(face.Origin));
            }
        }
        return result;
    }
    
    /// <summary>
    /// Shared by Preview and Execute so both show the same planning warnings.
    /// </summary>
    private static List<string> Warnings(ICommandContext context, Model model, InteriorDimensionPlan plan)
    {
        var output = new List<string>();
        
        if (plan.Skipped.Count > 0)
        {
            output.Add(L(context,
                "Bir yönünde eksenlere paralel duvar bulunamadığı için ölçülmeyen odalar (eğik duvar, oda ayırıcı " +
                "çizgi ya da kolonla sınırlı olabilir): " + string.Join(", ", plan.Skipped.Select(s => s.RoomName)),
                "Rooms not dimensioned because no axis-parallel wall was found on one side (may be bounded by a " +
                "skewed wall, a room separator or a column): " + string.Join(", ", plan.Skipped.Select(s => s.RoomName))));
        }
        
        if (model.SkewedWalls > 0)
        {
            output.Add(L(context,
                $"{model.SkewedWalls} eğik ya da yay biçimli duvar bu sürümde ölçüye girmiyor.",
                $"{model.SkewedWalls} skewed or curved walls are not dimensioned in this version."));
        }
        
        if (model.UnplacedRooms > 0)
        {
            output.Add(L(context,
                $"{model.UnplacedRooms} yerleştirilmemiş ya da kapanmamış oda atlandı.",
                $"{model.UnplacedRooms} unplaced or unenclosed rooms were skipped."));
        }
        
        return output;
    }

    /// <summary>
    /// n faces give n − 1 gaps: positions 0, 900 and 2900 yield 900 and 2000.
    /// </summary>
    private static IEnumerable<double> Intervals(InteriorDimension dimension)
    {
        for (var index = 1; index < dimension.Faces.Count; index++)
        {
            yield return dimension.Faces[index].PositionMm - dimension.Faces[index - 1].PositionMm;
        }
    }

    /// <summary>
    /// Any kind without its own arm falls back to the plain chain label for its direction.
    /// </summary>
    private static string KindLabel(ICommandContext context, InteriorDimension dimension) => dimension.Kind switch
    {
        InteriorDimensionKind.RoomWidth => L(context, "en", "width"),
        InteriorDimensionKind.RoomDepth => L(context, "boy", "depth"),
        InteriorDimensionKind.ChainDetail when dimension.MeasuresAlongX => L(context, "yatay zincir — kapı/pencere detayı", "horizontal chain — door/window detail"),
        InteriorDimensionKind.ChainDetail => L(context, "düşey zincir — kapı/pencere detayı", "vertical chain — door/window detail"),
        InteriorDimensionKind.OpeningDetail when dimension.MeasuresAlongX => L(context, "yatay kapı/pencere detayı", "horizontal door/window detail"),
        InteriorDimensionKind.OpeningDetail => L(context, "düşey kapı/pencere detayı", "vertical door/window detail"),
        _ when dimension.MeasuresAlongX => L(context, "yatay zincir", "horizontal chain"),
        _ => L(context, "düşey zincir", "vertical chain")
    };

    /// <summary>
    /// X and Y are converted from millimetres to feet, while Z is already in feet.
    /// </summary>
    private static XYZ Point(double xMm, double yMm, double zFeet) =>
        new(UnitConversion.MmToFeet(xMm), UnitConversion.MmToFeet(yMm), zFeet);

    /// <summary>
    /// Rounds half away from zero: 1234.9 mm gives 123, 1235 gives 124 and −1235 gives −124.
    /// </summary>
    private static string FormatCm(double mm)
    {
        var cm = (long)Math.Round(mm / 10d, MidpointRounding.AwayFromZero);
        return cm.ToString();
    }

    /// <summary>
    /// Reuses the schema when it is already registered; otherwise builds one with public read and
    /// write access and a single string field.
    /// </summary>
    private static Schema EnsureSchema()
    {
        Schema? existing = Schema.Lookup(SchemaGuid);
        if (existing is not null)
        {
            return existing;
        }
        var builder = new SchemaBuilder(SchemaGuid);
        builder.SetSchemaName("GalveTecInteriorDimensions");
        builder.SetReadAccessLevel(AccessLevel.Public);
        builder.SetWriteAccessLevel(AccessLevel.Public);
        builder.AddSimpleField("CommandId", typeof(string));
        return builder.Finish();
    }

    private void Mark(Dimension dimension)
    {
        var data = new Entity(EnsureSchema());
        data.Set("CommandId", Id);
        dimension.SetEntity(data);
    }

    /// <summary>
    /// With no registered schema, no stamped dimension can exist. Only dimensions in the given view
    /// whose CommandId equals this command's Id are returned.
    /// </summary>
    private ICollection<ElementId> FindOwnDimensions(Document document, View view)
    {
        Schema? schema = Schema.Lookup(SchemaGuid);
        if (schema is null)
        {
            return new List<ElementId>();
        }
        var ids = new List<ElementId>();
        ids.AddRange(new FilteredElementCollector(document, view.Id)
                         .OfClass(typeof(Dimension))
                         .Where(d =>
                         {
                             Entity? data = d.GetEntity(schema);
                             return data is not null && data.IsValid() && data.Get<string>("CommandId") == Id;
                         })
                         .Select(d => d.Id));
        return ids;
    }

    /// <summary>
    /// Any language other than Turkish gets the English text.
    /// </summary>
    private static string L(ICommandContext context, string tr, string en) =>
        context.Language == AppLanguage.Turkish ? tr : en;

    /// <summary>
    /// Pairs the Revit wall with the planner's view of it, so face references can be read from the
    /// element.
    /// </summary>
    private sealed record WallEntry(Wall Element, InteriorWall Wall);

    private sealed record Model(
        List<InteriorRoom> Rooms,
        Dictionary<string, WallEntry> Walls,
        Dictionary<InteriorDetailPoint, Reference> Points,
        int SkewedWalls,
        int UnplacedRooms);

    /// <summary>
    /// Planlayıcının istediği yüz konumlarını duvar yüzü ya da kapı/pencere
    /// noktası referanslarına çevirir. İstenen konumun ±2 mm içinde eşleşen
    /// yüz yoksa referans çözülmez — ölçü atlanır ve görünür bir sorun olarak
    /// raporlanır.
    /// </summary>
    private sealed class FaceResolver(
        Document document,
        View view,
        InteriorFaceKind kind,
        Dictionary<string, WallEntry> walls,
        Dictionary<InteriorDetailPoint, Reference> points)
    {
        /// <summary>
        /// Lets Resolve find detail point references directly by the planner's PointKey string.
        /// </summary>
        private readonly Dictionary<string, Reference> _pointsByKey = points.ToDictionary(p => p.Key.Key, p => p.Value, StringComparer.Ordinal);
        private readonly WallCoreFaces _core = new(document, view);
        /// <summary>
        /// Candidate faces per wall key, filled on first use.
        /// </summary>
        private readonly Dictionary<string, List<(double Along, Reference Reference)>> _cache = new();

        /// <summary>
        /// Point hits return their stored reference. Wall hits take the nearest candidate and
        /// accept it only within 2 mm: for a request at 3000 mm, a candidate at 2999.2 wins, while
        /// a nearest one at 3002.5 gives null.
        /// </summary>
        public Reference? Resolve(FaceHit face)
        {
            var wallKey = face.WallKey;
            var pointKey = face.PointKey;
            if (pointKey != null)
            {
                return _pointsByKey.GetValueOrDefault(pointKey);
            }

            if (!walls.TryGetValue(wallKey, out WallEntry entry))
            {
                return null;
            }
            
            if (!_cache.TryGetValue(wallKey, out List<(double Along, Reference Reference)> candidates))
            {
                _cache[wallKey] = candidates = Candidates(entry);
            }
            
            // With no candidates, FirstOrDefault returns a default tuple whose reference is null,
            // so the wall resolves to null.
            var (position, reference) = candidates.OrderBy(c => Math.Abs(c.Along - face.PositionMm)).FirstOrDefault();
            
            return reference is not null && Math.Abs(position - face.PositionMm) <= 2 ? reference : null;
        }

        private List<(double Along, Reference Reference)> Candidates(WallEntry entry)
        {
            Func<XYZ, double> across = entry.Wall.Axis == WallAxis.Horizontal ? p => p.Y : p => p.X;
            
            // FinishFace with layer data uses the references from WallCoreFaces; otherwise the
            // exterior and interior side faces are used, with their positions in millimetres.
            if (kind == InteriorFaceKind.FinishFace
                && WallCoreFaces.Layers(entry.Element).HasValue)
            {
                return _core.References(entry.Element, across).ToList();
            }
            
            var result = new List<(double Along, Reference Reference)>();
            foreach (ShellLayerType side in new[] { ShellLayerType.Exterior, ShellLayerType.Interior })
            {
                foreach (Reference reference in HostObjectUtils.GetSideFaces(entry.Element, side))
                {
                    if (entry.Element.GetGeometryObjectFromReference(reference) is PlanarFace face)
                    {
                        result.Add((UnitConversion.FeetToMm(across(face.Origin)), reference));
                    }
                }
            }
            return result;
        }
    }
}
