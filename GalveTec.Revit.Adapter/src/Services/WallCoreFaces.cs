using Autodesk.Revit.DB;
using ApplicationException = Autodesk.Revit.Exceptions.ApplicationException;

namespace GalveTec.Revit.Adapter.Services;

/// <summary>
/// Finds the faces that bound a wall's structural core so they can be dimensioned. One instance
/// serves one document and view, and its cache is only valid for that pair.
/// </summary>
public sealed class WallCoreFaces
{
    /// <summary>
    /// Highest surface index tried when probing a wall's stable references, so at most ten
    /// candidates are tried per wall and offset.
    /// </summary>
    private const int MaxIndex = 9;

    /// <summary>
    /// Half a millimetre expressed in feet, the internal length unit; used for every width and
    /// distance comparison.
    /// </summary>
    private static readonly double Tolerance = UnitConversion.MmToFeet(0.5);

    private readonly Document _document;
    private readonly View _view;
    private readonly Dictionary<(long WallId, double Offset), Reference> _verified = new();

    public WallCoreFaces(Document document, View view)
    {
        _document = document;
        _view = view;
    }

    /// <summary>
    /// Returns the given wall-end reference when the wall is straight, parallel
    /// to the measurement, has a layered structure and its finish does not wrap
    /// around that end; otherwise null with the reason.
    /// </summary>
    public Reference? UnwrappedEndReference(
        Wall wall,
        Reference reference,
        XYZ measureDirection,
        out string reason)
    {
        reason = string.Empty;
        // Checks run in order and only the first failing reason is kept.
        if (wall.Location is not LocationCurve { Curve: Line axis })
            reason = "duvar düz değil";
        else if (Math.Abs(axis.Direction.DotProduct(measureDirection)) < 0.9999)
            reason = "duvar ölçü doğrultusuna tam paralel değil";
        else if (wall.WallType.GetCompoundStructure() is not { } structure)
            reason = "duvar tipinin katman yapısı yok (giydirme/yığma duvar)";
        else if (structure.IsVerticallyCompound)
            reason = "düşeyde bileşik duvar";
        else if (wall.GetGeometryObjectFromReference(reference) is not PlanarFace face)
            reason = "uç yüzü referanstan çözülemedi";
        else if (Math.Abs(face.FaceNormal.DotProduct(measureDirection)) < 0.9999)
            reason = "uç yüzü ölçüye dik değil (pahlı/gönyeli uç)";

        if (reason.Length > 0)
            return null;

        // Non-null here because the structure check above succeeded for the same wall type.
        var compound = wall.WallType.GetCompoundStructure()!;
        var firstCore = compound.GetFirstCoreLayerIndex();
        var lastCore = compound.GetLastCoreLayerIndex();
        var layers = compound.GetLayers();
        // A negative core index, or a range outside the layer list, means no usable core, so there
        // is nothing to measure against.
        if (firstCore < 0 || lastCore < firstCore || lastCore >= layers.Count)
        {
            reason = "çekirdek katmanı tanımsız";
            return null;
        }

        // The finish returns to the wall end only through a capped layer of
        // nonzero width on the wrapped side.
        var finishReturns = compound.EndCap switch
        {
            EndCapCondition.NoEndsCapped => layers.Take(firstCore)
                .Any(l => l.LayerCapFlag && l.Width > Tolerance),
            EndCapCondition.CapOtherSide => layers.Skip(lastCore + 1)
                .Any(l => l.LayerCapFlag && l.Width > Tolerance),
            EndCapCondition.CapBothSides => layers.Take(firstCore).Concat(layers.Skip(lastCore + 1))
                .Any(l => l.LayerCapFlag && l.Width > Tolerance),
            EndCapCondition.NoEndCap => false,
            _ => true,
        };
        if (finishReturns)
        {
            reason = "sıva serbest uçtan dönüyor (uç kaplaması); kaba uç ayrı bir yüz değil";
            return null;
        }

        return reference;
    }

    /// <summary>
    /// Dimension candidates along the wall normal: the vertical faces bounding
    /// the structural core on each side, as (coordinate in mm, reference).
    /// </summary>
    public IEnumerable<(double Mm, Reference Reference)> References(
        Wall wall,
        Func<XYZ, double> alongFeet)
    {
        // Returns nothing when the wall has no layered structure or no valid core.
        if (WallCoreFaces.Layers(wall) is not (var exterior, var core, var interior))
            yield break;
        var exteriorSide = SideFace(wall, ShellLayerType.Exterior);
        var interiorSide = SideFace(wall, ShellLayerType.Interior);
        if (exteriorSide is null || interiorSide is null)
            yield break;
        if (wall.GetGeometryObjectFromReference(exteriorSide) is not PlanarFace outer
            || wall.GetGeometryObjectFromReference(interiorSide) is not PlanarFace inner)
            yield break;

        // Measure from the exterior face, increasing toward the interior.
        var from = alongFeet(outer.Origin);
        // The sign turns the layer widths, which are always measured from the exterior, into
        // coordinates along the caller's axis, whichever way it points.
        var inward = Math.Sign(alongFeet(inner.Origin) - from);
        // Coincident exterior and interior faces give no direction to measure in.
        if (inward == 0)
            yield break;

        // The offset to the exterior core boundary is the total width of the exterior layers.
        var first = VerifiedReference(
            wall, exteriorSide, interiorSide, exterior, exterior + core + interior);
        var second = VerifiedReference(
            wall, exteriorSide, interiorSide, exterior + core, exterior + core + interior);

        // Both boundaries or none.
        if (first is null || second is null)
            yield break;

        // Example: with a 20 mm exterior finish and a 200 mm core, the boundaries lie 20 mm and
        // 220 mm inward from the exterior face.
        yield return (UnitConversion.FeetToMm(from + inward * exterior), first);
        yield return (UnitConversion.FeetToMm(from + inward * (exterior + core)), second);
    }

