// Stand-in for the Revit API (Autodesk.Revit.DB Level, Grid, SketchPlane, Phase, PropertyLine, ProjectLocation): plain in-memory
// model, not Revit.
// JSON fields (besides the base ones): Level "elevation"; Grid "curve"; SketchPlane "origin", "normal", "xVec";
// ProjectLocation "eastWest", "northSouth", "elevation", "angle" (the shared position of the internal origin).
using System.Text.Json;

namespace Autodesk.Revit.DB;

/// <summary>
/// Keeps levels, grids, sketch planes, phases, property lines and the project location as in-memory
/// elements whose state is saved and restored through the base element's JSON plus their own
/// fields. The Level elevation setter and SetProjectPosition call Document.CheckModifiable before
/// changing a field and Document.Changed after it. Create methods build the element and register it
/// through Document.Add. A project location is made on first request, outside any transaction, if
/// the document holds none.
/// </summary>
public class LevelType : ElementType
{
    internal LevelType(Document document) : base(document) { CategoryId = new ElementId(BuiltInCategory.OST_Levels); }
}

public class GridType : ElementType
{
    internal GridType(Document document) : base(document) { CategoryId = new ElementId(BuiltInCategory.OST_Grids); }
}

public class Level : Element
{
    double _elevation;

    internal Level(Document document) : base(document)
    {
        CategoryId = new ElementId(BuiltInCategory.OST_Levels);
        AddParameter(BuiltInParameter.LEVEL_ELEV, StorageType.Double, () => _elevation, v => Elevation = Convert.ToDouble(v));
    }

    protected internal override bool NamesMustBeUnique => true;

    public double Elevation
    {
        get => _elevation;
        set
        {
            Document.CheckModifiable();
            _elevation = value;
            Document.Changed(Id);
        }
    }

    // Elevation above the project base point (the stand-in keeps the base point at the internal origin).
    public double ProjectElevation => _elevation;

    public static Level Create(Document document, double elevation)
    {
        var level = new Level(document) { _elevation = elevation };
        var levels = document.AllElements.OfType<Level>().ToList();
        level.TypeId = levels.OrderBy(l => Math.Abs(l._elevation - elevation)).FirstOrDefault()?.TypeId
                       ?? document.AllElements.OfType<LevelType>().FirstOrDefault()?.Id ?? ElementId.InvalidElementId;
        for (var i = levels.Count + 1; ; i++)
        {
            var name = $"Level {i}";
            if (!document.NameTaken(level, name)) { level.NameValue = name; break; }
        }
        return document.Add(level);
    }

    public Reference GetPlaneReference() => new(this);

    internal Plane Plane => Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, _elevation));

    public override GeometryObject? GetGeometryObjectFromReference(Reference reference) =>
        reference.ElementId == Id && reference.Path.Length == 0 ? Plane : null;

    // Levels show in sections and elevations, not in plans.
    internal override bool VisibleIn(View view) =>
        view.ViewType is ViewType.Section or ViewType.Elevation or ViewType.Detail;

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        writer.WriteNumber("elevation", _elevation);
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        _elevation = GeometryJson.Double(json, "elevation");
    }
}

public class Grid : Element
{
    Curve _curve = Line.CreateBound(XYZ.Zero, XYZ.BasisY);

    internal Grid(Document document) : base(document) { CategoryId = new ElementId(BuiltInCategory.OST_Grids); }

    protected internal override bool NamesMustBeUnique => true;

    public Curve Curve => _curve.Clone();

    Curve Referenced(bool withReference)
    {
        var curve = _curve.Clone();
        curve.Reference = withReference ? Reference.Linear(this, 0) : null!;
        return curve;
    }

    public override GeometryElement? get_Geometry(Options options) => new([Referenced(options.ComputeReferences)]);

    public override GeometryObject? GetGeometryObjectFromReference(Reference reference) =>
        reference.ElementId == Id && reference.Path is "" or "0:LINEAR" ? Referenced(true) : null;

    public override BoundingBoxXYZ? get_BoundingBox(View? view) => BoundingBoxXYZ.Of(_curve.Tessellate());

    // Grids show in plans, sections and elevations.
    internal override bool VisibleIn(View view) =>
        view.ViewType is ViewType.FloorPlan or ViewType.CeilingPlan or ViewType.EngineeringPlan or ViewType.AreaPlan
            or ViewType.Section or ViewType.Elevation or ViewType.Detail;

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        GeometryJson.WriteCurve(writer, "curve", _curve);
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        _curve = GeometryJson.ReadCurve(json, "curve") ?? _curve;
    }
}

