// Stand-in for the Revit API (Autodesk.Revit.DB Dimension, DimensionType, TextNote, TextNoteType, CurveElement,
// DetailCurve, ModelCurve, ImageType, ImageInstance, ImportInstance): plain in-memory model, not Revit.
//
// Dimensions measure: each reference resolves to a plane (a planar face, a level, a family reference plane) or a
// line (a grid, a straight edge, seen in the view as a plane through it). The references must be parallel and the
// dimension line must not run along them; the value of a segment is the distance between consecutive references
// along their common normal (references sorted along the line). Values are read from the current geometry, so they
// follow moved walls and levels. As in Revit, a two-reference dimension has Value and no Segments; a longer one has
// Segments and a null Value.
// Text notes: the extent is worked out from the text, the type's TEXT_SIZE, TEXT_WIDTH_SCALE and bold flag (a character
// is 0.75 x size wide, a line 1.7 x size high, on paper), wrapped at Width when the note has one, times the owner
// view's scale for model views. Coord is the top-left/centre/right corner by the alignments.
// JSON: Dimension "line", "references" (stable strings), "locked", "equal", "lockedSegments"; DimensionType
// "styleType"; TextNote "text", "coord", "width", "horizontalAlignment", "verticalAlignment"; CurveElement "curve",
// "sketchPlane", "areaScheme"; ImageType "path", "pixelWidth", "pixelHeight", "resolution"; ImageInstance "center",
// "width"; ImportInstance "path", "min", "max".
using System.Collections;
using System.Text.Json;

namespace Autodesk.Revit.DB;

/// <summary>
/// Keeps annotation elements as plain fields on Element subclasses. Each subclass writes and reads
/// its own JSON after the base class does, and the property setters call Document.CheckModifiable
/// before a change and Document.Changed after it. DimensionSegment and DimensionSegmentArray hold
/// no values. They call back into their Dimension by index, and the Dimension re-measures its
/// references on every read. If measuring throws an ApplicationException, it falls back to NaN
/// positions, so the values read as null. References loaded from JSON stay as strings in _stored
/// until _references is first read, and are then resolved once through the document.
/// </summary>
public enum DimensionStyleType
{
    Linear = 0, Angular = 1, Radial = 2, ArcLength = 3, SpotElevation = 4, SpotCoordinate = 5, SpotSlope = 6,
    Diameter = 7, LinearFixed = 8, AlignmentStationLabel = 9,
}

public class DimensionType : ElementType
{
    DimensionStyleType _styleType = DimensionStyleType.Linear;

    internal DimensionType(Document document) : base(document) { CategoryId = new ElementId(BuiltInCategory.OST_Dimensions); }

    public DimensionStyleType StyleType => _styleType;
    public override string FamilyName => _styleType == DimensionStyleType.Linear ? "Linear Dimension Style" : _styleType + " Dimension Style";

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        writer.WriteString("styleType", _styleType.ToString());
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        _styleType = GeometryJson.Enum(json, "styleType", DimensionStyleType.Linear);
    }
}

public class DimensionSegment
{
    readonly Dimension _dimension;
    readonly int _index;

    internal DimensionSegment(Dimension dimension, int index) { _dimension = dimension; _index = index; }

    public double? Value => _dimension.SegmentValue(_index);

    public bool IsLocked
    {
        get => _dimension.SegmentLocked(_index);
        set => _dimension.SetSegmentLocked(_index, value);
    }
}

public class DimensionSegmentArray : IEnumerable
{
    readonly List<DimensionSegment> _items;
    internal DimensionSegmentArray(List<DimensionSegment> items) { _items = items; }
    public int Size => _items.Count;
    public bool IsEmpty => _items.Count == 0;
    public DimensionSegment this[int index] => _items[index];
    public IEnumerator GetEnumerator() => _items.GetEnumerator();
}

public class Dimension : Element, ITransformable
{
    Line _line = Line.CreateBound(XYZ.Zero, XYZ.BasisX);
    List<Reference> _resolved = [];
    List<string>? _stored;
    bool _locked, _equal;
    HashSet<int> _lockedSegments = [];

