/*
 * Draws a regulation report as Revit area plans. For each level in the report it reuses or creates
 * a FAR plan and a 30% plan on the gross area scheme, and, when a second scheme exists, a units
 * plan. Draw runs the sequence in this order: pick the schemes, delete old plans, bind the shared
 * parameters, then for each level clear earlier output, draw boundary lines, place and stamp
 * areas, tag them, colour them, add breakdown notes and fit the crop. Every line and area it
 * creates carries Marker in its comments parameter, which lets the next run find and delete it.
 * Failures are collected as notes in the returned Drawn and are not thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Exceptions;
using GalveTec.Contracts.Localization;
using GalveTec.Core.Regulation;
using ApplicationException = Autodesk.Revit.Exceptions.ApplicationException;

namespace GalveTec.Revit.Adapter.Services;

/// <summary>
/// Emsal ve %30 hesabını Revit alan planı olarak çizer. Her alan kendi odasının yerine konur ve
/// proje parametreleriyle damgalanır; alan planındaki toplam hesabın rakamıyla karşılaştırılır ve
/// renk şeması emsale giren/girmeyen ayrımını gösterir.
/// </summary>
public static class CalculationAreas
{
    /// <summary>Kendi çizdiğimiz öğeleri yorum parametresinden tanımak için.</summary>
    public const string Marker = "GalveTec";

    /// <summary>Revit'in iç alan birimi (ft²) → m².</summary>
    private const double SquareFeetToM2 = 0.09290304;

    /// <summary>Her amaç için aranan görünüm şablonu adları, sırayla.</summary>
    public static readonly IReadOnlyDictionary<CalculationViewPurpose, string[]> TemplateNames =
        new Dictionary<CalculationViewPurpose, string[]>
        {
            [CalculationViewPurpose.Emsal] = ["WF_Emsal"],
            [CalculationViewPurpose.ThirtyPercent] = ["WF_%30", "WF_Yüzde30", "WF_Yuzde30"],
            [CalculationViewPurpose.Units] = ["WF_Bağımsız Bölüm", "WF_Bagimsiz Bolum"],
        };

    /// <summary>
    /// Plan name prefixes for each purpose, Turkish first and English second. Draw builds plan
    /// names inline from these same strings plus the level name.
    /// </summary>
    public static readonly IReadOnlyDictionary<CalculationViewPurpose, string[]> ViewPrefixes =
        new Dictionary<CalculationViewPurpose, string[]>
        {
            [CalculationViewPurpose.Emsal] = ["WF Emsal · ", "WF FAR · "],
            [CalculationViewPurpose.ThirtyPercent] = ["WF %30 · ", "WF 30% · "],
            [CalculationViewPurpose.Units] = ["WF Bağımsız Bölüm · ", "WF Units · "],
        };

    /// <summary>
    /// Colour scheme names for each purpose, Turkish first. Draw passes the string that matches the
    /// active language to ApplyColorScheme.
    /// </summary>
    public static readonly IReadOnlyDictionary<CalculationViewPurpose, string[]> SchemeNames =
        new Dictionary<CalculationViewPurpose, string[]>
        {
            [CalculationViewPurpose.Emsal] = ["WF Emsal Taraması", "WF FAR Hatch"],
            [CalculationViewPurpose.ThirtyPercent] = ["WF %30 Taraması", "WF 30% Hatch"],
            [CalculationViewPurpose.Units] = ["WF Bağımsız Bölüm Renkleri", "WF Unit Colours"],
        };

    /// <summary>
    /// Eight fill colours for unit colour schemes, picked by entry index modulo eight, so the ninth
    /// unit reuses the first colour.
    /// </summary>
    private static readonly Color[] Palette =
    [
        new(198, 224, 180), new(255, 230, 153), new(189, 215, 238), new(244, 204, 204),
        new(226, 210, 240), new(255, 214, 165), new(204, 235, 235), new(230, 230, 200),
    ];

    /// <summary>
    /// roomsByKey resolves the report's room keys to rooms, and boxes supply the breakdown text for
    /// each level. The result counts the plans touched, the areas kept and the boundary lines
    /// drawn, together with every note gathered along the way. Revit only accepts these document
    /// changes inside an open transaction.
    /// </summary>
    public static Drawn Draw(Document document, Application application, RegulationReport report,
        IReadOnlyDictionary<string, Room> roomsByKey, IReadOnlyList<CalculationBox> boxes,
        AppLanguage language)
    {
        // Notes from every step and every level collect here. Some are Turkish no matter which
        // language is chosen.
        var notes = new List<string>();
        var turkish = language == AppLanguage.Turkish;
        // Without a gross scheme nothing is drawn. A missing units scheme only skips the units
        // plans further down.
        var (gross, units) = Schemes(document, notes);
        if (gross is null)
        {
            return new Drawn(0, 0, 0, [.. notes, turkish
                ? "Projede brüt bina alan şeması yok; alan planı üretilemedi."
                : "No gross building area scheme in the project."]);
        }

        // The sample area is taken before any area is cleared or placed, so it is a pre-existing
        // area of the project, or null when there is none.
        RemoveLegacyPlans(document);
        var sample = BindAreaParameters(document, application);
        var boundary = RegulationCollector.RoomBoundary(document, notes);
        var views = 0;
        var areas = 0;
        var lines = 0;
        // The report can hold several rows for one level; grouping on LevelKey merges them into a
        // single set of plans.
        foreach (var group in report.Levels.GroupBy(l => l.LevelKey))
        {
            // The key must parse as a long element id that resolves to a Level. Any other key
            // skips the group with no note.
            if (!long.TryParse(group.Key, out var id) || document.GetElement(new ElementId(id)) is not Level level)
            {
                continue;
            }
            var levelRows = group.ToList();
            // Each room referenced by a deduction on this level is taken once. Keys missing from
            // roomsByKey drop out through OfType<Room>.
            var rooms = levelRows.SelectMany(l => l.Deductions).SelectMany(d => d.RoomKeys).Distinct()
                .Select(key => roomsByKey.GetValueOrDefault(key)).OfType<Room>().ToList();
            // The room keys of the deductions that count toward 30% later decide which areas get
            // tagged on the 30% plan.
            var thirtyKeys = levelRows.SelectMany(l => l.Deductions).Where(d => d.CountsTowardsThirtyPercent)
                .SelectMany(d => d.RoomKeys).ToHashSet();
            // These are the rooms of units on this level that have an empty area kind, which are
            // treated as included in FAR. A room that belongs to two units appears once for each
            // unit.
            var unitRooms = report.Units
                .SelectMany(u => u.RoomKeys.Select(key => (unit: u, room: roomsByKey.GetValueOrDefault(key))))
                .Where(p => p.room is not null && p.room.LevelId == level.Id)
                .Select(p => (p.unit, room: p.room!)).ToList()
                .Where(p => UnitParameters.Text(p.room, UnitParameters.AreaKind).Length == 0)
                .ToList();

            // The plan name is the only lookup key. A run in the other language therefore creates
            // a second, separate set of plans.
            var farPlan = EnsureAreaPlan(document, gross, level,
                (turkish ? "WF Emsal · " : "WF FAR · ") + level.Name,
                CalculationViewPurpose.Emsal, notes);
            var percentPlan = EnsureAreaPlan(document, gross, level,
                (turkish ? "WF %30 · " : "WF 30% · ") + level.Name,
                CalculationViewPurpose.ThirtyPercent, notes);
            // Both plans are counted whether they were created or reused.
            views += 2;
            // Earlier output has to go before drawing; otherwise old lines and areas would overlap
            // the new ones.
            ClearOurs(document, gross, level, farPlan, percentPlan);

            // A fresh sketch plane at the level's plane is created for each level on every run,
            // and every boundary line on this level is drawn on it.
            var sketch = SketchPlane.Create(document, level.GetPlaneReference());
            var drawer = new Drawer(document, sketch, level.Elevation, notes);
            // Lines and areas go only into the FAR plan. The 30% plan shares its scheme and level
            // and here receives only tags, notes and colours.
            lines += drawer.FloorOutline(farPlan, level);
            foreach (var room in rooms)
            {
                lines += drawer.RoomLoops(farPlan, room, boundary);
            }

            // Each area is placed at its room's location point and takes whatever region the
            // boundary lines enclose around that point. Rooms that have no point, or where NewArea
            // fails, give null and are skipped.
            var placed = new List<Area>();
            foreach (var room in rooms)
            {
                var area = drawer.Place(farPlan, room, sample);
                if (area is not null)
                {
                    // The room's own area kind becomes the area's kind label and, for generically
                    // named rooms, its name.
                    Stamp(area, room, UnitParameters.Text(room, UnitParameters.AreaKind));
                    placed.Add(area);
                }
            }

            var included = new List<Area>();
            foreach (var (unit, room) in unitRooms)
            {
                var area = drawer.Place(farPlan, room, sample);
                if (area is not null)
                {
                    // Stamp may have named the area after the room; the fixed label set next
                    // overrides that name.
                    Stamp(area, room, turkish ? "Emsale dahil" : "FAR included");
                    area.Name = turkish ? "EMSALE DAHİL" : "FAR INCLUDED";
                    included.Add(area);
                }
            }

            // Regeneration computes the Area values. An included area under 1e-9 ft² encloses
            // nothing and is deleted. Only included areas are checked here; zero-size placed areas
            // stay but Tags skips them.
            document.Regenerate();
            var zero = included.Where(a => a.IsValidObject && a.Area <= 0.000000001d).Select(a => a.Id).ToList();
            if (zero.Count > 0)
            {
                document.Delete(zero);
            }

            // Areas deleted just above become invalid objects and leave the list here, so they are
            // not counted or summed.
            included.RemoveAll(a => !a.IsValidObject);
            areas += placed.Count + included.Count;
            drawer.Tags(farPlan, placed.Concat(included));
            // SourceKey returns the room element id that Stamp wrote, so an area is tagged on the
            // 30% plan only when that id string is one of the 30% room keys.
            drawer.Tags(percentPlan, placed.Where(a => thirtyKeys.Contains(SourceKey(a))));

            // Colour fills need the area kind shared parameter to exist in the document. Without
            // it both plans stay uncoloured and no note is added.
            var kindParameter = Autodesk.Revit.DB.SharedParameterElement.Lookup(document, UnitParameters.AreaKind.Guid)?.Id;
            if (kindParameter is not null)
            {
                var includeLabel = turkish ? "Emsale dahil" : "FAR included";
                // The FAR scheme gets one entry per distinct deduction kind plus the included
                // label; the 30% scheme gets only the kinds that count toward 30%.
                var farLabels = levelRows
                    .SelectMany(l => l.Deductions).Select(d => d.KindLabel).Distinct().Append(includeLabel).ToList();
                var percentLabels = levelRows
                    .SelectMany(l => l.Deductions).Where(d => d.CountsTowardsThirtyPercent)
                    .Select(d => d.KindLabel).Distinct().ToList();

                ApplyColorScheme(document, gross, farPlan,
                    turkish ? "WF Emsal Taraması" : "WF FAR Hatch", kindParameter, farLabels, true, notes);
                ApplyColorScheme(document, gross, percentPlan,
                    turkish ? "WF %30 Taraması" : "WF 30% Hatch", kindParameter, percentLabels, true, notes);
            }

            // Breakdown uses the extents that this level's drawer has gathered, so the notes on
            // both plans sit at the same spot to the right of the drawing.
            drawer.Breakdown(farPlan, Text(boxes, "emsal", group.Key), level);
            drawer.Breakdown(percentPlan, Text(boxes, "yuzde30", group.Key), level);
            // Cropping runs after the notes exist so that the crop can enclose them.
            FitCrop(document, farPlan, notes);
            FitCrop(document, percentPlan, notes);

            var planArea = placed.Concat(included).Sum(a => a.Area) * SquareFeetToM2;
            var computed = levelRows.Sum(l => l.GrossM2);
            // The tolerance is the larger of 1 m² and 2%. For a computed 400 m² it is 8 m², so a
            // plan total of 390 m² (off by 10 m²) adds a note; for a computed 30 m² it stays at 1
            // m².
            if (Math.Abs(planArea - computed) > Math.Max(1, computed * 0.02))
            {
                notes.Add(turkish
                    ? $"{level.Name}: alan planındaki toplam {planArea:N2} m², hesaptaki kat brütü {computed:N2} m². Sınır çizgilerinde açık kalan yer ya da Area konmamış bölge olabilir."
                    : $"{level.Name}: area plan total {planArea:N2} m², computed level gross {computed:N2} m². Check for open boundaries or regions without an area.");
            }

            // A units plan is made only when a second scheme exists and this level has unit rooms
            // with no area kind.
            if (units is not null && unitRooms.Count > 0)
            {
                var unitPlan = EnsureAreaPlan(document, units, level,
                    (turkish ? "WF Bağımsız Bölüm · " : "WF Units · ") + level.Name, CalculationViewPurpose.Units, notes);
                views++;
                ClearOurs(document, units, level, unitPlan);
                var areasByUnit = new Dictionary<string, (UnitRow unit, List<Area> areas)>();
                // Each unit room gets its own offset outline. The lines must exist, and the
                // document be regenerated, before NewArea can find a closed region.
                foreach (var (unit, room) in unitRooms)
                {
                    lines += drawer.OffsetLoop(unitPlan, room, boundary);
                }

                document.Regenerate();
                foreach (var (unit, room) in unitRooms)
                {
                    var area = drawer.Place(unitPlan, room, sample);
                    if (area is not null)
                    {
                        Stamp(area, room, "");
                        // Areas are grouped by unit label. The tuple holds a reference to the
                        // list, so adding through entry changes the list stored in the dictionary.
                        if (!areasByUnit.TryGetValue(unit.Label, out var entry))
                        {
                            entry = (unit, []);
                            areasByUnit[unit.Label] = entry;
                        }

                        entry.areas.Add(area);
                        areas++;
                    }
                }

                document.Regenerate();
                drawer.Tags(unitPlan, areasByUnit.Values.SelectMany(e => e.areas));

                // Units are coloured by unit number with solid palette fills. Only units that
                // received at least one area get an entry.
                var unitParameter = Autodesk.Revit.DB.SharedParameterElement.Lookup(document, UnitParameters.UnitNo.Guid)?.Id;
                if (unitParameter is not null)
                {
                    ApplyColorScheme(document, units, unitPlan,
                        turkish ? "WF Bağımsız Bölüm Renkleri" : "WF Unit Colours", unitParameter,
                        areasByUnit.Values.Select(e => e.unit.UnitNo).Distinct().ToList(), false, notes);
                }

                FitCrop(document, unitPlan, notes);

                foreach (var entry in areasByUnit.Values)
                {
                    var area = entry.areas.Sum(a => a.IsValidObject ? a.Area : 0) * SquareFeetToM2;
                    // The tolerance is the larger of 0.5 m² and 2%. For an 80 m² unit it is 1.6
                    // m². Areas that have become invalid count as zero.
                    if (Math.Abs(area - entry.unit.GrossM2) > Math.Max(0.5, entry.unit.GrossM2 * 0.02))
                    {
                        notes.Add(turkish
                            ? $"{entry.unit.Label} nolu bağımsız bölüm: alan planı brütü {area:N2} m², hesap {entry.unit.GrossM2:N2} m²."
                            : $"Unit {entry.unit.Label}: area plan gross {area:N2} m², computed {entry.unit.GrossM2:N2} m².");
                    }
                }
            }
        }

        return new Drawn(views, areas, lines, notes);
    }

    /// <summary>
    /// Brüt alan şeması ("WF Emsal…" adlısı, yoksa ilk brüt bina alanı şeması) ve bağımsız bölüm
    /// şeması ("WF Bağımsız…" adlısı, yoksa brütten farklı ilk şema).
    /// </summary>
    public static (AreaScheme? gross, AreaScheme? units) Schemes(Document document, List<string> notes)
    {
        // When gross is null, units falls back to any scheme at all, since the second condition
        // holds for every scheme.
        var all = new Autodesk.Revit.DB.FilteredElementCollector(document).OfClass(typeof(AreaScheme))
            .Cast<AreaScheme>().ToList();
        var gross = all.FirstOrDefault(s => s.Name.StartsWith("WF Emsal", StringComparison.OrdinalIgnoreCase))
                    ?? all.FirstOrDefault(s => s.IsGrossBuildingArea);
        var units = all.FirstOrDefault(s => s.Name.StartsWith("WF Bağımsız", StringComparison.OrdinalIgnoreCase))
                    ?? all.FirstOrDefault(s => gross is null || s.Id != gross.Id);
        if (units is null)
        {
            // This note is only ever Turkish.
            notes.Add("Projede ikinci bir alan şeması yok; bağımsız bölüm alan planı üretilmedi.");
        }

        return (gross, units);
    }

    private static ViewPlan EnsureAreaPlan(Document document, AreaScheme scheme, Level level,
        string name, CalculationViewPurpose purpose, List<string> notes)
    {
        // The lookup covers every non-template plan of this name, whatever its scheme or level.
        var view = new Autodesk.Revit.DB.FilteredElementCollector(document).OfClass(typeof(ViewPlan))
            .Cast<ViewPlan>().FirstOrDefault(v => !v.IsTemplate && v.Name == name);
        var fresh = view is null;
        if (view is null)
        {
            view = ViewPlan.CreateAreaPlan(document, scheme.Id, level.Id);
            view.Name = name;
        }

        ApplyTemplate(document, view, purpose, notes);
        // The 1:100 scale is set only on newly created plans and only when their template does not
        // control scale. A failure is ignored.
        if (fresh && !Controls(document, view, BuiltInParameter.VIEW_SCALE, BuiltInParameter.VIEW_SCALE_PULLDOWN_METRIC))
        {
            TrySet(() => view.Scale = 100);
        }

        return view;
    }

    /// <summary>
    /// Amaca uygun şablonu (yoksa görünüm türünün varsayılanını) uygular; görünümde başka,
    /// bize ait olmayan bir şablon varsa ona dokunmaz.
    /// </summary>
    public static void ApplyTemplate(Document document, View view, CalculationViewPurpose purpose,
        List<string> notes)
    {
        // The purpose template is the first one FindTemplate matches, otherwise the default
        // template of the view's family type.
        var name = view.Name;
        var family = document.GetElement(view.GetTypeId()) as ViewFamilyType;
        var builtInDefault = family?.DefaultTemplateId ?? ElementId.InvalidElementId;
        var purposeTemplate = FindTemplate(document, purpose)
                              ?? (builtInDefault != ElementId.InvalidElementId ? document.GetElement(builtInDefault) as View : null);
        var current = view.ViewTemplateId;
        // hasOther is true when the view already uses a template that is neither the type default,
        // nor the purpose template, nor one of the named templates. Such a template is left alone;
        // for example, a view on a user's own plan template keeps it.
        var hasOther = current != ElementId.InvalidElementId && current != builtInDefault
                       && (purposeTemplate == null || current != purposeTemplate.Id)
                       && !IsWfTemplate(document.GetElement(current) as View);
        if (purposeTemplate is not null && !hasOther && current != purposeTemplate.Id)
        {
            try
            {
                // A template for another view type is not valid here, so it is reported instead of
                // being set.
                if (view.IsValidViewTemplate(purposeTemplate.Id))
                {
                    view.ViewTemplateId = purposeTemplate.Id;
                }
                else
                {
                    notes.Add($"{name}: '{purposeTemplate.Name}' şablonu bu görünüme uymuyor (alan planı şablonu olmalı).");
                }
            }
            catch (ApplicationException exception)
            {
                notes.Add($"{name}: '{purposeTemplate.Name}' şablonu uygulanamadı ({exception.Message}).");
            }
        }
    }

    public static View? FindTemplate(Document document, CalculationViewPurpose purpose)
    {
        // An exact name match, ignoring case, wins first. Otherwise a template named after one of
        // the names with a following "_" or space is taken, the shortest first: "WF_Emsal_A" (10
        // chars) beats "WF_Emsal 1:200" (14 chars).
        var names = TemplateNames[purpose];
        var templates = new Autodesk.Revit.DB.FilteredElementCollector(document).OfClass(typeof(View))
            .Cast<View>().Where(v => v.IsTemplate).ToList();
        return templates.FirstOrDefault(v => names.Any(n => string.Equals(v.Name, n, StringComparison.CurrentCultureIgnoreCase)))
               ?? templates.Where(v => names.Any(n => NamedAfter(v.Name, n))).OrderBy(v => v.Name.Length).FirstOrDefault();
    }

    /// <summary>
    /// Matches the bare name, or the name followed by "_" or a space, ignoring case under the
    /// current culture.
    /// </summary>
    private static bool NamedAfter(string name, string candidate) =>
        string.Equals(name, candidate, StringComparison.CurrentCultureIgnoreCase)
        || name.StartsWith(candidate + "_", StringComparison.CurrentCultureIgnoreCase)
        || name.StartsWith(candidate + " ", StringComparison.CurrentCultureIgnoreCase);

    /// <summary>
    /// Recognises a template named after any purpose's names. Both hasOther and ApplyColorScheme
    /// use it to tell these templates from a user's.
    /// </summary>
    private static bool IsWfTemplate(View? template) =>
        template is not null && TemplateNames.Values.SelectMany(n => n)
            .Any(n => NamedAfter(template.Name, n));

    /// <summary>Görünümün şablonu bu parametrelerden birini denetliyor mu.</summary>
    private static bool Controls(Document document, View view, params BuiltInParameter[] parameters)
    {
        // With no template, nothing is controlled, so callers are free to set the value.
        if (document.GetElement(view.ViewTemplateId) is not View template)
        {
            return false;
        }

        // The controlled set is the template's parameters minus the ones it leaves uncontrolled.
        // Built-in parameters are compared through their ElementId form.
        var controlled = template.GetTemplateParameterIds().ToHashSet();
        foreach (var id in template.GetNonControlledTemplateParameterIds())
        {
            controlled.Remove(id);
        }

        return parameters.Any(p => controlled.Contains(new ElementId(p)));
    }

    /// <summary>
    /// Swallows only Revit ApplicationException and is used for settings whose failure may be
    /// ignored. Any other exception still propagates.
    /// </summary>
    private static void TrySet(System.Action set)
    {
        try
        {
            set();
        }
        catch (ApplicationException)
        {
        }
    }

    /// <summary>Kırpma kutusunu bizim sınır çizgilerimiz ve görünümdeki metin notlarıyla sınırlar.</summary>
    public static void FitCrop(Document document, ViewPlan view, List<string> notes)
    {
        try
        {
            // Regeneration brings the crop box and the note bounding boxes up to date before they
            // are read.
            document.Regenerate();
            var level = view.GenLevel;
            if (level is null)
            {
                return;
            }

            var cropBox = view.CropBox;
            // Points are moved into the crop box's own coordinates, so the min and max values
            // apply directly to CropBox.Min and CropBox.Max.
            var inverse = cropBox.Transform.Inverse;
            var minX = double.MaxValue;
            var minY = double.MaxValue;
            var maxX = double.MinValue;
            var maxY = double.MinValue;
            void Include(XYZ world)
            {
                var local = inverse.OfPoint(world);
                minX = Math.Min(minX, local.X);
                minY = Math.Min(minY, local.Y);
                maxX = Math.Max(maxX, local.X);
                maxY = Math.Max(maxY, local.Y);
            }

            // These are the marked boundary lines on the view's level across the whole document,
            // not only in this view. For the 30% plan they are the lines drawn in the FAR plan.
            var sketched = new Autodesk.Revit.DB.FilteredElementCollector(document)
                .OfCategory(BuiltInCategory.OST_AreaSchemeLines).WhereElementIsNotElementType()
                .OfType<CurveElement>()
                .Where(c => IsOurs(c) && OnLevel(c, level));
            foreach (var curve in sketched)
            {
                foreach (var point in curve.GeometryCurve.Tessellate())
                {
                    Include(point);
                }
            }

            // If no line was found the crop is left as it is, because the notes alone give no
            // drawing to frame.
            if (minX == double.MaxValue)
            {
                return;
            }

            foreach (var note in new Autodesk.Revit.DB.FilteredElementCollector(document)
                         .OfClass(typeof(TextNote)).Cast<TextNote>()
                         .Where(n => n.OwnerViewId == view.Id))
            {
                // Both the real bounding box and the estimated extent are included, so the larger
                // one wins. The estimate still covers notes that have no bounding box.
                var actualBox = note.get_BoundingBox(view);
                if (actualBox is not null)
                {
                    Include(actualBox.Min);
                    Include(actualBox.Max);
                }
                var (width, height) = EstimatedExtent(document, note, view.Scale);
                Include(note.Coord);
                // The estimate extends right and down from the note's anchor, which fits the
                // top-left alignment Breakdown uses.
                Include(note.Coord + new XYZ(width, -height, 0));
            }

            // A 1500 mm margin on every side. Z keeps the current crop depth.
            var margin = UnitConversion.MmToFeet(1500);
            cropBox.Min = new XYZ(minX - margin, minY - margin, cropBox.Min.Z);
            cropBox.Max = new XYZ(maxX + margin, maxY + margin, cropBox.Max.Z);
            view.CropBox = cropBox;
            // Each crop setting is changed only when the template leaves it free: the crop is
            // turned on, its frame hidden, and annotations cropped.
            if (!Controls(document, view, BuiltInParameter.VIEWER_CROP_REGION))
            {
                TrySet(() => view.CropBoxActive = true);
            }

            if (!Controls(document, view, BuiltInParameter.VIEWER_CROP_REGION_VISIBLE))
            {
                TrySet(() => view.CropBoxVisible = false);
            }

            if (!Controls(document, view, BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE))
            {
                var annotationCrop = view.get_Parameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE);
                if (annotationCrop is not null && !annotationCrop.IsReadOnly)
                {
                    TrySet(() => annotationCrop.Set(1));
                }
            }
        }
        catch (ApplicationException exception)
        {
            notes.Add($"{view.Name}: görünüm kırpılamadı ({exception.Message}).");
        }
    }

    private static bool OnLevel(CurveElement curve, Level level)
    {
        if (curve.LevelId == level.Id)
        {
            return true;
        }

        // Lines whose LevelId differs still count when their sketch plane lies within 0.001 ft of
        // the level's elevation.
        var z = curve.SketchPlane?.GetPlane().Origin.Z;
        return z is not null && Math.Abs(z.Value - level.Elevation) < 0.001;
    }

    /// <summary>
    /// Metin notunun kaba boyutu: yazı yüksekliği, satır sayısı, en uzun satır ve ölçekten.
    /// </summary>
    private static (double width, double height) EstimatedExtent(Document document, TextNote note, int scale)
    {
        var type = document.GetElement(note.GetTypeId()) as TextNoteType;
        // TEXT_SIZE is paper height. Without a type, 2.5 mm is assumed.
        var height = type?.get_Parameter(BuiltInParameter.TEXT_SIZE)?.AsDouble() ?? UnitConversion.MmToFeet(2.5);
        var lines = (note.Text ?? "").Replace("\r", "").Split('\n');
        var longest = lines.Max(l => l.Length);
        var factor = Math.Max(scale, 1);
        // Paper sizes times scale give model sizes. For example, 2.5 mm text with 40 characters on
        // 6 lines at 1:100 comes to 40×2.5×0.75×100 = 7500 mm wide and 6×2.5×1.7×100 = 2550 mm
        // tall. Empty text gives one empty line and zero width.
        return (longest * height * 0.75 * factor, lines.Length * height * 1.7 * factor);
    }

    private static void ClearOurs(Document document, AreaScheme scheme, Level level, params ViewPlan[] views)
    {
        // Only marked areas and lines are selected by marker. Every text note and area tag in the
        // given views is deleted whatever its origin, so anything added to these plans by hand is
        // lost on the next run.
        var doomed = new List<ElementId>();
        doomed.AddRange(new Autodesk.Revit.DB.FilteredElementCollector(document)
            .OfCategory(BuiltInCategory.OST_Areas).WhereElementIsNotElementType()
            .OfType<Area>()
            .Where(a => a.AreaScheme.Id == scheme.Id && a.LevelId == level.Id && IsOurs(a))
            .Select(a => a.Id));
        foreach (var view in views)
        {
            doomed.AddRange(new Autodesk.Revit.DB.FilteredElementCollector(document, view.Id)
                .OfCategory(BuiltInCategory.OST_AreaSchemeLines).WhereElementIsNotElementType()
                .Where(IsOurs).Select(e => e.Id));
            doomed.AddRange(new Autodesk.Revit.DB.FilteredElementCollector(document, view.Id)
                .OfClass(typeof(TextNote)).ToElementIds());
            doomed.AddRange(new Autodesk.Revit.DB.FilteredElementCollector(document, view.Id)
                .OfCategory(BuiltInCategory.OST_AreaTags).WhereElementIsNotElementType().ToElementIds());
        }

        if (doomed.Count > 0)
        {
            // Ids are de-duplicated because the views' collections can overlap.
            document.Delete(doomed.Distinct().ToList());
        }
    }

    /// <summary>Alan şemasına bağlı olmayan eski hesap planlarını siler.</summary>
    private static void RemoveLegacyPlans(Document document)
    {
        // Only plans without an area scheme and with one of these earlier name prefixes are
        // deleted; the current area plans are left alone.
        var old = new Autodesk.Revit.DB.FilteredElementCollector(document).OfClass(typeof(ViewPlan)).Cast<ViewPlan>()
            .Where(v => !v.IsTemplate && v.AreaScheme is null
                        && (v.Name.StartsWith("WF Emsal Hesabı · ") || v.Name.StartsWith("WF %30 Hesabı · ")
                                                              || v.Name.StartsWith("WF FAR Calculation · ")
                                                              || v.Name.StartsWith("WF 30% Calculation · ")))
            .Select(v => v.Id).ToList();
        if (old.Count > 0)
        {
            document.Delete(old);
        }
    }

    /// <summary>
    /// The comments value must equal Marker exactly. An element whose comment a user has edited is
    /// no longer recognised or cleared.
    /// </summary>
    private static bool IsOurs(Element element) =>
        element.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS)?.AsString() == Marker;

    private static void Mark(Element element) =>
        element.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS)?.Set(Marker);

    private static void Stamp(Area area, Room room, string kindLabel)
    {
        Mark(area);
        var roomName = room.get_Parameter(BuiltInParameter.ROOM_NAME)?.AsString() ?? room.Name;
        // A room that is unnamed, or named just "Room" or "Oda", gets the kind label as its name
        // when there is one. For example, a room called "Oda" with kind "Balkon" gives an area
        // named "Balkon".
        var generic = string.IsNullOrWhiteSpace(roomName)
            || roomName.Trim().Equals("Room", StringComparison.OrdinalIgnoreCase)
            || roomName.Trim().Equals("Oda", StringComparison.CurrentCultureIgnoreCase);
        area.Name = generic && kindLabel.Length > 0 ? kindLabel : roomName;
        // The room's element id is stored in the area's number, and SourceKey reads it back to
        // link the area to its room.
        area.get_Parameter(BuiltInParameter.ROOM_NUMBER)?.Set(room.Id.Value.ToString());
        UnitParameters.Set(area, UnitParameters.UnitNo, UnitParameters.Text(room, UnitParameters.UnitNo));
        UnitParameters.Set(area, UnitParameters.UnitKind, UnitParameters.Text(room, UnitParameters.UnitKind));
        UnitParameters.Set(area, UnitParameters.AreaKind, kindLabel);
        UnitParameters.Set(area, UnitParameters.Block, UnitParameters.Text(room, UnitParameters.Block));
        UnitParameters.Set(area, UnitParameters.Entrance, UnitParameters.Text(room, UnitParameters.Entrance));
    }

    private static string SourceKey(Area area) =>
        area.get_Parameter(BuiltInParameter.ROOM_NUMBER)?.AsString() ?? "";

    /// <summary>Alanlarda eksik olan bağımsız bölüm parametrelerini Areas kategorisine bağlar.</summary>
    private static Area? BindAreaParameters(Document document, Application application)
    {
        // Any existing area of the project serves to test whether each input parameter is already
        // bound. When there is no area, every input is bound.
        var sample = new Autodesk.Revit.DB.FilteredElementCollector(document)
            .OfCategory(BuiltInCategory.OST_Areas).WhereElementIsNotElementType()
            .OfType<Area>().FirstOrDefault();
        var missing = sample is null
            ? UnitParameters.Inputs.ToList()
            : UnitParameters.Inputs.Where(p => sample.LookupParameter(p.Name) is null).ToList();
        if (missing.Count > 0)
        {
            SharedParameterBinder.Bind(document, application, BuiltInCategory.OST_Areas, "GalveTec Bağımsız Bölüm", missing);
        }

        return sample;
    }

    /// <summary>
    /// Adıyla bulunan renk şemasını, yoksa bu alan şemasındaki ilk renk şemasının kopyasını kullanır;
    /// girdileri verilen değerlerle yazar ve görünüme (ya da bizim şablonumuza) uygular.
    /// </summary>
    private static void ApplyColorScheme(Document document, AreaScheme areaScheme, ViewPlan view,
        string name, ElementId parameterId, IReadOnlyList<string> values, bool hatched, List<string> notes)
    {
        try
        {
            var areasCategory = new ElementId(BuiltInCategory.OST_Areas);
            var schemes = new Autodesk.Revit.DB.FilteredElementCollector(document).OfClass(typeof(ColorFillScheme))
                .Cast<ColorFillScheme>()
                .Where(s => s.CategoryId == areasCategory && s.AreaSchemeId == areaScheme.Id).ToList();
            // The lookup covers only the Areas colour schemes of this area scheme and matches
            // their exact name.
            var scheme = schemes.FirstOrDefault(s => s.Name == name);
            if (scheme is null)
            {
                var template = schemes.FirstOrDefault();
                if (template is null)
                {
                    notes.Add($"{view.Name}: bu alan şemasında hiç renk şeması yok; boyama kurulamadı " +
                              $"(Revit'te bir tane açın, komut onu kopyalar).");
                    return;
                }

                // A new scheme is made by copying an existing one in place and then renaming it,
                // because the first scheme of this area scheme serves as the template.
                var copied = ElementTransformUtils.CopyElement(document, template.Id, XYZ.Zero).FirstOrDefault();
                scheme = copied is null ? null : document.GetElement(copied) as ColorFillScheme;
                if (scheme is null)
                {
                    notes.Add($"{view.Name}: renk şeması kopyalanamadı.");
                    return;
                }

                scheme.Name = name;
                scheme.Title = name;
            }

            if (scheme.ParameterDefinition != parameterId)
            {
                scheme.ParameterDefinition = parameterId;
            }

            var pattern = hatched ? HatchPattern(document) : SolidPattern(document);
            var entries = new List<ColorFillSchemeEntry>();
            // Hatched schemes give every value the same red with a drafting hatch; unhatched ones
            // cycle the palette with a solid fill. Each entry is a string value and is visible.
            for (var i = 0; i < values.Count; i++)
            {
                var entry = new ColorFillSchemeEntry(StorageType.String);
                entry.SetStringValue(values[i]);
                entry.Color = hatched ? new Color(200, 30, 30) : Palette[i % Palette.Length];
                if (pattern is not null)
                {
                    entry.FillPatternId = pattern.Id;
                }
                entry.IsVisible = true;
                entries.Add(entry);
            }

            // With no values, SetEntries is skipped and the scheme keeps the entries it had.
            if (entries.Count > 0)
            {
                scheme.SetEntries(entries);
            }

            // Only one of the named templates that has no Areas colour scheme yet gets this one.
            // When the template ends up with any Areas colour scheme, that scheme governs the view
            // and nothing is set on the view itself.
            var viewTemplate = document.GetElement(view.ViewTemplateId) as View;
            if (viewTemplate is not null)
            {
                if (viewTemplate.GetColorFillSchemeId(areasCategory) == ElementId.InvalidElementId
                    && IsWfTemplate(viewTemplate))
                {
                    TrySet(() => viewTemplate.SetColorFillSchemeId(areasCategory, scheme.Id));
                }

                if (viewTemplate.GetColorFillSchemeId(areasCategory) != ElementId.InvalidElementId)
                {
                    return;
                }
            }

            TrySet(() => view.SetColorFillSchemeId(areasCategory, scheme.Id));
        }
        catch (ApplicationException exception)
        {
            notes.Add($"{view.Name}: renk şeması uygulanamadı ({exception.Message}).");
        }
    }

    /// <summary>
    /// Prefers a non-solid drafting pattern whose name contains "Diagonal" or "Çapraz". OrderBy is
    /// stable, so the rest keep collector order.
    /// </summary>
    private static FillPatternElement? HatchPattern(Document document) =>
        new Autodesk.Revit.DB.FilteredElementCollector(document).OfClass(typeof(FillPatternElement))
            .Cast<FillPatternElement>()
            .Where(p => p.GetFillPattern().Target == FillPatternTarget.Drafting && !p.GetFillPattern().IsSolidFill)
            .OrderBy(p => p.Name.Contains("Diagonal", StringComparison.OrdinalIgnoreCase)
                          || p.Name.Contains("Çapraz", StringComparison.OrdinalIgnoreCase) ? 0 : 1)
            .FirstOrDefault();

    private static FillPatternElement? SolidPattern(Document document) =>
        new Autodesk.Revit.DB.FilteredElementCollector(document).OfClass(typeof(FillPatternElement))
            .Cast<FillPatternElement>()
            .FirstOrDefault(p => p.GetFillPattern().Target == FillPatternTarget.Drafting && p.GetFillPattern().IsSolidFill);

    private static string Text(IReadOnlyList<CalculationBox> boxes, string prefix, string levelKey)
    {
        // Matches box keys that are exactly prefix-levelKey, or that start with "prefix-" and end
        // with "-levelKey". For prefix "emsal" and level "312" both "emsal-312" and "emsal-A-312"
        // match. Each box gives its title and then its lines, and boxes are separated by a blank
        // line.
        return string.Join("\n\n", boxes.Where(b => b.Key == prefix + "-" + levelKey || (b.Key.StartsWith(prefix + "-") && b.Key.EndsWith("-" + levelKey)))
            .Select(b => b.Title + "\n" + string.Join("\n", b.Lines)));
    }

    /// <summary>
    /// The number of plans touched, areas kept and boundary lines drawn, plus the notes, as
    /// returned by Draw.
    /// </summary>
    public sealed record Drawn(int Views, int Areas, int Lines, IReadOnlyList<string> Notes);

    /// <summary>
    /// Created once per level. It draws on that level's sketch plane at its elevation and tracks
    /// the extent of every line and area point it creates, which later places the breakdown notes.
    /// </summary>
    private sealed class Drawer
    {
        private readonly Document _document;
        private readonly SketchPlane _sketch;
        private readonly double _z;
        private readonly List<string> _notes;
        private readonly ElementId? _textType;

        /// <summary>
        /// The extents start inverted, so the first point Extend receives sets them; _maxX still at
        /// MinValue means nothing has been drawn yet.
        /// </summary>
        private double _minX = double.MaxValue, _maxX = double.MinValue, _maxY = double.MinValue;

        public Drawer(Document document, SketchPlane sketch, double z, List<string> notes)
        {
            _document = document;
            _sketch = sketch;
            _z = z;
            _notes = notes;
            var active = _document.GetDefaultElementTypeId(ElementTypeGroup.TextNoteType);
            // The default text type is used when one is set, otherwise the document's first text
            // type.
            _textType = active is not null && active != ElementId.InvalidElementId
                ? active
                : new Autodesk.Revit.DB.FilteredElementCollector(_document).OfClass(typeof(TextNoteType))
                    .FirstElementId();
        }

        /// <summary>Kattaki döşemelerin üst yüz kenarlarını sınır çizgisi olarak çizer.</summary>
        public int FloorOutline(ViewPlan view, Level level)
        {
            // Each floor's failure is noted separately and does not stop the remaining floors.
            var count = 0;
            foreach (var floor in new Autodesk.Revit.DB.FilteredElementCollector(_document)
                         .OfCategory(BuiltInCategory.OST_Floors).WhereElementIsNotElementType()
                         .OfType<Floor>().Where(f => f.LevelId == level.Id))
            {
                try
                {
                    var top = HostObjectUtils.GetTopFaces(floor).Select(r => floor.GetGeometryObjectFromReference(r))
                        .OfType<Face>();
                    foreach (var loop in top.SelectMany(face => face.GetEdgesAsCurveLoops()))
                    {
                        count += Lines(view, loop);
                    }
                }
                catch (ApplicationException exception)
                {
                    _notes.Add($"{view.Name}: döşeme {floor.Id.Value} sınırı çizilemedi ({exception.Message}).");
                }
            }

            return count;
        }

        public int RoomLoops(ViewPlan view, Room room, RoomBoundaryLocation boundary)
        {
            try
            {
                // RegulationCollector.Revit converts the shared boundary setting into Revit's own
                // boundary location option.
                var options = new SpatialElementBoundaryOptions
                {
                    SpatialElementBoundaryLocation = RegulationCollector.Revit(boundary),
                };
                var count = 0;
                // A null result from GetBoundarySegments draws nothing; each loop of segments is
                // drawn as its own closed curve loop.
                foreach (var segments in room.GetBoundarySegments(options)
                             ?? new List<IList<BoundarySegment>>())
                {
                    count += Lines(view, CurveLoop.Create(segments.Select(s => s.GetCurve()).ToList()));
                }

                return count;
            }
            catch (ApplicationException exception)
            {
                _notes.Add($"{view.Name}: {RegulationCollector.RoomLabel(room)} sınırı çizilemedi ({exception.Message}).");
                return 0;
            }
        }

        public int OffsetLoop(ViewPlan view, Room room, RoomBoundaryLocation boundary)
        {
            // Fewer than three points cannot enclose an area, so nothing is drawn.
            var loop = RegulationCollector.OuterLoop(_document, room, boundary, _notes);
            if (loop.Count < 3)
            {
                return 0;
            }

            // The offset polygon works in millimetres. Its points are converted to feet and set at
            // the level's height.
            var points = OffsetPolygon.Offset(loop)
                .Select(p => new XYZ(UnitConversion.MmToFeet(p.X), UnitConversion.MmToFeet(p.Y), _z))
                .ToList();
            var count = 0;
            for (var i = 0; i < points.Count; i++)
            {
                var start = points[i];
                // Using modulo on the index adds the closing edge from the last point back to the
                // first. Edges shorter than 0.0001 ft are skipped, since Line.CreateBound rejects
                // them.
                var end = points[(i + 1) % points.Count];
                if (start.DistanceTo(end) < 0.0001)
                {
                    continue;
                }

                count += Line(view, Autodesk.Revit.DB.Line.CreateBound(start, end));
            }

            return count;
        }

        public Area? Place(ViewPlan view, Room room, Area? area)
        {
            var location = (room.Location as LocationPoint)?.Point;
            if (location is null)
            {
                return null;
            }

            try
            {
                // The room point is projected onto the plan as UV, with its height ignored.
                var placed = _document.Create.NewArea(view, new UV(location.X, location.Y));
                Extend(location);
                return placed;
            }
            catch (ApplicationException exception)
            {
                _notes.Add($"{view.Name}: {RegulationCollector.RoomLabel(room)} için alan konulamadı ({exception.Message}).");
                return null;
            }
        }

        public void Tags(ViewPlan view, IEnumerable<Area> areas)
        {
            // Tags go only on areas that are still valid and enclose some area.
            foreach (var area in areas.Where(a => a.IsValidObject && a.Area > 0.000000001d))
            {
                var location = (area.Location as LocationPoint)?.Point;
                if (location is null)
                {
                    continue;
                }

                try
                {
                    var tag = _document.Create.NewAreaTag(view, area, new UV(location.X, location.Y));
                    tag.HasLeader = false;
                    tag.TagHeadPosition = new XYZ(location.X, location.Y, _z);
                }
                catch (ApplicationException exception)
                {
                    _notes.Add($"{view.Name}: alan etiketi konulamadı ({exception.Message}); " +
                               $"projede alan etiketi ailesi yüklü olmalı.");
                    // After the first failure tagging stops for the whole set, because Revit then
                    // has no area tag family to use, so one note covers them all.
                    return;
                }
            }
        }

        public void Breakdown(ViewPlan view, string text, Level level)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            // When nothing has been drawn the note is anchored at the origin.
            if (_maxX == double.MinValue)
            {
                _minX = _maxX = _maxY = 0;
            }
            // The note's top-left corner sits 3000 mm to the right of the rightmost drawn point
            // and level with the topmost one.
            TextNote.Create(_document, view.Id, new XYZ(_maxX + UnitConversion.MmToFeet(3000), _maxY, _z),
                text, new TextNoteOptions { TypeId = _textType, HorizontalAlignment = HorizontalTextAlignment.Left,
                    VerticalAlignment = VerticalTextAlignment.Top });
        }

        private int Lines(ViewPlan view, CurveLoop loop)
        {
            var count = 0;
            foreach (var raw in loop)
            {
                // Curves are moved to the level's height when their start point lies more than
                // 1e-9 ft from it; floor top faces, for instance, sit above the level. Only the
                // start point's Z is checked.
                var delta = _z - raw.GetEndPoint(0).Z;
                var curve = Math.Abs(delta) < 1e-9
                    ? raw
                    : raw.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, delta)));
                count += Line(view, curve);
            }

            return count;
        }

        /// <summary>NewAreaBoundaryLine: Revit kapalı sınırı alan olarak alıyor.</summary>
        private int Line(ViewPlan view, Curve curve)
        {
            try
            {
                // Each boundary line is marked, so that ClearOurs and FitCrop can find it, and its
                // end points widen the drawer's extents.
                var line = _document.Create.NewAreaBoundaryLine(_sketch, curve, view);
                Mark(line);
                Extend(curve.GetEndPoint(0));
                Extend(curve.GetEndPoint(1));
                return 1;
            }
            catch (ApplicationException exception)
            {
                _notes.Add($"{view.Name}: bir sınır çizgisi çizilemedi ({exception.Message}).");
                return 0;
            }
        }

        private void Extend(XYZ p)
        {
            _minX = Math.Min(_minX, p.X);
            _maxX = Math.Max(_maxX, p.X);
            _maxY = Math.Max(_maxY, p.Y);
        }
    }
}
