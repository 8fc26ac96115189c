/*
 * Builds the list of views a user can place on roll sheets, together with a lookup from a string
 * key to each View. Collect first maps each viewport's view to the sheet that hosts it and takes
 * the set of roll sheets from RollSheets. It then walks every view and drops templates, views with
 * no drawing group and views with an empty outline. For each remaining view it records the paper
 * size in mm with a border on each side, the level, scale, detail level and sheet placement. The
 * key is the element id's numeric value as text, so ViewsByKey resolves a record back to its View.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Core.RollSheet;

namespace GalveTec.Revit.Adapter.Services;

/// <summary>
/// Rulo paftası katalogu: kullanıcının yerleştirebileceği görünümler. Şablon
/// görünümler, gruba girmeyen görünüm türleri ve çerçevesi boş görünümler elenir.
/// </summary>
public static class RollViewCatalog
{
    public const string RollFamilyPrefix = "GalveTec Rulo ";

    /// <summary>Görünümün her kenarına eklenen viewport payı (mm).</summary>
    private const double ViewportBorderMm = 3;

    public static Catalog Collect(Document document, ICommandContext? log = null)
    {
        // A null log counts as not English, so names get the non-English suffixes.
        var english = log?.Language == AppLanguage.English;
        // görünümId → görünümün yerleştirildiği pafta
        var onSheet = RollSheets(document).Select(s => s.Id).ToHashSet();
        var viewportSheet = new Dictionary<ElementId, ViewSheet>();
        foreach (var viewport in new FilteredElementCollector(document)
                     .OfClass(typeof(Viewport)).Cast<Viewport>())
        {
            // Viewports whose sheet id does not resolve to a sheet are skipped, and if a view has
            // several viewports, the last one seen wins.
            if (document.GetElement(viewport.SheetId) is ViewSheet sheet)
                viewportSheet[viewport.ViewId] = sheet;
        }

        var infos = new List<RollViewInfo>();
        var byKey = new Dictionary<string, View>();
        foreach (var view in new FilteredElementCollector(document)
                     .OfClass(typeof(View)).Cast<View>())
        {
            if (view.IsTemplate) continue;
            var group = GroupOf(view);
            if (group is not { } drawingGroup) continue;

            var outline = view.Outline;
            // Outline is the view's extent on paper in feet, so a 0.5 ft wide outline gives 152.4
            // mm, or 158.4 mm after adding the 3 mm border on both sides.
            var width = UnitConversion.FeetToMm(outline.Max.U - outline.Min.U);
            var height = UnitConversion.FeetToMm(outline.Max.V - outline.Min.V);
            if (width <= 0 || height <= 0) continue;

            var plan = view as ViewPlan;
            // Only plan views have a level; other views get an empty level name and an elevation
            // of 0.
            var level = plan?.GenLevel;
            viewportSheet.TryGetValue(view.Id, out var sheet);
            var key = view.Id.Value.ToString();
            byKey[key] = view;
            infos.Add(new RollViewInfo(
                key,
                view.Name + KindSuffix(view, english),
                drawingGroup,
                level?.Name ?? string.Empty,
                level is null ? 0 : UnitConversion.FeetToMm(level.Elevation),
                view.Scale,
                DetailOf(view),
                view.CropBoxActive,
                width + 2 * ViewportBorderMm,
                height + 2 * ViewportBorderMm,
                sheet?.SheetNumber ?? string.Empty,
                sheet is not null && onSheet.Contains(sheet.Id)));
        }

        log?.LogInfo($"rulo katalog: {infos.Count} görünüm, " +
                     $"{infos.Count(v => !v.Cropped)} kırpmasız, " +
                     $"{infos.Count(v => v.IsOnOtherSheet)} başka paftada");
        return new Catalog(infos, byKey);
    }

    /// <summary>Rulo ailesinden bir antet örneği taşıyan paftalar, pafta
    /// numarasına göre sıralı.</summary>
    public static List<ViewSheet> RollSheets(Document document)
    {
        var ownerIds = new FilteredElementCollector(document)
            .OfCategory(BuiltInCategory.OST_TitleBlocks)
            .WhereElementIsNotElementType().Cast<FamilyInstance>()
            .Where(i => i.Symbol.Family.Name
                .StartsWith(RollFamilyPrefix, StringComparison.Ordinal))
            .Select(i => i.OwnerViewId).ToHashSet();
        // A sheet with several roll title blocks appears only once because of the set. Sorting is
        // by text, not by number, so "R-10" comes before "R-2".
        return ownerIds.Select(document.GetElement).OfType<ViewSheet>()
            .OrderBy(s => s.SheetNumber, StringComparer.OrdinalIgnoreCase).ToList();
    }

    private static DrawingGroup? GroupOf(View view)
    {
        // Arm order matters: area plans named with the "WF " prefix and floor plans passing
        // IsSitePlan are caught before the general plan arm. 3D views, schedules and other types
        // yield null and are dropped.
        return view.ViewType switch
        {
            ViewType.AreaPlan when view.Name.StartsWith("WF ", StringComparison.Ordinal) =>
                DrawingGroup.Calculation,
            ViewType.FloorPlan when IsSitePlan(view) => DrawingGroup.SitePlan,
            ViewType.FloorPlan or ViewType.CeilingPlan
                or ViewType.EngineeringPlan or ViewType.AreaPlan => DrawingGroup.FloorPlan,
            ViewType.Section => DrawingGroup.Section,
            ViewType.Elevation => DrawingGroup.Elevation,
            ViewType.DraftingView or ViewType.Detail => DrawingGroup.Detail,
            _ => null
        };
    }

    /// <summary>Tavan, taşıyıcı ve alan planlarını görünüm adında ayırt eder.</summary>
    private static string KindSuffix(View view, bool english) => view.ViewType switch
    {
        ViewType.CeilingPlan => english ? " (ceiling)" : " (tavan)",
        ViewType.EngineeringPlan => english ? " (structural)" : " (taşıyıcı)",
        ViewType.AreaPlan when !view.Name.StartsWith("WF ", StringComparison.Ordinal)
            => english ? " (area)" : " (alan)",
        _ => string.Empty
    };

    /// <summary>Adında "vaziyet" ya da "site" geçen kat planı vaziyet planı sayılır.</summary>
    private static bool IsSitePlan(View view) =>
        view.Name.Contains("vaziyet", StringComparison.OrdinalIgnoreCase) ||
        view.Name.Contains("site", StringComparison.OrdinalIgnoreCase);

    private static int DetailOf(View view) => view.DetailLevel switch
    {
        ViewDetailLevel.Coarse => 1,
        ViewDetailLevel.Medium => 2,
        ViewDetailLevel.Fine => 3,
        _ => 0
    };

    public sealed record Catalog(
        IReadOnlyList<RollViewInfo> Views,
        IReadOnlyDictionary<string, View> ViewsByKey);
}