    internal Dimension(Document document) : base(document) { CategoryId = new ElementId(BuiltInCategory.OST_Dimensions); }

    internal static Dimension Create(Document document, View view, Line line, ReferenceArray references, DimensionType? type)
    {
        if (view is null || view.IsTemplate || view.ViewType is ViewType.ThreeD or ViewType.Schedule)
            throw new Exceptions.ArgumentException("Dimensions cannot be created in this view.");
        if (references is null || references.Size < 2)
            throw new Exceptions.ArgumentException("A dimension needs at least two references.");
        var dimension = new Dimension(document)
        {
            _line = line, _resolved = references.Items.ToList(), OwnerViewIdValue = view.Id,
            TypeId = type?.Id ?? document.AllElements.OfType<DimensionType>().FirstOrDefault(t => t.StyleType == DimensionStyleType.Linear)?.Id
                     ?? ElementId.InvalidElementId,
        };
        // Fails with ArgumentException when the references cannot be measured along the line.
        dimension.Measure(view);
        return document.Add(dimension);
    }

    public ReferenceArray References
    {
        get
        {
            var array = new ReferenceArray();
            foreach (var reference in Sorted().Select(m => m.Reference)) array.Append(reference);
            return array;
        }
    }

    int NumberOfSegments => _references.Count > 2 ? _references.Count - 1 : 0;

    public double? Value => _references.Count == 2 ? SegmentValue(0) : null;

    public DimensionSegmentArray Segments =>
        new(Enumerable.Range(0, NumberOfSegments).Select(i => new DimensionSegment(this, i)).ToList());

    public bool IsLocked
    {
        get => _locked;
        set { Document.CheckModifiable(); _locked = value; Document.Changed(Id); }
    }

    public bool AreSegmentsEqual
    {
        get => _equal;
        set
        {
            if (value && NumberOfSegments < 2) throw new Exceptions.InvalidOperationException("Equality needs a dimension with several segments.");
            Document.CheckModifiable();
            _equal = value;
            Document.Changed(Id);
        }
    }

    // References as created; after loading they are kept as stable strings until first used, since the
    // referenced elements may load after the dimension.
    List<Reference> _references
    {
        get
        {
            if (_stored is not null)
            {
                _resolved = _stored.Select(ParseStored).ToList();
                _stored = null;
            }
            return _resolved;
        }
    }

    internal bool SegmentLocked(int index) => _lockedSegments.Contains(index);

    internal void SetSegmentLocked(int index, bool value)
    {
        Document.CheckModifiable();
        if (value) _lockedSegments.Add(index); else _lockedSegments.Remove(index);
        Document.Changed(Id);
    }

    // Position of each reference along the line's measuring normal, sorted along the line.
    List<(Reference Reference, double Position)> Sorted()
    {
        try { return Measure(Document.GetElement(OwnerViewIdValue) as View); }
        catch (Exceptions.ApplicationException) { return _references.Select(r => (r, double.NaN)).ToList(); }
    }

    internal double? SegmentValue(int index)
    {
        var sorted = Sorted();
        if (index + 1 >= sorted.Count) return null;
        var value = Math.Abs(sorted[index + 1].Position - sorted[index].Position);
        return double.IsFinite(value) ? value : null;
    }

    List<(Reference Reference, double Position)> Measure(View? view)
    {
        var viewNormal = view?.ViewDirection ?? XYZ.BasisZ;
        XYZ? normal = null;
        var result = new List<(Reference, double)>();
        foreach (var reference in _references)
        {
            var (point, n) = Datum(Document, reference, viewNormal)
                             ?? throw new Exceptions.ArgumentException("One of the references is not valid for a dimension.");
            normal ??= n;
            if (Math.Abs(Math.Abs(n.DotProduct(normal)) - 1) > 1e-6)
                throw new Exceptions.ArgumentException("The references are not parallel.");
            result.Add((reference, point.DotProduct(normal)));
        }
        var along = normal!.DotProduct(_line.Direction);
        if (Math.Abs(along) < 1e-9) throw new Exceptions.ArgumentException("The dimension line runs along the references.");
        if (along < 0) result = result.Select(r => (r.Item1, -r.Item2)).ToList();
        return result.OrderBy(r => r.Item2).ToList();
    }