public class SketchPlane : Element
{
    Plane _plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);

    internal SketchPlane(Document document) : base(document) { CategoryId = new ElementId(BuiltInCategory.OST_SketchLines); }

    /// <summary>
    /// Private in this stub, unlike Revit, where SketchPlane.Create(Document, Plane) is public;
    /// here only the Reference overload can be called from outside.
    /// </summary>
    static SketchPlane Create(Document document, Plane plane)
    {
        var sketch = new SketchPlane(document) { _plane = plane };
        return document.Add(sketch);
    }

    // From a level (its plane) or a planar face reference.
    public static SketchPlane Create(Document document, Reference planarFaceReference)
    {
        var element = document.GetElement(planarFaceReference.ElementId)
                      ?? throw new Exceptions.ArgumentException("The reference does not belong to this document.");
        var plane = element.GetGeometryObjectFromReference(planarFaceReference) switch
        {
            Plane p => p,
            PlanarFace f => Plane.CreateByOriginAndBasis(f.Origin, f.XVector, f.YVector),
            _ => throw new Exceptions.ArgumentException("The reference is not planar."),
        };
        var sketch = Create(document, plane);
        if (element is Level level) { sketch.LevelIdValue = level.Id; sketch.NameValue = level.NameValue; }
        return sketch;
    }

    public Plane GetPlane() => _plane;

    internal override bool VisibleIn(View view) => false;

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        GeometryJson.WriteXyz(writer, "origin", _plane.Origin);
        GeometryJson.WriteXyz(writer, "normal", _plane.Normal);
        GeometryJson.WriteXyz(writer, "xVec", _plane.XVec);
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        var origin = GeometryJson.ReadXyz(json, "origin", XYZ.Zero)!;
        var normal = GeometryJson.ReadXyz(json, "normal", XYZ.BasisZ)!;
        var x = GeometryJson.ReadXyz(json, "xVec");
        _plane = x is null ? Plane.CreateByNormalAndOrigin(normal, origin) : Plane.CreateByOriginAndBasis(origin, x, normal.CrossProduct(x));
    }
}

public class Phase : Element
{
    internal Phase(Document document) : base(document) { CategoryId = new ElementId(BuiltInCategory.OST_Phases); }
    protected internal override bool NamesMustBeUnique => true;
    internal override bool VisibleIn(View view) => false;
}

// A property (site boundary) line; its sketch comes from the model file ("profile": loops of curves or points).
public class PropertyLine : Element
{
    List<List<Curve>> _profile = [];

    internal PropertyLine(Document document) : base(document) { CategoryId = new ElementId(BuiltInCategory.OST_SiteProperty); }

    // A property line sketched from a closed loop.
    public static PropertyLine Create(Document document, CurveLoop loop)
    {
        if (loop is null || loop.IsOpen()) throw new Exceptions.ArgumentException("The property line loop must be closed.");
        return document.Add(new PropertyLine(document) { _profile = [loop.Select(c => c.Clone()).ToList()] });
    }

    public override BoundingBoxXYZ? get_BoundingBox(View? view) => BoundingBoxXYZ.Of(_profile.SelectMany(l => l.SelectMany(c => c.Tessellate())));

    internal override bool VisibleIn(View view) => view.ShowsModel(this);

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        GeometryJson.WriteLoops(writer, "profile", _profile);
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        _profile = GeometryJson.ReadLoops(json, "profile");
    }
}

public class ProjectPosition
{
    public ProjectPosition(double eastWest, double northSouth, double elevation, double angle)
    {
        EastWest = eastWest; NorthSouth = northSouth; Elevation = elevation; Angle = angle;
    }

    public double EastWest { get; set; }
    public double NorthSouth { get; set; }
    public double Elevation { get; set; }
    public double Angle { get; set; }
}

// Shared coordinates of a project point p: (EW, NS, Elev) of the internal origin + p rotated by Angle
// (counter-clockwise, radians) about the internal origin.
public class ProjectLocation : Element
{
    double _eastWest, _northSouth, _elevation, _angle;

    internal ProjectLocation(Document document) : base(document) { NameValue = "Internal"; }

    public ProjectPosition GetProjectPosition(XYZ point)
    {
        var cos = Math.Cos(_angle);
        var sin = Math.Sin(_angle);
        return new ProjectPosition(
            _eastWest + point.X * cos - point.Y * sin,
            _northSouth + point.X * sin + point.Y * cos,
            _elevation + point.Z,
            _angle);
    }

    public void SetProjectPosition(XYZ point, ProjectPosition position)
    {
        Document.CheckModifiable();
        _angle = position.Angle;
        var cos = Math.Cos(_angle);
        var sin = Math.Sin(_angle);
        _eastWest = position.EastWest - (point.X * cos - point.Y * sin);
        _northSouth = position.NorthSouth - (point.X * sin + point.Y * cos);
        _elevation = position.Elevation - point.Z;
        Document.Changed(Id);
    }

    internal override bool VisibleIn(View view) => false;

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        writer.WriteNumber("eastWest", _eastWest);
        writer.WriteNumber("northSouth", _northSouth);
        writer.WriteNumber("elevation", _elevation);
        writer.WriteNumber("angle", _angle);
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        _eastWest = GeometryJson.Double(json, "eastWest");
        _northSouth = GeometryJson.Double(json, "northSouth");
        _elevation = GeometryJson.Double(json, "elevation");
        _angle = GeometryJson.Double(json, "angle");
    }
}

public partial class Document
{
    /// <summary>
    /// Read-only here, unlike Revit, where ActiveProjectLocation can also be set to switch the
    /// active location; this stub returns the first project location, creating one if the document
    /// has none.
    /// </summary>
    public ProjectLocation ActiveProjectLocation =>
        AllElements.OfType<ProjectLocation>().FirstOrDefault() ?? AddWhileLoading(new ProjectLocation(this));

    // Elements every project has (created on first use, outside any transaction).
    internal T AddWhileLoading<T>(T element) where T : Element
    {
        var wasLoading = Loading;
        Loading = true;
        try { return Add(element); }
        finally { Loading = wasLoading; }
    }
}
