// Stand-in for the Revit API (Autodesk.Revit.DB HostObject, HostObjAttributes, Wall, WallType, Floor, FloorType,
// CompoundStructure, HostObjectUtils): plain in-memory model, not Revit.
//
// Walls: a location curve (line or arc) on the base level, a location line (which plane of the layers the curve is),
// exterior side on the left of the curve direction (Revit draws clockwise walls with the exterior outside), flipped
// if "flipped". Height: base level elevation + WALL_BASE_OFFSET up to the top constraint level (WALL_HEIGHT_TYPE) +
// WALL_TOP_OFFSET, or + WALL_USER_HEIGHT_PARAM when unconnected. A straight wall's geometry is one box solid, cut by
// its hosted doors and windows, with these face references ("{n}:SURFACE"):
//   0 exterior side, 1 interior side, 2 start end, 3 end end, 4 top, 5 bottom,
//   6 + 4j .. 9 + 4j: opening j (hosted inserts by id): low jamb, high jamb, head, sill (no sill when it sits on the base).
// "-9999:{i}:SURFACE" is the plane between compound layers i-1 and i (0 = exterior face, LayerCount = interior face).
// Wall ends joined to another wall: an end lying on an end of a non-parallel wall (L) extends to that wall's far
// face; an end lying on the middle of one (T) stops at its near face.
// JSON: Wall "curve", "flipped", "locationLine"; HostObjAttributes "structure" {layers [{width, function, material,
// capFlag, wraps}], exteriorShells, interiorShells, structuralMaterialIndex, endCap, openingWrapping, verticallyCompound};
// WallType "kind", "width" (non-basic kinds); FloorType "thickness" (without a structure); Floor "profile" (loops of
// curves or points, first outer) and "offset" (top face above the level). A floor's top face is reference "1:SURFACE",
// its bottom "0:SURFACE", its straight edges' side faces "2:SURFACE".. in profile order.
using System.Text.Json;

namespace Autodesk.Revit.DB;

public enum MaterialFunctionAssignment { None = 0, Structure = 1, Substrate = 2, Insulation = 3, Finish1 = 4, Finish2 = 5, Membrane = 100, StructuralDeck = 200 }
public enum ShellLayerType { Exterior = 0, Interior = 1 }
public enum EndCapCondition { NoEndCap = 0, CapBothSides = 1, CapOtherSide = 2, NoEndsCapped = 3 }
public enum WallFunction { Interior = 0, Exterior = 1, Foundation = 2, Retaining = 3, Soffit = 4, CoreShaft = 5 }
public enum WallKind { Unknown = -1, Basic = 0, Curtain = 1, Stacked = 2 }
public enum WallLocationLine { WallCenterline = 0, CoreCenterline = 1, FinishFaceExterior = 2, FinishFaceInterior = 3, CoreExterior = 4, CoreInterior = 5 }

public class CompoundStructureLayer
{
    public CompoundStructureLayer() { }

    public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
    {
        Width = width; Function = function; MaterialId = materialId;
    }

    public double Width { get; set; }
    public MaterialFunctionAssignment Function { get; set; }
    internal ElementId MaterialId { get; set; } = ElementId.InvalidElementId;
    public bool LayerCapFlag { get; set; }

    internal CompoundStructureLayer Copy() => new(Width, Function, MaterialId) { LayerCapFlag = LayerCapFlag };
}

// Layers run from the exterior (index 0) to the interior. The core is the layers between the shells.
public class CompoundStructure
{
    List<CompoundStructureLayer> _layers = [];
    List<bool> _wraps = [];
    int _exteriorShells;
    int _interiorShells;
    int _structuralIndex = -1;

    CompoundStructure() { }

    public static CompoundStructure CreateSimpleCompoundStructure(IList<CompoundStructureLayer> layers)
    {
        if (layers is null || layers.Count == 0) throw new Exceptions.ArgumentException("A compound structure needs at least one layer.");
        var structure = new CompoundStructure();
        structure.SetLayers(layers);
        return structure;
    }

    public int LayerCount => _layers.Count;
    public bool IsVerticallyCompound { get; private set; }
    public EndCapCondition EndCap { get; set; } = EndCapCondition.NoEndCap;