    // A reference as a plane: a point on it and its normal.
    internal static (XYZ Point, XYZ Normal)? Datum(Document document, Reference reference, XYZ viewNormal)
    {
        var element = document.GetElement(reference.ElementId);
        if (element is null) return null;
        switch (element.GetGeometryObjectFromReference(reference))
        {
            case PlanarFace face: return (face.Origin, face.FaceNormal);
            case Plane plane: return (plane.Origin, plane.Normal);
            case Line line: return LineDatum(line.Origin, line.Direction, viewNormal);
            case Edge edge when edge.AsCurve() is Line line: return LineDatum(line.Origin, line.Direction, viewNormal);
            default: return null;
        }
    }

    static (XYZ, XYZ)? LineDatum(XYZ origin, XYZ direction, XYZ viewNormal)
    {
        var normal = direction.CrossProduct(viewNormal);
        return normal.IsZeroLength() ? null : (origin, normal.Normalize());
    }

    public void TransformBy(Transform transform) => _line = (Line)_line.CreateTransformed(transform);

    internal override bool DependsOn(ElementId id) => base.DependsOn(id) || _references.Any(r => r.ElementId == id);

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        GeometryJson.WriteCurve(writer, "line", _line);
        writer.WriteStartArray("references");
        foreach (var reference in _references)
            writer.WriteStringValue(Document.GetElement(reference.ElementId) is { } e
                ? (reference.Path.Length == 0 ? e.UniqueId : e.UniqueId + ":" + reference.Path)
                : reference.ElementId.Value + "#" + reference.Path);
        writer.WriteEndArray();
        if (_locked) writer.WriteBoolean("locked", true);
        if (_equal) writer.WriteBoolean("equal", true);
        if (_lockedSegments.Count > 0)
        {
            writer.WriteStartArray("lockedSegments");
            foreach (var i in _lockedSegments.Order()) writer.WriteNumberValue(i);
            writer.WriteEndArray();
        }
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        _line = GeometryJson.ReadCurve(json, "line") as Line ?? _line;
        _stored = json.TryGetProperty("references", out var refs) ? refs.EnumerateArray().Select(r => r.GetString() ?? "").ToList() : [];
        _locked = GeometryJson.Bool(json, "locked");
        _equal = GeometryJson.Bool(json, "equal");
        _lockedSegments = json.TryGetProperty("lockedSegments", out var ls) ? ls.EnumerateArray().Select(v => v.GetInt32()).ToHashSet() : [];
    }

    // A stored reference: the stable string, or "{id}#{path}" when the element was missing at save time.
    Reference ParseStored(string text)
    {
        var hash = text.IndexOf('#');
        if (hash > 0 && long.TryParse(text[..hash], out var raw)) return new Reference(new ElementId(raw), text[(hash + 1)..]);
        var colon = text.IndexOf(':');
        var element = Document.GetElement(colon < 0 ? text : text[..colon]);
        return new Reference(element?.Id ?? ElementId.InvalidElementId, colon < 0 ? "" : text[(colon + 1)..]);
    }
}

// ---- text ----

public enum HorizontalTextAlignment { Left = 0, Center = 1, Right = 2 }
public enum VerticalTextAlignment { Top = 0, Middle = 1, Bottom = 2 }

public class TextNoteOptions
{
    public TextNoteOptions() { }
    public TextNoteOptions(ElementId typeId) { TypeId = typeId; }

    public ElementId TypeId { get; set; } = ElementId.InvalidElementId;
    public HorizontalTextAlignment HorizontalAlignment { get; set; } = HorizontalTextAlignment.Left;
    public VerticalTextAlignment VerticalAlignment { get; set; } = VerticalTextAlignment.Top;
}

public class TextNoteType : ElementType
{
    internal TextNoteType(Document document) : base(document) { CategoryId = new ElementId(BuiltInCategory.OST_TextNotes); }

    public override string FamilyName => "Text";

