using Autodesk.Revit.DB;
using GalveTec.Core.GridDimensioning;
using GalveTec.Core.GridNaming;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Revit.Adapter.Commands;

public sealed partial class GridDimensionCommand
{
    /// <summary>
    /// The building envelope in a plan view, balconies included: the extent (mm) of the walls,
    /// floors and columns the view shows, and their vertical planar faces as dimension references.
    /// </summary>
    private sealed class BuildingDimensionGeometry(List<(XYZ Normal, XYZ Origin, Reference Reference)> faces, BuildingBounds2D bounds)
    {
        public BuildingBounds2D Bounds { get; } = bounds;

        /// <summary>
        /// Null when the view shows none of these elements with geometry.
        /// </summary>
        public static BuildingDimensionGeometry? Collect(Document document, View view)
        {
            var faces = new List<(XYZ, XYZ, Reference)>();
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            var options = new Options { ComputeReferences = true };
            foreach (var element in new FilteredElementCollector(document, view.Id)
                         .WherePasses(new ElementMulticategoryFilter(new List<BuiltInCategory>
                         {
                             BuiltInCategory.OST_Walls, BuiltInCategory.OST_Floors, BuiltInCategory.OST_StructuralColumns, BuiltInCategory.OST_Columns,
                         }))
                         .WhereElementIsNotElementType())
            {
                if (element.get_Geometry(options) is not { } geometry)
                {
                    continue;
                }

                // Family geometry (columns) comes as symbol solids placed by the instance transform,
                // as in ColumnFaces.
                foreach (var (solid, transform) in geometry.SelectMany(obj => obj is GeometryInstance instance
                             ? instance.GetSymbolGeometry().OfType<Solid>().Select(s => (s, instance.Transform))
                             : new[] { obj }.OfType<Solid>().Select(s => (s, Transform.Identity))))
                {
                    foreach (Face face in solid.Faces)
                    {
                        foreach (EdgeArray loop in face.EdgeLoops)
                        {
                            foreach (Edge edge in loop)
                            {
                                foreach (var point in edge.Tessellate().Select(transform.OfPoint))
                                {
                                    minX = Math.Min(minX, point.X);
                                    minY = Math.Min(minY, point.Y);
                                    maxX = Math.Max(maxX, point.X);
                                    maxY = Math.Max(maxY, point.Y);
                                }
                            }
                        }

                        if (face is PlanarFace planar && planar.Reference is not null && Math.Abs(transform.OfVector(planar.FaceNormal).Z) < 1e-6)
                        {
                            faces.Add((transform.OfVector(planar.FaceNormal), transform.OfPoint(planar.Origin), planar.Reference));
                        }
                    }
                }
            }

            return minX > maxX
                ? null
                : new BuildingDimensionGeometry(faces, new BuildingBounds2D(
                    UnitConversion.FeetToMm(minX), UnitConversion.FeetToMm(minY), UnitConversion.FeetToMm(maxX), UnitConversion.FeetToMm(maxY)));
        }

        /// <summary>
        /// The outward faces lying on the two envelope extremes along the measure axis (X for
        /// vertical grids), and their distance in mm. With core faces, a wall's finish face is
        /// replaced by the outer face of its core. Null when either extreme has no such face.
        /// </summary>
        public ReferenceArray? OverallReferences(GridOrientation orientation, Document document, WallCoreFaces? coreFaces, out double overallMm)
        {
            var axis = orientation == GridOrientation.Vertical ? XYZ.BasisX : XYZ.BasisY;
            Func<XYZ, double> alongFeet = orientation == GridOrientation.Vertical ? p => p.X : p => p.Y;
            var low = Extreme(-1, orientation == GridOrientation.Vertical ? Bounds.MinX : Bounds.MinY);
            var high = Extreme(1, orientation == GridOrientation.Vertical ? Bounds.MaxX : Bounds.MaxY);
            overallMm = high is { } h && low is { } l ? h.Mm - l.Mm : 0;
            if (low is null || high is null)
            {
                return null;
            }

            var references = new ReferenceArray();
            references.Append(low.Value.Reference);
            references.Append(high.Value.Reference);
            return references;

            // A face within 1 mm of the extreme whose normal points outward along the axis.
            (double Mm, Reference Reference)? Extreme(int outward, double extremeMm)
            {
                var face = faces.FirstOrDefault(f => f.Normal.DotProduct(axis) * outward > 0.9999
                    && Math.Abs(UnitConversion.FeetToMm(alongFeet(f.Origin)) - extremeMm) <= 1);
                if (face.Reference is null)
                {
                    return null;
                }

                // Only a wall face gives way to its core; the outermost core face is the lowest
                // station at the low extreme and the highest at the high one.
                var core = coreFaces is not null && document.GetElement(face.Reference.ElementId) is Wall wall
                    ? coreFaces.References(wall, alongFeet).ToList()
                    : [];
                return core.Count > 0
                    ? (outward < 0 ? core.MinBy(c => c.Mm) : core.MaxBy(c => c.Mm))
                    : (extremeMm, face.Reference);
            }
        }
    }

    /// <summary>
    /// The family's own Left/Right reference planes of each opening hosted in the wall whose jambs
    /// the wall cut did not give (no jamb within half its width plus 150 mm on one side); none when
    /// openings are not dimensioned.
    /// </summary>
    private static IEnumerable<FacadeReference> FamilyOpeningReferences(
        Document document,
        Wall wall,
        OpeningReferenceKind kind,
        List<FacadeReference> jambs,
        Func<XYZ, double> alongFeet)
    {
        if (kind == OpeningReferenceKind.None)
        {
            yield break;
        }

        foreach (var openingId in wall.FindInserts(true, false, false, false))
        {
            if (document.GetElement(openingId) is not FamilyInstance opening
                || (opening.Location as LocationPoint)?.Point is not { } point)
            {
                continue;
            }

            var halfWidth = OpeningWidth(opening) / 2;
            if (halfWidth <= 0)
            {
                continue;
            }

            var centerMm = UnitConversion.FeetToMm(alongFeet(point));
            var reach = UnitConversion.FeetToMm(halfWidth) + 150;
            // The same pairing test as PairJambs: a jamb on each side means the cut gave both.
            if (jambs.Any(j => j.AlongMm < centerMm - 50 && centerMm - j.AlongMm <= reach)
                && jambs.Any(j => j.AlongMm > centerMm + 50 && j.AlongMm - centerMm <= reach))
            {
                continue;
            }

            foreach (var (type, side) in new[] { (FamilyInstanceReferenceType.Left, -1), (FamilyInstanceReferenceType.Right, 1) })
            {
                if (opening.GetReferences(type).FirstOrDefault() is { } reference)
                {
                    yield return new FacadeReference(
                        UnitConversion.FeetToMm(alongFeet(point + opening.HandOrientation * (side * halfWidth))), reference, FacadeKind.Bosluk);
                }
            }
        }
    }

    /// <summary>
    /// In internal feet: the first positive door, window or generic width, read on the instance and
    /// then on its type; 0 when none.
    /// </summary>
    private static double OpeningWidth(FamilyInstance opening)
        => new Element[] { opening, opening.Symbol }
            .SelectMany(element => new[] { BuiltInParameter.DOOR_WIDTH, BuiltInParameter.WINDOW_WIDTH, BuiltInParameter.GENERIC_WIDTH }
                .Select(element.get_Parameter))
            .Select(parameter => parameter is { StorageType: StorageType.Double, HasValue: true } ? parameter.AsDouble() : 0)
            .FirstOrDefault(width => width > 0);
}