    public int StructuralMaterialIndex
    {
        get => _structuralIndex;
        set
        {
            if (value < -1 || value >= _layers.Count) throw new Exceptions.ArgumentOutOfRangeException(nameof(value));
            _structuralIndex = value;
        }
    }

    public IList<CompoundStructureLayer> GetLayers() =>
        _layers.Select((l, i) => { var c = l.Copy(); c.LayerCapFlag = _wraps[i]; return c; }).ToList();

    void SetLayers(IList<CompoundStructureLayer> layers)
    {
        if (layers.Any(l => l.Width < 0)) throw new Exceptions.ArgumentException("A layer width is negative.");
        _layers = layers.Select(l => l.Copy()).ToList();
        _wraps = layers.Select(l => l.LayerCapFlag).ToList();
        _exteriorShells = Math.Min(_exteriorShells, _layers.Count);
        _interiorShells = Math.Min(_interiorShells, _layers.Count - _exteriorShells);
        if (_structuralIndex >= _layers.Count) _structuralIndex = -1;
    }

    public double GetWidth() => _layers.Sum(l => l.Width);

    public int GetFirstCoreLayerIndex() => _layers.Count == 0 ? -1 : _exteriorShells;
    public int GetLastCoreLayerIndex() => _layers.Count == 0 ? -1 : _layers.Count - 1 - _interiorShells;

    public void SetNumberOfShellLayers(ShellLayerType shellLayerType, int numLayers)
    {
        var other = shellLayerType == ShellLayerType.Exterior ? _interiorShells : _exteriorShells;
        if (numLayers < 0 || numLayers + other >= _layers.Count)
            throw new Exceptions.ArgumentOutOfRangeException("The shells would leave no core layer.");
        if (shellLayerType == ShellLayerType.Exterior) _exteriorShells = numLayers;
        else _interiorShells = numLayers;
    }

    public void SetParticipatesInWrapping(int layerIndex, bool participatesInWrapping)
    {
        Layer(layerIndex);
        _wraps[layerIndex] = participatesInWrapping;
    }

    CompoundStructureLayer Layer(int index) =>
        index >= 0 && index < _layers.Count ? _layers[index] : throw new Exceptions.ArgumentOutOfRangeException(nameof(index));

    // Widths of the exterior shells, the core and the interior shells.
    internal (double Exterior, double Core, double Interior) Parts()
    {
        var first = GetFirstCoreLayerIndex();
        var last = GetLastCoreLayerIndex();
        return (_layers.Take(first).Sum(l => l.Width),
            _layers.Skip(first).Take(last - first + 1).Sum(l => l.Width),
            _layers.Skip(last + 1).Sum(l => l.Width));
    }

    // Distance of a wall location line from the exterior face.
    internal double FromExterior(WallLocationLine line)
    {
        var (exterior, core, _) = Parts();
        var width = GetWidth();
        return line switch
        {
            WallLocationLine.FinishFaceExterior => 0,
            WallLocationLine.FinishFaceInterior => width,
            WallLocationLine.CoreExterior => exterior,
            WallLocationLine.CoreInterior => exterior + core,
            WallLocationLine.CoreCenterline => exterior + core / 2,
            _ => width / 2,
        };
    }

    internal CompoundStructure Copy() => new()
    {
        _layers = _layers.Select(l => l.Copy()).ToList(), _wraps = [.. _wraps], _exteriorShells = _exteriorShells,
        _interiorShells = _interiorShells, _structuralIndex = _structuralIndex, EndCap = EndCap,
        IsVerticallyCompound = IsVerticallyCompound,
    };