    internal double Size => get_Parameter(BuiltInParameter.TEXT_SIZE)?.AsDouble() is > 0 and var s ? s : 2.5 / 304.8;
    internal double WidthScale => get_Parameter(BuiltInParameter.TEXT_WIDTH_SCALE)?.AsDouble() is > 0 and var w ? w : 1.0;
    internal bool Bold => get_Parameter(BuiltInParameter.TEXT_STYLE_BOLD)?.AsInteger() == 1;
    internal double CharacterWidth => Size * 0.75 * WidthScale * (Bold ? 1.1 : 1.0);
}

public class TextElement : Element, ITransformable
{
    string _text = "";
    XYZ _coord = XYZ.Zero;
    double? _width;
    HorizontalTextAlignment _horizontal = HorizontalTextAlignment.Left;
    VerticalTextAlignment _vertical = VerticalTextAlignment.Top;

    private protected TextElement(Document document) : base(document) { }

    public string Text
    {
        get => _text;
        set { Document.CheckModifiable(); _text = value ?? ""; Document.Changed(Id); }
    }

    public XYZ Coord
    {
        get => _coord;
        set { Document.CheckModifiable(); _coord = value; Document.Changed(Id); }
    }

    public HorizontalTextAlignment HorizontalAlignment
    {
        get => _horizontal;
        set { Document.CheckModifiable(); _horizontal = value; Document.Changed(Id); }
    }

    public VerticalTextAlignment VerticalAlignment
    {
        get => _vertical;
        set { Document.CheckModifiable(); _vertical = value; Document.Changed(Id); }
    }

    // Width of the note on paper (feet): the wrap width, or the unwrapped text's own width.
    public double Width
    {
        get => _width ?? Lines(null).Max(l => l.Length) * (Type?.CharacterWidth ?? 2.5 / 304.8 * 0.75);
        set
        {
            if (value < GetMinimumAllowedWidth(Document, TypeId) || value > GetMaximumAllowedWidth(Document, TypeId))
                throw new Exceptions.ArgumentOutOfRangeException("The width is outside the allowed range.");
            Document.CheckModifiable();
            _width = value;
            Document.Changed(Id);
        }
    }

    public static double GetMinimumAllowedWidth(Document document, ElementId typeId) =>
        (document.GetElement(typeId) as TextNoteType)?.CharacterWidth ?? 1.0 / 304.8;

    public static double GetMaximumAllowedWidth(Document document, ElementId typeId) => 1500.0 / 304.8;

    internal TextNoteType? Type => Document.GetElement(TypeId) as TextNoteType;

    internal void Place(string text, XYZ coord, HorizontalTextAlignment horizontal, VerticalTextAlignment vertical)
    {
        _text = text; _coord = coord; _horizontal = horizontal; _vertical = vertical;
    }

    // Lines after explicit breaks and wrapping at `width` (paper feet; null: no wrapping).
    List<string> Lines(double? width)
    {
        var lines = new List<string>();
        var perLine = width is { } w ? Math.Max(1, (int)Math.Floor(w / (Type?.CharacterWidth ?? 2.5 / 304.8 * 0.75) + 1e-9)) : int.MaxValue;
        foreach (var paragraph in _text.Replace("\r", "").Split('\n'))
        {
            var current = "";
            foreach (var word in paragraph.Split(' '))
            {
                var candidate = current.Length == 0 ? word : current + " " + word;
                if (candidate.Length <= perLine || current.Length == 0) { current = candidate; continue; }
                lines.Add(current);
                current = word;
            }
            while (current.Length > perLine) { lines.Add(current[..perLine]); current = current[perLine..]; }
            lines.Add(current);
        }
        return lines;
    }

    public override BoundingBoxXYZ? get_BoundingBox(View? view)
    {
        var owner = Document.GetElement(OwnerViewIdValue) as View;
        if (view is not null && owner is not null && view.Id != owner.Id) return null;
        var size = Type?.Size ?? 2.5 / 304.8;
        var lines = Lines(_width);
        var scale = owner is null || owner.ViewType is ViewType.DrawingSheet ? 1 : Math.Max(1, owner.Scale);
        var width = (_width ?? lines.Max(l => l.Length) * (Type?.CharacterWidth ?? size * 0.75)) * scale;
        var height = lines.Count * size * 1.7 * scale;
        var left = _horizontal switch { HorizontalTextAlignment.Center => _coord.X - width / 2, HorizontalTextAlignment.Right => _coord.X - width, _ => _coord.X };
        var top = _vertical switch { VerticalTextAlignment.Middle => _coord.Y + height / 2, VerticalTextAlignment.Bottom => _coord.Y + height, _ => _coord.Y };
        return new BoundingBoxXYZ(new XYZ(left, top - height, _coord.Z), new XYZ(left + width, top, _coord.Z));
    }