    /// <summary>
    /// Finds the indexed surface reference that dimensions exactly the offset
    /// from the exterior face and the rest of the width from the interior face.
    /// The test dimensions are rolled back; results, misses included, are
    /// cached per wall and offset.
    /// </summary>
    private Reference? VerifiedReference(
        Wall wall,
        Reference exterior,
        Reference interior,
        double offset,
        double width)
    {
        // A zero offset is the exterior face itself, so no probing is needed.
        if (offset < Tolerance)
            return exterior;
        // An offset equal to the full width is the interior face itself.
        if (Math.Abs(width - offset) < Tolerance)
            return interior;

        // A cached null records a miss, so an unresolved boundary is probed only once.
        var key = (wall.Id.Value, offset);
        if (_verified.TryGetValue(key, out var cached))
            return cached;

        if (wall.Location is not LocationCurve { Curve: Line axis })
            return null;

        // The test dimension line crosses the wall at its midpoint,
        // perpendicular to its axis.
        var mid = (axis.GetEndPoint(0) + axis.GetEndPoint(1)) / 2.0;
        // The test line is 10 ft long, 5 ft each side of the axis midpoint, so it reaches past the
        // faces of typical walls.
        var across = XYZ.BasisZ.CrossProduct(axis.Direction).Normalize() * 5.0;
        var line = Line.CreateBound(mid - across, mid + across);

        foreach (var index in Enumerable.Range(0, MaxIndex + 1))
        {
            var candidate = Parse(wall, index);

            // This captures the current loop's candidate; it is only called after the null check
            // below.
            Dimension Measure(Reference boundary)
            {
                var references = new ReferenceArray();
                references.Append(boundary);
                references.Append(candidate);
                return _document.Create.NewDimension(_view, line, references);
            }

            if (candidate is null)
                continue;

            // Each probe gets its own subtransaction so the test dimensions never remain in the
            // model; the caller must already have a transaction open.
            using var transaction = new SubTransaction(_document);
            transaction.Start();
            try
            {
                var exteriorDimension = Measure(exterior);
                var interiorDimension = Measure(interior);
                // Regenerates the model so the dimension values reflect the new dimensions before
                // they are read.
                _document.Regenerate();

                if (exteriorDimension.Value is { } fromExterior
                    && interiorDimension.Value is { } fromInterior
                    && Math.Abs(fromExterior - offset) < Tolerance
                    && Math.Abs(fromInterior - (width - offset)) < Tolerance)
                {
                    _verified[key] = candidate;
                    return candidate;
                }
            }
            catch (ApplicationException)
            {
                // Not a workable pair for this reference; try the next one.
            }
            finally
            {
                // Rolls back on success too; only the reference is kept, not the dimensions.
                transaction.RollBack();
            }
        }

        // The null-forgiving operator lets the dictionary store a miss despite its non-null value
        // type.
        _verified[key] = null!;
        return null;
    }

    private Reference? Parse(Wall wall, int index)
    {
        try
        {
            // Builds a stable representation of the wall's indexed surface; indices that do not
            // resolve yield null.
            return Reference.ParseFromStableRepresentation(
                _document, $"{wall.UniqueId}:-9999:{index}:SURFACE");
        }
        catch (ApplicationException)
        {
            return null;
        }
    }

    /// <summary>
    /// The first side face of the exterior/interior shell layer, or null when
    /// none can be obtained.
    /// </summary>
    private static Reference? SideFace(Wall wall, ShellLayerType side)
    {
        try
        {
            // Only the first face is used; a side split into several faces gives just that one.
            return HostObjectUtils.GetSideFaces(wall, side).FirstOrDefault();
        }
        catch (ApplicationException)
        {
            return null;
        }
    }

    public static (double Exterior, double Core, double Interior)? Layers(Wall wall)
    {
        var structure = wall.WallType?.GetCompoundStructure();
        if (structure is null)
            return null;
        var layers = structure.GetLayers();
        var firstCore = structure.GetFirstCoreLayerIndex();
        var lastCore = structure.GetLastCoreLayerIndex();
        if (firstCore < 0 || lastCore < firstCore || lastCore >= layers.Count)
            return null;
        // Example: layers of 20, 200 and 15 mm, with the core only in the middle, give (20, 200,
        // 15) in feet.
        return (
            layers.Take(firstCore).Sum(l => l.Width),
            layers.Skip(firstCore).Take(lastCore - firstCore + 1).Sum(l => l.Width),
            layers.Skip(lastCore + 1).Sum(l => l.Width));
    }
}
