// Stand-in for the Revit API (Autodesk.Revit.DB Family, FamilySymbol, FamilyInstance): plain in-memory model, not Revit.
//
// A family instance stands at a point (LocationPoint, rotation about Z) with its symbol as type, optionally hosted
// (doors and windows: "host" is the wall id, the point lies on the wall's location curve at the level elevation) or
// owned by a view (title blocks on sheets). Openings take their width and height from the instance's DOOR_/WINDOW_/
// GENERIC_WIDTH/HEIGHT parameter if it has one, else from the symbol's; the sill from INSTANCE_SILL_HEIGHT_PARAM
// (default 0 for doors, 3 ft for windows). Columns are boxes of the symbol's width x depth from the base level
// (+ "baseOffset") to the top level (+ "topOffset") or "height"; their geometry is a GeometryInstance whose faces carry
// references "{n}:SURFACE" (0 bottom, 1 top, 2.. sides). GetReferences(FamilyInstanceReferenceType) gives the
// family's reference planes ("{type}:PLANE"): left/right at -/+ half the width along the hand direction, front/back
// at the host's faces, bottom/top at sill and head.
// JSON: FamilySymbol "family", "active", "width", "depth"; FamilyInstance "point", "rotation", "host", "facingFlipped",
// "handFlipped", "topLevel", "baseOffset", "topOffset", "height"; Family "extent" [minX, minY, maxX, maxY] and "content"
// (the loaded family file, kept in the project as Revit keeps a loaded family; a Family's "category" is ignored: its
// Category is null, as in Revit).
using System.Text.Json;

namespace Autodesk.Revit.DB;

public enum FamilyInstanceReferenceType
{
    Left = 0, CenterLeftRight = 1, Right = 2, Front = 3, CenterFrontBack = 4, Back = 5,
    Bottom = 6, CenterElevation = 7, Top = 8, NotAReference = 9, StrongReference = 10, WeakReference = 11,
}

public class Family : Element
{
    BoundingBoxUV? _extent;

    internal Family(Document document) : base(document) { }

    protected internal override bool NamesMustBeUnique => true;

    public ISet<ElementId> GetFamilySymbolIds() =>
        Document.AllElements.OfType<FamilySymbol>().Where(s => s.FamilyId == Id).Select(s => s.Id).ToHashSet();

    // Extent of the family's drawing (title blocks), in family coordinates.
    internal BoundingBoxUV? Extent { get => _extent; set => _extent = value; }

    // The loaded family file (a model file), saved with the project.
    internal JsonElement? Content { get; set; }

    internal override bool VisibleIn(View view) => false;

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        if (Content is { } content)
        {
            writer.WritePropertyName("content");
            content.WriteTo(writer);
        }
        if (_extent is null) return;
        writer.WriteStartArray("extent");
        foreach (var v in new[] { _extent.Min.U, _extent.Min.V, _extent.Max.U, _extent.Max.V }) writer.WriteNumberValue(v);
        writer.WriteEndArray();
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        // As in Revit, the family element itself has no category (its symbols and instances carry it).
        CategoryId = ElementId.InvalidElementId;
        _extent = json.TryGetProperty("extent", out var e) && e.ValueKind == JsonValueKind.Array
            ? new BoundingBoxUV(e[0].GetDouble(), e[1].GetDouble(), e[2].GetDouble(), e[3].GetDouble()) : null;
        Content = json.TryGetProperty("content", out var c) ? c.Clone() : null;
    }
}

public class FamilySymbol : ElementType
{
    bool _active = true;
    double _width = 1.0;
    double _depth = 1.0;

    internal FamilySymbol(Document document) : base(document) { }

    internal ElementId FamilyId { get; set; } = ElementId.InvalidElementId;

    public Family Family => Document.GetElement(FamilyId) as Family
                            ?? throw new Exceptions.InvalidOperationException("The symbol has no family.");

    public override string FamilyName => (Document.GetElement(FamilyId) as Family)?.NameValue ?? "";
    public bool IsActive => _active;

    internal void Deactivate() => _active = false;

    public void Activate()
    {
        if (_active) return;
        Document.CheckModifiable();
        _active = true;
        Document.Changed(Id);
    }

    // Section of a column symbol (feet): width along the instance's X, depth along its Y.
    internal double Width => Positive(BuiltInParameter.GENERIC_WIDTH) ?? _width;
    internal double Depth => _depth;