    internal void WriteJson(Utf8JsonWriter writer)
    {
        writer.WriteStartObject();
        writer.WriteStartArray("layers");
        for (var i = 0; i < _layers.Count; i++)
        {
            writer.WriteStartObject();
            writer.WriteNumber("width", _layers[i].Width);
            writer.WriteString("function", _layers[i].Function.ToString());
            writer.WriteNumber("material", _layers[i].MaterialId.Value);
            writer.WriteBoolean("wraps", _wraps[i]);
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
        writer.WriteNumber("exteriorShells", _exteriorShells);
        writer.WriteNumber("interiorShells", _interiorShells);
        writer.WriteNumber("structuralMaterialIndex", _structuralIndex);
        writer.WriteString("endCap", EndCap.ToString());
        if (IsVerticallyCompound) writer.WriteBoolean("verticallyCompound", true);
        writer.WriteEndObject();
    }

    internal static CompoundStructure ReadJson(JsonElement json)
    {
        var structure = new CompoundStructure();
        foreach (var layer in json.GetProperty("layers").EnumerateArray())
        {
            structure._layers.Add(new CompoundStructureLayer(
                GeometryJson.Double(layer, "width"),
                GeometryJson.Enum(layer, "function", MaterialFunctionAssignment.Structure),
                Json.Id(layer, "material", ElementId.InvalidElementId)));
            structure._wraps.Add(GeometryJson.Bool(layer, "wraps") || GeometryJson.Bool(layer, "capFlag"));
        }
        structure._exteriorShells = GeometryJson.Int(json, "exteriorShells");
        structure._interiorShells = GeometryJson.Int(json, "interiorShells");
        structure._structuralIndex = GeometryJson.Int(json, "structuralMaterialIndex", -1);
        structure.EndCap = GeometryJson.Enum(json, "endCap", EndCapCondition.NoEndCap);
        structure.IsVerticallyCompound = GeometryJson.Bool(json, "verticallyCompound");
        return structure;
    }
}

public class HostObject : Element
{
    private protected HostObject(Document document) : base(document) { }

    // Doors, windows and other family instances hosted by this element.
    public IList<ElementId> FindInserts(bool addRectOpenings, bool includeShadows, bool includeEmbeddedWalls, bool includeSharedEmbeddedInserts) =>
        Inserts().Select(f => f.Id).ToList();

    /// <summary>
    /// Only family instances whose host id is this element count as inserts here, ordered by id.
    /// FindInserts above returns them whatever its four flags say, whereas Revit uses those flags
    /// to include or leave out rectangular openings, shadows, embedded walls and shared embedded
    /// inserts.
    /// </summary>
    internal IEnumerable<FamilyInstance> Inserts() =>
        Document.AllElements.OfType<FamilyInstance>().Where(f => f.HostIdValue == Id).OrderBy(f => f.Id.Value);
}

public class HostObjAttributes : ElementType
{
    CompoundStructure? _structure;

    private protected HostObjAttributes(Document document) : base(document) { }

    internal CompoundStructure? Structure => _structure;

    public CompoundStructure? GetCompoundStructure() => _structure?.Copy();

    public void SetCompoundStructure(CompoundStructure structure)
    {
        if (structure is null || structure.LayerCount == 0) throw new Exceptions.ArgumentException("The compound structure is not valid.");
        Document.CheckModifiable();
        _structure = structure.Copy();
        Document.Changed(Id);
    }

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        if (_structure is null) return;
        writer.WritePropertyName("structure");
        _structure.WriteJson(writer);
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        _structure = json.TryGetProperty("structure", out var s) && s.ValueKind == JsonValueKind.Object ? CompoundStructure.ReadJson(s) : null;
    }
}

public class WallType : HostObjAttributes
{
    WallKind _kind = WallKind.Basic;
    double _width;

    internal WallType(Document document) : base(document)
    {
        CategoryId = new ElementId(BuiltInCategory.OST_Walls);
        AddParameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM, StorageType.Double, () => Width, null);
    }

    public WallKind Kind => _kind;
    public override string FamilyName => _kind switch { WallKind.Curtain => "Curtain Wall", WallKind.Stacked => "Stacked Wall", _ => "Basic Wall" };
    public double Width => Structure?.GetWidth() ?? _width;

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        writer.WriteString("kind", _kind.ToString());
        if (Structure is null) writer.WriteNumber("width", _width);
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        _kind = GeometryJson.Enum(json, "kind", WallKind.Basic);
        _width = GeometryJson.Double(json, "width");
    }
}

public class FloorType : HostObjAttributes
{
    double _thickness = 1.0;