    public void TransformBy(Transform transform) => _coord = transform.OfPoint(_coord);

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        writer.WriteString("text", _text);
        GeometryJson.WriteXyz(writer, "coord", _coord);
        if (_width is { } w) writer.WriteNumber("width", w);
        writer.WriteString("horizontalAlignment", _horizontal.ToString());
        writer.WriteString("verticalAlignment", _vertical.ToString());
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        _text = GeometryJson.String(json, "text", "")!;
        _coord = GeometryJson.ReadXyz(json, "coord", XYZ.Zero)!;
        _width = json.TryGetProperty("width", out var w) && w.ValueKind == JsonValueKind.Number ? w.GetDouble() : null;
        _horizontal = GeometryJson.Enum(json, "horizontalAlignment", HorizontalTextAlignment.Left);
        _vertical = GeometryJson.Enum(json, "verticalAlignment", VerticalTextAlignment.Top);
    }
}

public class TextNote : TextElement
{
    internal TextNote(Document document) : base(document) { CategoryId = new ElementId(BuiltInCategory.OST_TextNotes); }

    public static TextNote Create(Document document, ElementId viewId, XYZ position, string text, ElementId typeId) =>
        Create(document, viewId, position, text, new TextNoteOptions(typeId));

    public static TextNote Create(Document document, ElementId viewId, XYZ position, string text, TextNoteOptions options)
    {
        if (document.GetElement(viewId) is not View view || view.IsTemplate || view.ViewType is ViewType.ThreeD or ViewType.Schedule)
            throw new Exceptions.ArgumentException("Text notes cannot be created in this view.");
        if (document.GetElement(options.TypeId) is not DB.TextNoteType)
            throw new Exceptions.ArgumentException("The type id is not a text note type.");
        if (string.IsNullOrEmpty(text)) throw new Exceptions.ArgumentException("The text is empty.");
        var note = new TextNote(document) { TypeId = options.TypeId, OwnerViewIdValue = viewId };
        note.Place(text, position, options.HorizontalAlignment, options.VerticalAlignment);
        return document.Add(note);
    }
}

// ---- curve elements ----

public class CurveElement : Element, ITransformable
{
    Curve _curve = Line.CreateBound(XYZ.Zero, XYZ.BasisX);

    private protected CurveElement(Document document) : base(document) { }

    internal ElementId SketchPlaneId { get; set; } = ElementId.InvalidElementId;
    internal ElementId AreaSchemeId { get; set; } = ElementId.InvalidElementId;

    public Curve GeometryCurve => _curve.Clone();
    public SketchPlane? SketchPlane => Document.GetElement(SketchPlaneId) as SketchPlane;

    /// <summary>
    /// overrideJoins is ignored in this stub, which only replaces the curve. In Revit, this
    /// argument controls whether the curve's existing joins with other curves are overridden.
    /// </summary>
    public void SetGeometryCurve(Curve curve, bool overrideJoins)
    {
        Document.CheckModifiable();
        _curve = curve?.Clone() ?? throw new Exceptions.ArgumentNullException(nameof(curve));
        Document.Changed(Id);
    }

    internal void Init(Curve curve) => _curve = curve.Clone();

    public override Location Location => new LocationCurve(() => _curve.Clone(), c => SetGeometryCurve(c, false));

    internal override bool DependsOn(ElementId id) => base.DependsOn(id) || AreaSchemeId == id || SketchPlaneId == id;

    public override GeometryElement? get_Geometry(Options options) => new([GeometryCurve]);

    public override BoundingBoxXYZ? get_BoundingBox(View? view) => BoundingBoxXYZ.Of(_curve.Tessellate());

    public void TransformBy(Transform transform) => _curve = _curve.CreateTransformed(transform);