    internal double? Positive(params BuiltInParameter[] parameters)
    {
        foreach (var bip in parameters)
            if (get_Parameter(bip) is { StorageType: StorageType.Double, HasValue: true } p && p.AsDouble() > 0)
                return p.AsDouble();
        return null;
    }

    internal override bool DependsOn(ElementId id) => base.DependsOn(id) || FamilyId == id;

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        writer.WriteNumber("family", FamilyId.Value);
        if (!_active) writer.WriteBoolean("active", false);
        writer.WriteNumber("width", _width);
        writer.WriteNumber("depth", _depth);
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        FamilyId = Json.Id(json, "family", ElementId.InvalidElementId);
        _active = GeometryJson.Bool(json, "active", true);
        _width = GeometryJson.Double(json, "width", 1.0);
        _depth = GeometryJson.Double(json, "depth", 1.0);
    }
}

public class FamilyInstance : Element, ITransformable
{
    XYZ _point = XYZ.Zero;
    double _rotation;
    bool _facingFlipped, _handFlipped;
    ElementId _topLevel = ElementId.InvalidElementId;
    double _baseOffset, _topOffset, _height = 10.0;

    internal FamilyInstance(Document document) : base(document) { }

    internal static FamilyInstance Place(Document document, FamilySymbol symbol, XYZ point, Element? host, ElementId levelId, ElementId ownerViewId)
    {
        if (!symbol.IsActive) throw new Exceptions.ArgumentException("The symbol is not active.");
        var instance = new FamilyInstance(document)
        {
            TypeId = symbol.Id, CategoryId = symbol.CategoryId, _point = point,
            HostIdValue = host?.Id ?? ElementId.InvalidElementId, LevelIdValue = levelId, OwnerViewIdValue = ownerViewId,
            NameValue = symbol.NameValue,
        };
        instance.RegisterKindParameters();
        if (host is Wall wall && wall.Location is LocationCurve { Curve: Line axis })
        {
            // Doors and windows sit on the wall's location line, facing its exterior.
            var t = Math.Clamp((point - axis.GetEndPoint(0)).DotProduct(axis.Direction), 0, axis.Length);
            var onAxis = axis.GetEndPoint(0) + axis.Direction * t;
            instance._point = new XYZ(onAxis.X, onAxis.Y, (document.GetElement(wall.LevelId) as Level)?.Elevation ?? point.Z);
            instance._rotation = Math.Atan2(axis.Direction.Y, axis.Direction.X);
            if (levelId == ElementId.InvalidElementId) instance.LevelIdValue = wall.LevelId;
        }
        return document.Add(instance);
    }

    internal ElementId HostIdValue { get; set; } = ElementId.InvalidElementId;
    internal XYZ PointValue => _point;

    public FamilySymbol Symbol => (FamilySymbol)Document.GetElement(TypeId)!;
    public Element? Host => Document.GetElement(HostIdValue);

    XYZ Axis => new(Math.Cos(_rotation), Math.Sin(_rotation), 0);

    public XYZ HandOrientation => _handFlipped ? -Axis : Axis;

    // Facing: the host's exterior side (or the instance's +Y), reversed when flipped.
    public XYZ FacingOrientation
    {
        get
        {
            var facing = Host is Wall wall ? wall.Orientation : XYZ.BasisZ.CrossProduct(Axis);
            return _facingFlipped ? -facing : facing;
        }
    }

    public override Location Location => new LocationPoint(() => _point, p =>
    {
        Document.CheckModifiable();
        _point = p;
        Document.Changed(Id);
    }, () => _rotation, TransformBy);

    public void TransformBy(Transform transform)
    {
        _point = transform.OfPoint(_point);
        var axis = transform.OfVector(Axis);
        _rotation = Math.Atan2(axis.Y, axis.X);
    }