    internal FloorType(Document document) : base(document) { CategoryId = new ElementId(BuiltInCategory.OST_Floors); }

    public override string FamilyName => "Floor";
    internal double Thickness => Structure?.GetWidth() ?? _thickness;

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        if (Structure is null) writer.WriteNumber("thickness", _thickness);
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        _thickness = GeometryJson.Double(json, "thickness", 1.0);
    }
}

public class Wall : HostObject, ITransformable
{
    Curve _curve = Line.CreateBound(XYZ.Zero, XYZ.BasisX);
    bool _flipped;
    WallLocationLine _locationLine = WallLocationLine.WallCenterline;
    const double JoinTolerance = 0.01;
    const double DefaultHeight = 10.0;

    internal Wall(Document document) : base(document)
    {
        CategoryId = new ElementId(BuiltInCategory.OST_Walls);
        AddParameter(BuiltInParameter.WALL_BASE_CONSTRAINT, StorageType.ElementId, () => LevelIdValue, v => { LevelIdValue = (ElementId)v!; });
        AddParameter(BuiltInParameter.WALL_HEIGHT_TYPE);
        AddParameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).StoredValue = DefaultHeight;
        AddParameter(BuiltInParameter.CURVE_ELEM_LENGTH, StorageType.Double, () => _curve.Length, null);
        AddParameter(BuiltInParameter.HOST_AREA_COMPUTED, StorageType.Double, () => _curve.Length * (Top - Bottom), null);
    }

    public WallType WallType => (WallType)Document.GetElement(TypeId)!;
    public double Width => (Document.GetElement(TypeId) as WallType)?.Width ?? 0;
    // Exterior side normal at the middle of the wall.
    internal XYZ Orientation
    {
        get
        {
            var tangent = (_curve.Evaluate(0.5 + 1e-6, true) - _curve.Evaluate(0.5 - 1e-6, true)).Normalize();
            var left = XYZ.BasisZ.CrossProduct(new XYZ(tangent.X, tangent.Y, 0)).Normalize();
            return _flipped ? -left : left;
        }
    }

    public override Location Location => new LocationCurve(() => _curve.Clone(), c =>
    {
        Document.CheckModifiable();
        _curve = c.Clone();
        Document.Changed(Id);
    });

    public void TransformBy(Transform transform) { _curve = _curve.CreateTransformed(transform); }

    // ---- frame of the wall ----

    internal double Bottom => ((Document.GetElement(LevelIdValue) as Level)?.Elevation ?? 0)
                              + (get_Parameter(BuiltInParameter.WALL_BASE_OFFSET)?.AsDouble() ?? 0);

    internal double Top
    {
        get
        {
            var topId = get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE)?.AsElementId();
            if (topId is not null && Document.GetElement(topId) is Level top)
                return top.Elevation + (get_Parameter(BuiltInParameter.WALL_TOP_OFFSET)?.AsDouble() ?? 0);
            var height = get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM)?.AsDouble() ?? 0;
            return Bottom + (height > 0 ? height : DefaultHeight);
        }
    }

    internal CompoundStructure? Structure => (Document.GetElement(TypeId) as WallType)?.Structure;

    // Distance of the location curve from the exterior face.
    internal double LocationFromExterior => Structure?.FromExterior(_locationLine) ?? (_locationLine switch
    {
        WallLocationLine.FinishFaceExterior or WallLocationLine.CoreExterior => 0,
        WallLocationLine.FinishFaceInterior or WallLocationLine.CoreInterior => Width,
        _ => Width / 2,
    });

    // Centre line of the wall (the location curve moved to the middle of the layers), in plan.
    internal Curve CenterCurve
    {
        get
        {
            var shift = LocationFromExterior - Width / 2;
            if (Math.Abs(shift) < 1e-12 || _curve is not Line) return _curve.Clone();
            return _curve.CreateTransformed(Transform.CreateTranslation(Orientation * shift));
        }
    }

    internal WallCurveInfo CurveInfo => new(_curve, Orientation, LocationFromExterior, Width);

    internal sealed record WallCurveInfo(Curve Curve, XYZ Exterior, double FromExterior, double Width);

    sealed record Frame(XYZ Start, XYZ Dir, XYZ Ext, double S0, double S1, double Z0, double Z1, double K, double W)
    {
        // Point at distance s along the wall, a along the exterior normal (from the location line), height z.
        public XYZ At(double s, double a, double z)
        {
            var p = Start + Dir * s + Ext * a;
            return new XYZ(p.X, p.Y, z);
        }

        public double AMin => K - W;
        public double AMax => K;
    }

    Frame? StraightFrame()
    {
        if (_curve is not Line line) return null;
        var start = line.GetEndPoint(0);
        var dir = line.Direction;
        var length = line.Length;
        return new Frame(start, dir, Orientation, -JoinExtension(0), length + JoinExtension(1), Bottom, Top, LocationFromExterior, Width);
    }

    // How far the wall end (0 start, 1 end) reaches past its location curve end because of joins.
    double JoinExtension(int end)
    {
        if (_curve is not Line line) return 0;
        var point = line.GetEndPoint(end);
        var body = end == 0 ? line.Direction : -line.Direction;
        double? lJoin = null, tJoin = null;
        foreach (var other in Document.AllElements.OfType<Wall>())
        {
            if (other == this || other._curve is not Line otherLine || other.Top <= Bottom || other.Bottom >= Top) continue;
            if (Math.Abs(otherLine.Direction.DotProduct(line.Direction)) > 0.99) continue;
            if (otherLine.Distance(point) > JoinTolerance) continue;
            var normal = other.Orientation;
            var cos = Math.Abs(line.Direction.DotProduct(normal));
            var towardExterior = body.DotProduct(normal) > 0;
            var k = other.LocationFromExterior;
            var near = towardExterior ? k : other.Width - k;
            var far = towardExterior ? other.Width - k : k;
            var atEnd = otherLine.GetEndPoint(0).DistanceTo(point) <= JoinTolerance || otherLine.GetEndPoint(1).DistanceTo(point) <= JoinTolerance;
            if (atEnd) lJoin = Math.Max(lJoin ?? double.MinValue, far / cos);
            else tJoin ??= -near / cos;
        }
        return tJoin ?? lJoin ?? 0;
    }

    sealed record Opening(double From, double To, double Sill, double Head, bool HasSill);

    List<Opening> Openings(Frame frame)
    {
        var result = new List<Opening>();
        foreach (var insert in Inserts())
        {
            var point = insert.PointValue;
            var center = (point - frame.Start).DotProduct(frame.Dir);
            var half = insert.OpeningWidth / 2;
            var sill = Math.Max(frame.Z0, insert.SillElevation);
            var head = Math.Min(frame.Z1, insert.SillElevation + insert.OpeningHeight);
            result.Add(new Opening(Math.Max(frame.S0, center - half), Math.Min(frame.S1, center + half), sill, head, sill > frame.Z0 + 1e-6));
        }
        return result;
    }

    static List<Curve> Loop(params XYZ[] points) =>
        points.Select((p, i) => (Curve)Line.CreateBound(p, points[(i + 1) % points.Length])).ToList();

    static PlanarFace Face(List<List<Curve>> loops, Reference? reference)
    {
        var outer = loops[0];
        var a = outer[0].GetEndPoint(0);
        var x = (outer[0].GetEndPoint(1) - a).Normalize();
        var y = (outer[^1].GetEndPoint(0) - a).Normalize();
        return new PlanarFace(a, x, y, loops, reference);
    }

    // The faces of a straight wall by reference index (null where the index has no face).
    List<PlanarFace?> Faces(Frame f, bool references)
    {
        Reference? R(int i) => references ? Reference.Surface(this, i) : null;
        var openings = Openings(f);
        var faces = new List<PlanarFace?>();
        double lo = f.AMin, hi = f.AMax;

        // Exterior side (normal +Ext) with the openings as holes.
        var exterior = new List<List<Curve>> { Loop(f.At(f.S0, hi, f.Z0), f.At(f.S0, hi, f.Z1), f.At(f.S1, hi, f.Z1), f.At(f.S1, hi, f.Z0)) };
        exterior.AddRange(openings.Where(o => o.To - o.From > Curve.ShortTolerance && o.Head - o.Sill > Curve.ShortTolerance)
            .Select(o => Loop(f.At(o.From, hi, o.Sill), f.At(o.To, hi, o.Sill), f.At(o.To, hi, o.Head), f.At(o.From, hi, o.Head))));
        faces.Add(Face(exterior, R(0)));
        var interior = new List<List<Curve>> { Loop(f.At(f.S0, lo, f.Z0), f.At(f.S1, lo, f.Z0), f.At(f.S1, lo, f.Z1), f.At(f.S0, lo, f.Z1)) };
        interior.AddRange(openings.Where(o => o.To - o.From > Curve.ShortTolerance && o.Head - o.Sill > Curve.ShortTolerance)
            .Select(o => Loop(f.At(o.From, lo, o.Sill), f.At(o.From, lo, o.Head), f.At(o.To, lo, o.Head), f.At(o.To, lo, o.Sill))));
        faces.Add(Face(interior, R(1)));

        faces.Add(Face([Loop(f.At(f.S0, lo, f.Z0), f.At(f.S0, lo, f.Z1), f.At(f.S0, hi, f.Z1), f.At(f.S0, hi, f.Z0))], R(2)));
        faces.Add(Face([Loop(f.At(f.S1, lo, f.Z0), f.At(f.S1, hi, f.Z0), f.At(f.S1, hi, f.Z1), f.At(f.S1, lo, f.Z1))], R(3)));
        faces.Add(Face([Loop(f.At(f.S0, lo, f.Z1), f.At(f.S1, lo, f.Z1), f.At(f.S1, hi, f.Z1), f.At(f.S0, hi, f.Z1))], R(4)));
        faces.Add(Face([Loop(f.At(f.S0, lo, f.Z0), f.At(f.S0, hi, f.Z0), f.At(f.S1, hi, f.Z0), f.At(f.S1, lo, f.Z0))], R(5)));

        for (var j = 0; j < openings.Count; j++)
        {
            var o = openings[j];
            var valid = o.To - o.From > Curve.ShortTolerance && o.Head - o.Sill > Curve.ShortTolerance;
            var n = 6 + 4 * j;
            faces.Add(valid ? Face([Loop(f.At(o.From, lo, o.Sill), f.At(o.From, hi, o.Sill), f.At(o.From, hi, o.Head), f.At(o.From, lo, o.Head))], R(n)) : null);
            faces.Add(valid ? Face([Loop(f.At(o.To, lo, o.Sill), f.At(o.To, lo, o.Head), f.At(o.To, hi, o.Head), f.At(o.To, hi, o.Sill))], R(n + 1)) : null);
            faces.Add(valid ? Face([Loop(f.At(o.From, lo, o.Head), f.At(o.From, hi, o.Head), f.At(o.To, hi, o.Head), f.At(o.To, lo, o.Head))], R(n + 2)) : null);
            faces.Add(valid && o.HasSill ? Face([Loop(f.At(o.From, lo, o.Sill), f.At(o.To, lo, o.Sill), f.At(o.To, hi, o.Sill), f.At(o.From, hi, o.Sill))], R(n + 3)) : null);
        }
        return faces;
    }

    // The plane between compound layers: index 0 is the exterior face, LayerCount the interior face.
    PlanarFace? LayerPlane(Frame f, int index)
    {
        var layers = Structure?.GetLayers();
        if (layers is null || index < 0 || index > layers.Count) return null;
        var a = f.K - layers.Take(index).Sum(l => l.Width);
        return Face([Loop(f.At(f.S0, a, f.Z0), f.At(f.S0, a, f.Z1), f.At(f.S1, a, f.Z1), f.At(f.S1, a, f.Z0))],
            new Reference(Id, $"-9999:{index}:SURFACE"));
    }

    public override GeometryElement? get_Geometry(Options options)
    {
        // A wall whose location curve is not a line, such as an arc wall, gets an empty geometry
        // element in this stub, while Revit returns a solid for curved walls too.
        if (StraightFrame() is not { } frame) return new GeometryElement([]);
        var faces = Faces(frame, options.ComputeReferences).OfType<PlanarFace>().ToList();
        var volume = (frame.S1 - frame.S0) * frame.W * (frame.Z1 - frame.Z0);
        return new GeometryElement([new Solid(faces, volume)]);
    }

    public override GeometryObject? GetGeometryObjectFromReference(Reference reference)
    {
        if (reference.ElementId != Id || StraightFrame() is not { } frame) return null;
        var parts = reference.Path.Split(':');
        if (parts is ["-9999", var layer, "SURFACE"] && int.TryParse(layer, out var layerIndex))
            return LayerPlane(frame, layerIndex);
        if (parts is [var face, "SURFACE"] && int.TryParse(face, out var faceIndex) && faceIndex >= 0)
        {
            var faces = Faces(frame, true);
            return faceIndex < faces.Count ? faces[faceIndex] : null;
        }
        return null;
    }

    public override BoundingBoxXYZ? get_BoundingBox(View? view)
    {
        var points = new List<XYZ>();
        foreach (var p in _curve.Tessellate())
        {
            // A straight wall spans its two faces; an arc wall is widened by its width all round.
            var offsets = _curve is Line
                ? new[] { Orientation * LocationFromExterior, Orientation * (LocationFromExterior - Width) }
                : new[] { new XYZ(Width, Width, 0), new XYZ(-Width, -Width, 0) };
            foreach (var q in offsets.Select(o => p + o))
            {
                points.Add(new XYZ(q.X, q.Y, Bottom));
                points.Add(new XYZ(q.X, q.Y, Top));
            }
        }
        return BoundingBoxXYZ.Of(points);
    }

    internal override bool VisibleIn(View view) => view.ShowsModel(this);

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        GeometryJson.WriteCurve(writer, "curve", _curve);
        if (_flipped) writer.WriteBoolean("flipped", true);
        writer.WriteString("locationLine", _locationLine.ToString());
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        _curve = GeometryJson.ReadCurve(json, "curve") ?? _curve;
        _flipped = GeometryJson.Bool(json, "flipped");
        _locationLine = GeometryJson.Enum(json, "locationLine", WallLocationLine.WallCenterline);
        if (get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM) is { HasValue: false } height) height.StoredValue = DefaultHeight;
    }

    // Faces the room-boundary and side-face lookups use.
    internal IList<Reference> SideFaces(ShellLayerType side) =>
        _curve is Line ? [Reference.Surface(this, side == ShellLayerType.Exterior ? 0 : 1)] : [];
}