    internal override bool VisibleIn(View view)
    {
        if (OwnerViewIdValue != ElementId.InvalidElementId) return OwnerViewIdValue == view.Id;
        if (AreaSchemeId != ElementId.InvalidElementId)
            return view is ViewPlan plan && plan.AreaSchemeIdValue == AreaSchemeId && plan.LevelIdValue == LevelIdValue;
        return view.ShowsModel(this);
    }

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        GeometryJson.WriteCurve(writer, "curve", _curve);
        if (SketchPlaneId != ElementId.InvalidElementId) writer.WriteNumber("sketchPlane", SketchPlaneId.Value);
        if (AreaSchemeId != ElementId.InvalidElementId) writer.WriteNumber("areaScheme", AreaSchemeId.Value);
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        _curve = GeometryJson.ReadCurve(json, "curve") ?? _curve;
        SketchPlaneId = Json.Id(json, "sketchPlane", ElementId.InvalidElementId);
        AreaSchemeId = Json.Id(json, "areaScheme", ElementId.InvalidElementId);
    }
}

public class DetailCurve : CurveElement
{
    internal DetailCurve(Document document) : base(document) { CategoryId = new ElementId(BuiltInCategory.OST_Lines); }
}

public class DetailLine : DetailCurve
{
    internal DetailLine(Document document) : base(document) { }
}

public class ModelCurve : CurveElement
{
    internal ModelCurve(Document document) : base(document) { CategoryId = new ElementId(BuiltInCategory.OST_Lines); }
}

public class ModelLine : ModelCurve
{
    internal ModelLine(Document document) : base(document) { }
}

// ---- images and imports ----

public enum ImageTypeSource { Import = 0, Link = 1 }
public enum BoxPlacement { TopLeft = 0, TopRight = 1, BottomLeft = 2, BottomRight = 3, Center = 4 }

public class ImageTypeOptions
{
    public ImageTypeOptions(string path, bool useRelativePath, ImageTypeSource sourceType)
    {
        Path = path; UseRelativePath = useRelativePath; SourceType = sourceType;
    }

    internal string Path { get; }
    internal bool UseRelativePath { get; }
    internal ImageTypeSource SourceType { get; }
    internal double Resolution => 72;
}

public class ImageType : ElementType
{
    string _path = "";
    int _pixelWidth = 1, _pixelHeight = 1;
    double _resolution = 72;

    internal ImageType(Document document) : base(document) { CategoryId = new ElementId(BuiltInCategory.OST_RasterImages); }

    internal double NaturalWidth => _pixelWidth / _resolution / 12.0;
    internal double NaturalHeight => _pixelHeight / _resolution / 12.0;

    public static ImageType Create(Document document, ImageTypeOptions options)
    {
        if (!File.Exists(options.Path)) throw new Exceptions.ArgumentException($"The image file {options.Path} does not exist.");
        // Only PNG, GIF, BMP and JPEG headers are recognised here, so a TIFF file throws
        // InvalidOperationException. Revit's image import accepts TIFF.
        var size = ImageSize(File.ReadAllBytes(options.Path))
                   ?? throw new Exceptions.InvalidOperationException("The image format is not supported.");
        var type = new ImageType(document)
        {
            _path = options.Path, _pixelWidth = size.Width, _pixelHeight = size.Height, _resolution = options.Resolution > 0 ? options.Resolution : 72,
            NameValue = System.IO.Path.GetFileName(options.Path),
        };
        for (var i = 2; document.NameTaken(type, type.NameValue); i++) type.NameValue = $"{System.IO.Path.GetFileName(options.Path)} ({i})";
        return document.Add(type);
    }