    // Columns carry their base level as FAMILY_BASE_LEVEL_PARAM (a model file may give it instead of "levelId").
    void RegisterKindParameters()
    {
        if (!IsColumn) return;
        if (get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM)?.AsElementId() is { } given && given != ElementId.InvalidElementId)
            LevelIdValue = given;
        AddParameter(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM, StorageType.ElementId, () => LevelIdValue, v => LevelIdValue = (ElementId)v!);
    }

    bool IsCategory(BuiltInCategory category) => CategoryId.Value == (long)category;
    bool IsDoor => IsCategory(BuiltInCategory.OST_Doors);
    bool IsWindow => IsCategory(BuiltInCategory.OST_Windows);
    bool IsColumn => IsCategory(BuiltInCategory.OST_Columns) || IsCategory(BuiltInCategory.OST_StructuralColumns);

    double? Own(params BuiltInParameter[] parameters)
    {
        foreach (var bip in parameters)
            if (get_Parameter(bip) is { StorageType: StorageType.Double, HasValue: true } p && p.AsDouble() > 0)
                return p.AsDouble();
        return null;
    }

    // Opening size of doors and windows (feet).
    internal double OpeningWidth
    {
        get
        {
            BuiltInParameter[] widths = [BuiltInParameter.DOOR_WIDTH, BuiltInParameter.WINDOW_WIDTH, BuiltInParameter.GENERIC_WIDTH];
            return Own(widths) ?? (Document.GetElement(TypeId) as FamilySymbol)?.Positive(widths) ?? 3.0;
        }
    }

    internal double OpeningHeight
    {
        get
        {
            BuiltInParameter[] heights = [BuiltInParameter.DOOR_HEIGHT, BuiltInParameter.WINDOW_HEIGHT, BuiltInParameter.GENERIC_HEIGHT];
            return Own(heights) ?? (Document.GetElement(TypeId) as FamilySymbol)?.Positive(heights) ?? (IsWindow ? 4.0 : 7.0);
        }
    }

    double LevelElevation => (Document.GetElement(LevelIdValue) as Level)?.Elevation ?? _point.Z;

    internal double SillElevation =>
        LevelElevation + (get_Parameter(BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM) is { HasValue: true } sill
            ? sill.AsDouble() : IsWindow ? 3.0 : 0.0);

    double ColumnBottom => LevelElevation + _baseOffset;
    double ColumnTop => Document.GetElement(_topLevel) is Level top ? top.Elevation + _topOffset : ColumnBottom + _height;

    // ---- references and geometry ----

    public IList<Reference> GetReferences(FamilyInstanceReferenceType referenceType) =>
        ReferencePlane(referenceType) is null ? [] : [new Reference(Id, $"{(int)referenceType}:PLANE")];

    Plane? ReferencePlane(FamilyInstanceReferenceType type)
    {
        var hand = HandOrientation;
        var facing = FacingOrientation;
        var half = (Host is null && IsColumn ? Symbol.Width : OpeningWidth) / 2;
        var depth = Host is Wall wall ? wall.Width / 2 : (IsColumn ? Symbol.Depth / 2 : 0.5);
        var bottom = Host is not null ? SillElevation : IsColumn ? ColumnBottom : _point.Z;
        var top = Host is not null ? SillElevation + OpeningHeight : IsColumn ? ColumnTop : _point.Z;
        var p = new XYZ(_point.X, _point.Y, bottom);
        return type switch
        {
            FamilyInstanceReferenceType.Left => Plane.CreateByNormalAndOrigin(hand, p - hand * half),
            FamilyInstanceReferenceType.CenterLeftRight => Plane.CreateByNormalAndOrigin(hand, p),
            FamilyInstanceReferenceType.Right => Plane.CreateByNormalAndOrigin(hand, p + hand * half),
            FamilyInstanceReferenceType.Front => Plane.CreateByNormalAndOrigin(facing, p + facing * depth),
            FamilyInstanceReferenceType.CenterFrontBack => Plane.CreateByNormalAndOrigin(facing, p),
            FamilyInstanceReferenceType.Back => Plane.CreateByNormalAndOrigin(facing, p - facing * depth),
            FamilyInstanceReferenceType.Bottom => Plane.CreateByNormalAndOrigin(XYZ.BasisZ, p),
            FamilyInstanceReferenceType.CenterElevation => Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(p.X, p.Y, (bottom + top) / 2)),
            FamilyInstanceReferenceType.Top => Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(p.X, p.Y, top)),
            _ => null,
        };
    }

    // Column box in its own coordinates (origin at the base point), faces referenced through this instance.
    Solid ColumnSolid(bool references)
    {
        var symbol = Symbol;
        double w = symbol.Width / 2, d = symbol.Depth / 2;
        var profile = new List<XYZ> { new(-w, -d, 0), new(w, -d, 0), new(w, d, 0), new(-w, d, 0) };
        return Solid.Prism(profile, 0, ColumnTop - ColumnBottom, i => references ? Reference.Surface(this, i) : null);
    }

    Transform ColumnTransform
    {
        get
        {
            var t = Transform.CreateRotation(XYZ.BasisZ, _rotation);
            t.Origin = new XYZ(_point.X, _point.Y, ColumnBottom);
            return t;
        }
    }

    internal Transform GetTransform()
    {
        var t = Transform.CreateRotation(XYZ.BasisZ, _rotation);
        t.Origin = _point;
        return t;
    }

    public override GeometryElement? get_Geometry(Options options)
    {
        if (!IsColumn) return null;
        return new GeometryElement([new GeometryInstance(new GeometryElement([ColumnSolid(options.ComputeReferences)]), ColumnTransform, TypeId)]);
    }

    public override GeometryObject? GetGeometryObjectFromReference(Reference reference)
    {
        if (reference.ElementId != Id) return null;
        var parts = reference.Path.Split(':');
        if (parts is [var type, "PLANE"] && int.TryParse(type, out var t)) return ReferencePlane((FamilyInstanceReferenceType)t);
        if (IsColumn && parts is [var face, "SURFACE"] && int.TryParse(face, out var index))
        {
            var faces = ColumnSolid(true).Faces;
            return index >= 0 && index < faces.Size ? faces[index].Transformed(ColumnTransform) : null;
        }
        return null;
    }

    public override BoundingBoxXYZ? get_BoundingBox(View? view)
    {
        if (Host is Wall wall)
        {
            var hand = HandOrientation;
            var exterior = wall.Orientation;
            var a = wall.LocationFromExterior;
            var half = OpeningWidth / 2;
            var points = new List<XYZ>();
            foreach (var s in new[] { -half, half })
                foreach (var across in new[] { a, a - wall.Width })
                    foreach (var z in new[] { SillElevation, SillElevation + OpeningHeight })
                    {
                        var p = _point + hand * s + exterior * across;
                        points.Add(new XYZ(p.X, p.Y, z));
                    }
            return BoundingBoxXYZ.Of(points);
        }
        if (IsColumn) return get_Geometry(new Options())!.GetBoundingBox();
        if (Symbol.Family.Extent is { } extent)
        {
            var t = GetTransform();
            return BoundingBoxXYZ.Of(new[] { extent.Min, new UV(extent.Max.U, extent.Min.V), extent.Max, new UV(extent.Min.U, extent.Max.V) }
                .Select(uv => t.OfPoint(new XYZ(uv.U, uv.V, 0))));
        }
        return new BoundingBoxXYZ(_point - new XYZ(0.5, 0.5, 0), _point + new XYZ(0.5, 0.5, 1));
    }

    internal override bool DependsOn(ElementId id) => base.DependsOn(id) || HostIdValue == id;

    internal override bool VisibleIn(View view)
    {
        if (OwnerViewIdValue != ElementId.InvalidElementId) return OwnerViewIdValue == view.Id;
        if (Host is { } host) return host.VisibleIn(view) && !view.GetCategoryHidden(CategoryId);
        return view.ShowsModel(this);
    }

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        GeometryJson.WriteXyz(writer, "point", _point);
        if (_rotation != 0) writer.WriteNumber("rotation", _rotation);
        if (HostIdValue != ElementId.InvalidElementId) writer.WriteNumber("host", HostIdValue.Value);
        if (_facingFlipped) writer.WriteBoolean("facingFlipped", true);
        if (_handFlipped) writer.WriteBoolean("handFlipped", true);
        if (_topLevel != ElementId.InvalidElementId) writer.WriteNumber("topLevel", _topLevel.Value);
        if (_baseOffset != 0) writer.WriteNumber("baseOffset", _baseOffset);
        if (_topOffset != 0) writer.WriteNumber("topOffset", _topOffset);
        writer.WriteNumber("height", _height);
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        _point = GeometryJson.ReadXyz(json, "point", XYZ.Zero)!;
        _rotation = GeometryJson.Double(json, "rotation");
        HostIdValue = Json.Id(json, "host", ElementId.InvalidElementId);
        _facingFlipped = GeometryJson.Bool(json, "facingFlipped");
        _handFlipped = GeometryJson.Bool(json, "handFlipped");
        _topLevel = Json.Id(json, "topLevel", ElementId.InvalidElementId);
        _baseOffset = GeometryJson.Double(json, "baseOffset");
        _topOffset = GeometryJson.Double(json, "topOffset");
        _height = GeometryJson.Double(json, "height", 10.0);
        if (CategoryId == ElementId.InvalidElementId && Document.GetElement(TypeId) is FamilySymbol symbol) CategoryId = symbol.CategoryId;
        RegisterKindParameters();
    }
}