public class Floor : HostObject, ITransformable
{
    List<List<Curve>> _profile = [];

    internal Floor(Document document) : base(document)
    {
        CategoryId = new ElementId(BuiltInCategory.OST_Floors);
        AddParameter(BuiltInParameter.HOST_AREA_COMPUTED, StorageType.Double, () => TopFace(false)?.Area ?? 0, null);
        AddParameter(BuiltInParameter.HOST_VOLUME_COMPUTED, StorageType.Double, () => (TopFace(false)?.Area ?? 0) * Thickness, null);
    }

    // Outer loop counter-clockwise, holes clockwise (seen from above).
    void Orient()
    {
        for (var i = 0; i < _profile.Count; i++)
        {
            var loop = CurveLoop.Create(_profile[i]);
            if (loop.IsCounterclockwise(XYZ.BasisZ) != (i == 0))
            {
                loop.Flip();
                _profile[i] = loop.ToList();
            }
        }
    }

    double Thickness => (Document.GetElement(TypeId) as FloorType)?.Thickness ?? 1.0;

    double _offset;

    // Height of the top face above the level.
    double TopElevation => ((Document.GetElement(LevelIdValue) as Level)?.Elevation ?? 0) + _offset;

    List<List<Curve>> LoopsAt(double z) =>
        _profile.Select(loop => loop.Select(c =>
        {
            var p = c.GetEndPoint(0);
            return c.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, z - p.Z)));
        }).ToList()).ToList();

    PlanarFace? TopFace(bool references)
    {
        if (_profile.Count == 0) return null;
        var z = TopElevation;
        return new PlanarFace(new XYZ(0, 0, z), XYZ.BasisX, XYZ.BasisY, LoopsAt(z), references ? Reference.Surface(this, 1) : null);
    }

    PlanarFace? BottomFace(bool references)
    {
        if (_profile.Count == 0) return null;
        var z = TopElevation - Thickness;
        var loops = LoopsAt(z).Select(loop =>
        {
            var reversed = CurveLoop.Create(loop);
            reversed.Flip();
            return reversed.ToList();
        }).ToList();
        return new PlanarFace(new XYZ(0, 0, z), XYZ.BasisX, -XYZ.BasisY, loops, references ? Reference.Surface(this, 0) : null);
    }

    // Side faces of straight profile edges, numbered from 2 in profile order.
    List<PlanarFace> SideFaces(bool references)
    {
        var faces = new List<PlanarFace>();
        var top = TopElevation;
        var n = 2;
        foreach (var curve in _profile.SelectMany(l => l))
        {
            var index = n++;
            // Arc edges of the profile get no side face here and only use up their reference
            // index, unlike Revit, where a floor's curved edge has a curved side face.
            if (curve is not Line line) continue;
            var a = line.GetEndPoint(0);
            var start = new XYZ(a.X, a.Y, top - Thickness);
            var edge = line.GetEndPoint(1) - a;
            faces.Add(PlanarFace.Rectangle(start, new XYZ(edge.X, edge.Y, 0), new XYZ(0, 0, Thickness), references ? Reference.Surface(this, index) : null));
        }
        return faces;
    }

    public override GeometryElement? get_Geometry(Options options)
    {
        var top = TopFace(options.ComputeReferences);
        if (top is null) return new GeometryElement([]);
        var faces = new List<Face> { BottomFace(options.ComputeReferences)!, top };
        faces.AddRange(SideFaces(options.ComputeReferences));
        return new GeometryElement([new Solid(faces, top.Area * Thickness)]);
    }

    public override GeometryObject? GetGeometryObjectFromReference(Reference reference)
    {
        if (reference.ElementId != Id) return null;
        return reference.Path switch
        {
            "1:SURFACE" => TopFace(true),
            "0:SURFACE" => BottomFace(true),
            _ => SideFaces(true).FirstOrDefault(f => f.Reference!.Path == reference.Path),
        };
    }

    public override BoundingBoxXYZ? get_BoundingBox(View? view)
    {
        var points = _profile.SelectMany(l => l.SelectMany(c => c.Tessellate())).ToList();
        if (points.Count == 0) return null;
        var top = TopElevation;
        return BoundingBoxXYZ.Of(points.Select(p => new XYZ(p.X, p.Y, top)).Concat(points.Select(p => new XYZ(p.X, p.Y, top - Thickness))));
    }

    public void TransformBy(Transform transform) =>
        _profile = _profile.Select(l => l.Select(c => c.CreateTransformed(transform)).ToList()).ToList();

    internal override bool VisibleIn(View view) => view.ShowsModel(this);

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        GeometryJson.WriteLoops(writer, "profile", _profile);
        if (_offset != 0) writer.WriteNumber("offset", _offset);
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        _profile = GeometryJson.ReadLoops(json, "profile");
        _offset = GeometryJson.Double(json, "offset");
        Orient();
    }
}

public static class HostObjectUtils
{
    /// <summary>
    /// For an arc wall this stub gives an empty list, while Revit returns the curved wall's side
    /// faces.
    /// </summary>
    public static IList<Reference> GetSideFaces(HostObject hostObject, ShellLayerType sideType) =>
        hostObject is Wall wall ? wall.SideFaces(sideType)
        : throw new Exceptions.ArgumentException("Side faces exist only for walls.");

    /// <summary>
    /// Only floors and straight walls get a top face here, and an arc wall gives an empty list,
    /// while Revit also returns the top face of a curved wall.
    /// </summary>
    public static IList<Reference> GetTopFaces(HostObject hostObject) => hostObject switch
    {
        Floor => [Reference.Surface(hostObject, 1)],
        Wall wall => wall.Location is LocationCurve { Curve: Line } ? [Reference.Surface(hostObject, 4)] : [],
        _ => [],
    };
}