    // Pixel size from the header of a PNG, GIF, BMP or JPEG file.
    static (int Width, int Height)? ImageSize(byte[] b)
    {
        int Be16(int i) => b[i] << 8 | b[i + 1];
        int Be32(int i) => b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];
        if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G') return (Be32(16), Be32(20));
        if (b.Length > 10 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F') return (b[6] | b[7] << 8, b[8] | b[9] << 8);
        if (b.Length > 26 && b[0] == 'B' && b[1] == 'M') return (BitConverter.ToInt32(b, 18), Math.Abs(BitConverter.ToInt32(b, 22)));
        if (b.Length > 4 && b[0] == 0xFF && b[1] == 0xD8)
        {
            for (var i = 2; i + 9 < b.Length;)
            {
                if (b[i] != 0xFF) { i++; continue; }
                var marker = b[i + 1];
                if (marker is >= 0xC0 and <= 0xCF and not 0xC4 and not 0xC8 and not 0xCC) return (Be16(i + 7), Be16(i + 5));
                i += 2 + Be16(i + 2);
            }
        }
        return null;
    }

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        writer.WriteString("path", _path);
        writer.WriteNumber("pixelWidth", _pixelWidth);
        writer.WriteNumber("pixelHeight", _pixelHeight);
        writer.WriteNumber("resolution", _resolution);
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        _path = GeometryJson.String(json, "path", "")!;
        _pixelWidth = GeometryJson.Int(json, "pixelWidth", 1);
        _pixelHeight = GeometryJson.Int(json, "pixelHeight", 1);
        _resolution = GeometryJson.Double(json, "resolution", 72);
    }
}

public class ImagePlacementOptions
{
    public ImagePlacementOptions(XYZ location, BoxPlacement placementPoint) { Location = location; PlacementPoint = placementPoint; }

    internal XYZ Location { get; }
    internal BoxPlacement PlacementPoint { get; }
}

// A raster image in a view; its width (RASTER_SHEETWIDTH) can be set, the height follows the image's proportions.
public class ImageInstance : Element, ITransformable
{
    XYZ _center = XYZ.Zero;
    double _width;

    internal ImageInstance(Document document) : base(document)
    {
        CategoryId = new ElementId(BuiltInCategory.OST_RasterImages);
        AddParameter(BuiltInParameter.RASTER_SHEETWIDTH, StorageType.Double, () => _width, v => _width = Convert.ToDouble(v));
        AddParameter(BuiltInParameter.RASTER_SHEETHEIGHT, StorageType.Double, () => _width * Ratio, v => _width = Convert.ToDouble(v) / Ratio);
    }

    double Ratio => Document.GetElement(TypeId) is ImageType { NaturalWidth: > 0 } t ? t.NaturalHeight / t.NaturalWidth : 1;

    public static ImageInstance Create(Document document, View view, ElementId imageTypeId, ImagePlacementOptions options)
    {
        if (document.GetElement(imageTypeId) is not ImageType type) throw new Exceptions.ArgumentException("The id is not an image type.");
        if (view is null || view.ViewType is ViewType.ThreeD or ViewType.Schedule) throw new Exceptions.ArgumentException("Images cannot be placed in this view.");
        var instance = new ImageInstance(document) { TypeId = imageTypeId, OwnerViewIdValue = view.Id, _width = type.NaturalWidth };
        var (w, h) = (type.NaturalWidth, type.NaturalHeight);
        var p = options.Location;
        instance._center = options.PlacementPoint switch
        {
            BoxPlacement.TopLeft => p + new XYZ(w / 2, -h / 2, 0),
            BoxPlacement.TopRight => p + new XYZ(-w / 2, -h / 2, 0),
            BoxPlacement.BottomLeft => p + new XYZ(w / 2, h / 2, 0),
            BoxPlacement.BottomRight => p + new XYZ(-w / 2, h / 2, 0),
            _ => p,
        };
        return document.Add(instance);
    }

    public override Location Location => new LocationPoint(() => _center, p => { Document.CheckModifiable(); _center = p; Document.Changed(Id); });

    public override BoundingBoxXYZ? get_BoundingBox(View? view)
    {
        var half = new XYZ(_width / 2, _width * Ratio / 2, 0);
        return new BoundingBoxXYZ(_center - half, _center + half);
    }

    public void TransformBy(Transform transform) => _center = transform.OfPoint(_center);

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        GeometryJson.WriteXyz(writer, "center", _center);
        writer.WriteNumber("width", _width);
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        _center = GeometryJson.ReadXyz(json, "center", XYZ.Zero)!;
        _width = GeometryJson.Double(json, "width");
    }
}

