/*
 * Places a logo file inside a template box in a family view, taking one of three routes chosen by
 * file extension. Place rejects a blank or missing path and a box with no area, converts the box
 * to a lower-left corner and dispatches. The CAD and SVG routes share FitToBox to scale the source
 * uniformly and centre it, while the raster route sizes the image by width. The CAD route imports,
 * measures, may re-import at the fitted scale and moves the result, then deletes every import
 * instance it created except the one it keeps.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using GalveTec.Contracts.Geometry;
using GalveTec.Contracts.Localization;
using GalveTec.Core.RollSheet;

namespace GalveTec.Revit.Adapter.Services;

/// <summary>
/// Drops the user's logo inside the TEMPLATE box, proportionally fitted.
/// Vectors are imported and scaled (DWG natively, SVG converted to native lines);
/// raster is placed as an image, and a quality warning is available for it,
/// because a raster on a printed plan smears and pixelates on enlargement.
/// </summary>
public static class LogoPlacer
{
    /// <summary>
    /// The extension is lower-cased before matching, so "Logo.PNG" counts as Raster, and a path
    /// with no extension falls to Unsupported.
    /// </summary>
    public static LogoKind KindOf(string path) =>
        System.IO.Path.GetExtension(path).ToLowerInvariant() switch
        {
            ".dwg" or ".dxf" => LogoKind.Cad,
            ".svg" => LogoKind.Svg,
            ".png" or ".jpg" or ".bmp" or ".tif" or ".jpeg" or ".tiff" => LogoKind.Raster,
            _ => LogoKind.Unsupported
        };

    /// <summary>
    /// CAD and SVG give null, meaning no warning. The raster text embeds the extension upper-cased
    /// without its dot, so "mark.jpeg" shows "JPEG".
    /// </summary>
    public static LocalizedText? QualityWarning(string path) => KindOf(path) switch
    {
        LogoKind.Raster => new LocalizedText(
            "Logo bir resim dosyası (" +
            System.IO.Path.GetExtension(path).TrimStart('.').ToUpperInvariant() +
            "). Kağıda basıldığında kenarları bulanık çıkar ve büyütüldükçe bozulur. " +
            "Keskin sonuç için logonuzun DWG ya da SVG hâlini kullanın.",
            "The logo is a raster image (" +
            System.IO.Path.GetExtension(path).TrimStart('.').ToUpperInvariant() +
            "). It will print with soft edges and degrade as it is enlarged. " +
            "Use a DWG or SVG version of your logo for crisp output."),
        LogoKind.Unsupported => new LocalizedText(
            "Logo dosyasının biçimi tanınmadı. Desteklenenler: DWG, DXF, SVG, " +
            "PNG, JPG.",
            "The logo file format is not recognised. Supported: DWG, DXF, SVG, " +
            "PNG, JPG."),
        _ => null
    };

    public static bool Place(Document family, View view, TemplateBox box,
        double originX, double originTop, string path)
    {
        // These checks fail before the document is touched.
        if (string.IsNullOrWhiteSpace(path) || !System.IO.File.Exists(path) ||
            box.Width <= 0 || box.Height <= 0)
            return false;
        // Box X is offset from originX, but box Bottom is subtracted from originTop because box
        // coordinates grow downward from the top. For example, originTop 200 and Bottom 50 give a
        // bottom edge at 150.
        var left = originX + box.X;
        var bottom = originTop - box.Bottom;
        return KindOf(path) switch
        {
            LogoKind.Cad => PlaceCad(family, view, left, bottom, box, path),
            LogoKind.Svg => PlaceSvg(family, view, left, bottom, box, path),
            LogoKind.Raster => PlaceRaster(family, view, left, bottom, box, path),
            _ => false
        };
    }

    /// <summary>
    /// Ids of every import instance in the family, used to find the imports a
    /// placement left behind.
    /// </summary>
    private static HashSet<ElementId> ImportIds(Document family) =>
        new FilteredElementCollector(family)
            .OfClass(typeof(ImportInstance))
            .Select(e => e.Id)
            .ToHashSet();

    /// <summary>
    /// Converts millimetres to feet and sets z to zero, in the view plane.
    /// </summary>
    private static XYZ Point(double xMm, double yMm) =>
        new(UnitConversion.MmToFeet(xMm), UnitConversion.MmToFeet(yMm), 0);

    /// <summary>Scale/offset that fits a source (mm) into the box, centred.</summary>
    private static (double Scale, double OffsetX, double OffsetY) FitToBox(
        double sourceWidth, double sourceHeight, TemplateBox box)
    {
        // A flat or empty source gets scale 1 with no offset, which avoids dividing by zero.
        if (sourceWidth <= 0 || sourceHeight <= 0) return (1, 0, 0);
        // The smaller ratio keeps the aspect ratio with both sides inside the box. For example, a
        // 40×20 box and a 100×25 source give min(0.4, 0.8) = 0.4, a 40×10 result and offsets (0,
        // 5).
        var scale = Math.Min(box.Width / sourceWidth, box.Height / sourceHeight);
        return (scale,
            (box.Width - sourceWidth * scale) / 2,
            (box.Height - sourceHeight * scale) / 2);
    }

    private static bool PlaceCad(Document family, View view, double left, double bottom,
        TemplateBox box, string path)
    {
        // The first import runs at scale 1 so that its bounding box gives the true source size in
        // millimetres.
        var options = new DWGImportOptions
        {
            ColorMode = ImportColorMode.BlackAndWhite,
            Placement = ImportPlacement.Centered,
            ThisViewOnly = true,
            Unit = ImportUnit.Custom,
            CustomScale = 1
        };
        // This snapshot lets the finally block tell new imports apart from ones already in the
        // family.
        var before = ImportIds(family);
        var placed = false;
        var finalId = ElementId.InvalidElementId;
        try
        {
            if (!family.Import(path, options, view, out var importId) ||
                importId == ElementId.InvalidElementId)
                return false;
            // The family is regenerated so the bounding box reflects the new import.
            family.Regenerate();
            if (family.GetElement(importId)?.get_BoundingBox(view) is not { } bb)
                return false;
            var sourceWidth = UnitConversion.FeetToMm(bb.Max.X - bb.Min.X);
            var sourceHeight = UnitConversion.FeetToMm(bb.Max.Y - bb.Min.Y);
            var (scale, offsetX, offsetY) = FitToBox(sourceWidth, sourceHeight, box);
            finalId = importId;
            // The file is re-imported only when the fit actually rescales. The first import then
            // becomes a stray, which the finally block removes.
            if (Math.Abs(scale - 1) > 1e-6)
            {
                options.CustomScale = scale;
                if (!family.Import(path, options, view, out finalId) ||
                    finalId == ElementId.InvalidElementId) return false;
                family.Regenerate();
                if (family.GetElement(finalId)?.get_BoundingBox(view) is not { } scaled)
                    return false;
                bb = scaled;
            }
            // Move the bbox's lower-left corner to the fitted spot in the box.
            var finalElement = family.GetElement(finalId);
            // An import may arrive pinned, so the pin is cleared before the move.
            if (finalElement is not null && finalElement.Pinned)
                finalElement.Pinned = false;
            // The offset runs from the bounding box's lower-left corner to the fitted target, so
            // where the centred import landed does not matter.
            var target = Point(left + offsetX, bottom + offsetY);
            ElementTransformUtils.MoveElement(
                family, finalId, target - new XYZ(bb.Min.X, bb.Min.Y, 0));
            family.Regenerate();
            placed = true;
            return true;
        }
        finally
        {
            // The intermediate import (and the discarded first import when a
            // rescale replaced it) must never be left behind on the sheet.
            var stray = ImportIds(family)
                .Where(id => !before.Contains(id) && (!placed || id != finalId))
                .ToList();
            // This runs on every exit. On failure, all new imports are deleted, including the
            // final one. On success, only finalId survives.
            if (stray.Count > 0) family.Delete(stray);
        }
    }

    private static bool PlaceSvg(Document family, View view, double left, double bottom,
        TemplateBox box, string path)
    {
        // Parse returns the polylines and their extents, which feed the fit.
        var (lines, minX, minY, maxX, maxY) = SvgOutline.Parse(System.IO.File.ReadAllText(path));
        if (lines.Count == 0) return false;
        var (scale, offsetX, offsetY) = FitToBox(maxX - minX, maxY - minY, box);
        var height = (maxY - minY) * scale;
        var created = 0;
        foreach (var polyline in lines)
        {
            // SVG y grows downward, so each point's distance from minY is subtracted from the top
            // of the fitted area, and the minY edge lands at the top.
            var points = polyline.Points.Select(p => Point(
                left + offsetX + (p.X - minX) * scale,
                bottom + offsetY + height - (p.Y - minY) * scale)).ToList();
            for (var i = 0; i + 1 < points.Count; i++)
            {
                // Segments below the application's short-curve tolerance are skipped, because
                // Line.CreateBound rejects lines that short.
                if (points[i].DistanceTo(points[i + 1]) < family.Application.ShortCurveTolerance)
                    continue;
                family.FamilyCreate.NewDetailCurve(
                    view, Line.CreateBound(points[i], points[i + 1]));
                created++;
            }
        }
        // The result is false when every segment was skipped.
        return created > 0;
    }

    private static bool PlaceRaster(Document family, View view, double left, double bottom,
        TemplateBox box, string path)
    {
        // Image instances size by WIDTH; height enters as an upper bound.
        var type = ImageType.Create(family, new ImageTypeOptions(path, false, ImageTypeSource.Import));
        // The image is centred on the box centre, so resizing it keeps it centred.
        var instance = ImageInstance.Create(
            family, view, type.Id,
            new ImagePlacementOptions(Point(left + box.Width / 2, bottom + box.Height / 2),
                BoxPlacement.Center));
        var width = instance.get_Parameter(BuiltInParameter.RASTER_SHEETWIDTH);
        var height = instance.get_Parameter(BuiltInParameter.RASTER_SHEETHEIGHT);
        // If either size parameter is missing, the image stays at its imported size but still
        // counts as placed.
        if (width is null || height is null) return true;
        width.Set(UnitConversion.MmToFeet(box.Width));
        // Height is read after the width is set, and it is clamped only when it overshoots the
        // box.
        if (UnitConversion.FeetToMm(height.AsDouble()) > box.Height)
            height.Set(UnitConversion.MmToFeet(box.Height));
        return true;
    }
}

/// <summary>How a logo file is placed: imported CAD, SVG drawn as lines, raster image, or not at all.</summary>
public enum LogoKind { Unsupported, Cad, Svg, Raster }