public enum ImportColorMode { Inverted = 0, Preserved = 1, BlackAndWhite = 2 }
public enum ImportPlacement { Origin = 0, Centered = 1, Shared = 2, Site = 3 }
public enum ImportUnit { Default = 0, Foot = 1, Inch = 2, Meter = 3, Decimeter = 4, Centimeter = 5, Millimeter = 6, Custom = 7 }

public class DWGImportOptions
{
    public ImportColorMode ColorMode { get; set; } = ImportColorMode.Preserved;
    public ImportPlacement Placement { get; set; } = ImportPlacement.Centered;
    public bool ThisViewOnly { get; set; }
    public ImportUnit Unit { get; set; } = ImportUnit.Default;
    public double CustomScale { get; set; } = 1;
}

// An imported CAD drawing: only its extents are kept (read from a DXF header).
public class ImportInstance : Element, ITransformable
{
    string _path = "";
    XYZ _min = XYZ.Zero, _max = XYZ.Zero;

    internal ImportInstance(Document document) : base(document) { CategoryId = new ElementId(BuiltInCategory.OST_ImportObjectStyles); }

    /// <summary>
    /// Only the $EXTMIN and $EXTMAX header values of a DXF text file are read, and none of the
    /// drawing's geometry is kept, whereas Revit imports the drawing's content. ColorMode is never
    /// used. Origin, Shared and Site placement all keep the drawing's own coordinates scaled to
    /// feet, and only Centered shifts them.
    /// </summary>
    internal static ImportInstance? Import(Document document, string path, DWGImportOptions options, View view)
    {
        if (!File.Exists(path) || DxfExtents(path) is not { } extents) return null;
        var feetPerUnit = options.Unit switch
        {
            ImportUnit.Inch => 1.0 / 12, ImportUnit.Meter => 1 / 0.3048, ImportUnit.Decimeter => 1 / 3.048,
            ImportUnit.Centimeter => 1 / 30.48, ImportUnit.Millimeter => 1 / 304.8, ImportUnit.Custom => options.CustomScale,
            _ => 1.0,
        };
        var min = extents.Min * feetPerUnit;
        var max = extents.Max * feetPerUnit;
        if (options.Placement == ImportPlacement.Centered)
        {
            var shift = (min + max) / 2;
            min -= shift; max -= shift;
        }
        var instance = new ImportInstance(document)
        {
            _path = path, _min = new XYZ(min.X, min.Y, 0), _max = new XYZ(max.X, max.Y, 0), NameValue = System.IO.Path.GetFileName(path),
            OwnerViewIdValue = options.ThisViewOnly ? view.Id : ElementId.InvalidElementId,
        };
        document.Add(instance);
        instance.Pinned = true;
        return instance;
    }

    static (XYZ Min, XYZ Max)? DxfExtents(string path)
    {
        string[] lines;
        try { lines = File.ReadAllLines(path); } catch (IOException) { return null; }
        XYZ? Read(string name)
        {
            var i = Array.FindIndex(lines, l => l.Trim() == name);
            if (i < 0) return null;
            double x = 0, y = 0;
            for (var j = i + 1; j + 1 < lines.Length && lines[j].Trim() != "9"; j += 2)
            {
                var code = lines[j].Trim();
                if (!double.TryParse(lines[j + 1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v)) continue;
                if (code == "10") x = v; else if (code == "20") y = v;
            }
            return new XYZ(x, y, 0);
        }
        var min = Read("$EXTMIN");
        var max = Read("$EXTMAX");
        return min is null || max is null || max.X <= min.X || max.Y <= min.Y ? null : (min, max);
    }

    public override BoundingBoxXYZ? get_BoundingBox(View? view) => new(_min, _max);

    public void TransformBy(Transform transform) { _min = transform.OfPoint(_min); _max = transform.OfPoint(_max); }

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        writer.WriteString("path", _path);
        GeometryJson.WriteXyz(writer, "min", _min);
        GeometryJson.WriteXyz(writer, "max", _max);
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        _path = GeometryJson.String(json, "path", "")!;
        _min = GeometryJson.ReadXyz(json, "min", XYZ.Zero)!;
        _max = GeometryJson.ReadXyz(json, "max", XYZ.Zero)!;
    }
}
