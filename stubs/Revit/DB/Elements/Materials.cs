// Stand-in for the Revit API (Autodesk.Revit.DB Color, Material, FillPatternElement, FillPattern, FillGrid,
// PropertySetElement, StructuralAsset, ThermalAsset): plain in-memory model, not Revit.
// A fill pattern without grids is a solid fill. Material.SetMaterialAspectByPropertySet points the material at a
// property set element holding a structural or thermal asset.
// JSON: Material "color", "materialClass", "materialCategory", "cutPattern", "cutColor", "surfacePattern",
// "surfaceColor", "transparency", "structuralAsset", "thermalAsset", "appearanceAsset"; FillPatternElement "target",
// "orientation", "grids" [{angle, origin, offset, shift, segments}]; PropertySetElement "structural" / "thermal" {...}.
using System.Text.Json;

namespace Autodesk.Revit.DB;

public class Color
{
    public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }

    public byte Red { get; set; }
    public byte Green { get; set; }
    public byte Blue { get; set; }

    internal static void Write(Utf8JsonWriter writer, string name, Color color)
    {
        writer.WriteStartArray(name);
        writer.WriteNumberValue(color.Red); writer.WriteNumberValue(color.Green); writer.WriteNumberValue(color.Blue);
        writer.WriteEndArray();
    }

    internal static Color Read(JsonElement json, string name, Color fallback) =>
        json.TryGetProperty(name, out var c) && c.ValueKind == JsonValueKind.Array
            ? new Color(c[0].GetByte(), c[1].GetByte(), c[2].GetByte()) : fallback;

    public override string ToString() => $"RGB {Red}-{Green}-{Blue}";
}

public enum MaterialAspect { Appearance = 0, Structural = 1, Thermal = 2 }

public class Material : Element
{
    Color _color = new(127, 127, 127);
    Color _cutColor = new(0, 0, 0);
    string _class = "";
    ElementId _cutPattern = ElementId.InvalidElementId;
    ElementId _structural = ElementId.InvalidElementId;
    ElementId _thermal = ElementId.InvalidElementId;
    ElementId _appearance = ElementId.InvalidElementId;

    internal Material(Document document) : base(document)
    {
        CategoryId = new ElementId(BuiltInCategory.OST_Materials);
        AddParameter(BuiltInParameter.MATERIAL_NAME, StorageType.String, () => NameValue, v => Name = (string)v!);
    }

    protected internal override bool NamesMustBeUnique => true;

    public static ElementId Create(Document document, string name)
    {
        var material = new Material(document);
        if (string.IsNullOrWhiteSpace(name) || document.NameTaken(material, name))
            throw new Exceptions.ArgumentException($"The material name \"{name}\" is empty or already in use.");
        material.NameValue = name;
        return document.Add(material).Id;
    }

    T Set<T>(ref T field, T value)
    {
        Document.CheckModifiable();
        field = value;
        Document.Changed(Id);
        return value;
    }

    public Color Color { get => _color; set => Set(ref _color, value); }
    public string MaterialClass { get => _class; set => Set(ref _class, value ?? ""); }
    public ElementId CutForegroundPatternId { get => _cutPattern; set => Set(ref _cutPattern, value); }
    public Color CutForegroundPatternColor { get => _cutColor; set => Set(ref _cutColor, value); }
    public ElementId StructuralAssetId => _structural;
    public ElementId ThermalAssetId => _thermal;

    public void SetMaterialAspectByPropertySet(MaterialAspect aspect, ElementId propertySetId)
    {
        if (propertySetId != ElementId.InvalidElementId && Document.GetElement(propertySetId) is not PropertySetElement)
            throw new Exceptions.ArgumentException("The id is not a property set element.");
        switch (aspect)
        {
            case MaterialAspect.Structural: Set(ref _structural, propertySetId); break;
            case MaterialAspect.Thermal: Set(ref _thermal, propertySetId); break;
            default: Set(ref _appearance, propertySetId); break;
        }
    }

    internal override bool VisibleIn(View view) => false;

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        Color.Write(writer, "color", _color);
        writer.WriteString("materialClass", _class);
        writer.WriteNumber("cutPattern", _cutPattern.Value);
        Color.Write(writer, "cutColor", _cutColor);
        writer.WriteNumber("structuralAsset", _structural.Value);
        writer.WriteNumber("thermalAsset", _thermal.Value);
        writer.WriteNumber("appearanceAsset", _appearance.Value);
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        _color = Color.Read(json, "color", new Color(127, 127, 127));
        _class = GeometryJson.String(json, "materialClass", "")!;
        _cutPattern = Json.Id(json, "cutPattern", ElementId.InvalidElementId);
        _cutColor = Color.Read(json, "cutColor", new Color(0, 0, 0));
        _structural = Json.Id(json, "structuralAsset", ElementId.InvalidElementId);
        _thermal = Json.Id(json, "thermalAsset", ElementId.InvalidElementId);
        _appearance = Json.Id(json, "appearanceAsset", ElementId.InvalidElementId);
    }
}

// ---- fill patterns ----

public enum FillPatternTarget { Drafting = 0, Model = 1 }
public enum FillPatternHostOrientation { ToView = 0, ToHost = 1, AsText = 2 }

public class FillGrid
{
    List<double> _segments = [];

    public FillGrid() { }

    public double Angle { get; set; }
    public UV Origin { get; set; } = UV.Zero;
    public double Offset { get; set; }
    public double Shift { get; set; }

    /// <summary>
    /// Revit's FillGrid.GetSegments is public. Here it is internal, so only code in this assembly
    /// can read the segments back.
    /// </summary>
    internal IList<double> GetSegments() => _segments.ToList();
    public void SetSegments(IList<double> segments) => _segments = segments.ToList();

    internal FillGrid Copy() => new() { Angle = Angle, Origin = Origin, Offset = Offset, Shift = Shift, _segments = [.. _segments] };
}

public class FillPattern
{
    List<FillGrid> _grids = [];

    public FillPattern(string name, FillPatternTarget target, FillPatternHostOrientation hostOrientation)
    {
        Name = name; Target = target; HostOrientation = hostOrientation;
    }

    /// <summary>
    /// Revit's FillPattern.Name is public. Here it is internal, so outside callers can set the name
    /// only through the constructor.
    /// </summary>
    internal string Name { get; set; }
    public FillPatternTarget Target { get; }
    /// <summary>
    /// Revit's FillPattern.HostOrientation is public. Here it is internal.
    /// </summary>
    internal FillPatternHostOrientation HostOrientation { get; }
    public bool IsSolidFill => _grids.Count == 0;

    /// <summary>
    /// Revit's FillPattern.GetFillGrids is public. Here it is internal, so code outside this
    /// assembly can write grids but not read them back.
    /// </summary>
    internal IList<FillGrid> GetFillGrids() => _grids.Select(g => g.Copy()).ToList();
    public void SetFillGrids(IList<FillGrid> fillGrids) => _grids = fillGrids.Select(g => g.Copy()).ToList();

    internal FillPattern Copy() => new(Name, Target, HostOrientation) { _grids = _grids.Select(g => g.Copy()).ToList() };
}

public class FillPatternElement : Element
{
    FillPattern _pattern = new("", FillPatternTarget.Drafting, FillPatternHostOrientation.ToView);

    internal FillPatternElement(Document document) : base(document) { }

    public FillPattern GetFillPattern() => _pattern.Copy();

    public void SetFillPattern(FillPattern fillPattern)
    {
        Document.CheckModifiable();
        _pattern = fillPattern.Copy();
        if (fillPattern.Name.Length > 0) NameValue = fillPattern.Name;
        else _pattern.Name = NameValue;
        Document.Changed(Id);
    }

    public override string Name
    {
        get => base.Name;
        set
        {
            if (GetFillPatternElementByName(Document, _pattern.Target, value) is { } other && other != this)
                throw new Exceptions.ArgumentException($"The name \"{value}\" is already in use.");
            base.Name = value;
            _pattern.Name = value;
        }
    }

    public static FillPatternElement Create(Document document, FillPattern fillPattern)
    {
        if (string.IsNullOrWhiteSpace(fillPattern.Name) || GetFillPatternElementByName(document, fillPattern.Target, fillPattern.Name) is not null)
            throw new Exceptions.ArgumentException($"The fill pattern name \"{fillPattern.Name}\" is empty or already in use.");
        var element = new FillPatternElement(document) { _pattern = fillPattern.Copy(), NameValue = fillPattern.Name };
        return document.Add(element);
    }

    public static FillPatternElement? GetFillPatternElementByName(Document document, FillPatternTarget target, string name) =>
        document.AllElements.OfType<FillPatternElement>().FirstOrDefault(e => e._pattern.Target == target && e.NameValue == name);

    internal override bool VisibleIn(View view) => false;

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        writer.WriteString("target", _pattern.Target.ToString());
        writer.WriteString("orientation", _pattern.HostOrientation.ToString());
        writer.WriteStartArray("grids");
        foreach (var g in _pattern.GetFillGrids())
        {
            writer.WriteStartObject();
            writer.WriteNumber("angle", g.Angle);
            GeometryJson.WriteUv(writer, "origin", g.Origin);
            writer.WriteNumber("offset", g.Offset);
            writer.WriteNumber("shift", g.Shift);
            writer.WriteStartArray("segments");
            foreach (var s in g.GetSegments()) writer.WriteNumberValue(s);
            writer.WriteEndArray();
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        _pattern = new FillPattern(NameValue, GeometryJson.Enum(json, "target", FillPatternTarget.Drafting),
            GeometryJson.Enum(json, "orientation", FillPatternHostOrientation.ToView));
        var grids = new List<FillGrid>();
        if (json.TryGetProperty("grids", out var array))
            foreach (var g in array.EnumerateArray())
            {
                var grid = new FillGrid
                {
                    Angle = GeometryJson.Double(g, "angle"), Origin = GeometryJson.ReadUv(g, "origin") ?? UV.Zero,
                    Offset = GeometryJson.Double(g, "offset"), Shift = GeometryJson.Double(g, "shift"),
                };
                if (g.TryGetProperty("segments", out var segments)) grid.SetSegments(segments.EnumerateArray().Select(s => s.GetDouble()).ToList());
                grids.Add(grid);
            }
        _pattern.SetFillGrids(grids);
    }
}

// ---- physical and thermal assets ----

public enum StructuralAssetClass { Undefined = 0, Basic = 1, Generic = 2, Metal = 3, Concrete = 4, Wood = 5, Liquid = 6, Gas = 7, Plastic = 8 }
public enum StructuralBehavior { Isotropic = 0, Orthotropic = 1, TransverseIsotropic = 2 }
public enum ThermalMaterialType { Undefined = 0, Solid = 1, Liquid = 2, Gas = 3 }

public class StructuralAsset
{
    public StructuralAsset(string name, StructuralAssetClass structuralAssetClass) { Name = name; StructuralAssetClass = structuralAssetClass; }

    public string Name { get; set; }
    /// <summary>
    /// Revit's StructuralAsset.StructuralAssetClass is public. Here it is internal, so outside
    /// callers can fix the class only through the constructor.
    /// </summary>
    internal StructuralAssetClass StructuralAssetClass { get; set; }
    public StructuralBehavior Behavior { get; set; }
    /// <summary>
    /// Revit's StructuralAsset exposes YoungModulus, PoissonRatio, ShearModulus and
    /// ThermalExpansionCoefficient as public XYZ properties. Here they are internal, so outside
    /// code can only use the Set methods below, which put one value on all three axes and so cannot
    /// express orthotropic values.
    /// </summary>
    internal XYZ YoungModulus { get; set; } = XYZ.Zero;
    internal XYZ PoissonRatio { get; set; } = XYZ.Zero;
    internal XYZ ShearModulus { get; set; } = XYZ.Zero;
    internal XYZ ThermalExpansionCoefficient { get; set; } = XYZ.Zero;
    public double Density { get; set; }
    public double ConcreteCompression { get; set; }
    public double MinimumYieldStress { get; set; }
    public double MinimumTensileStrength { get; set; }

    public void SetYoungModulus(double modulus) => YoungModulus = new XYZ(modulus, modulus, modulus);
    public void SetPoissonRatio(double ratio) => PoissonRatio = new XYZ(ratio, ratio, ratio);
    public void SetShearModulus(double modulus) => ShearModulus = new XYZ(modulus, modulus, modulus);
    public void SetThermalExpansionCoefficient(double coefficient) => ThermalExpansionCoefficient = new XYZ(coefficient, coefficient, coefficient);

    internal StructuralAsset Copy() => (StructuralAsset)MemberwiseClone();

    internal void WriteJson(Utf8JsonWriter writer)
    {
        writer.WriteStartObject("structural");
        writer.WriteString("name", Name);
        writer.WriteString("class", StructuralAssetClass.ToString());
        writer.WriteString("behavior", Behavior.ToString());
        GeometryJson.WriteXyz(writer, "youngModulus", YoungModulus);
        GeometryJson.WriteXyz(writer, "poissonRatio", PoissonRatio);
        GeometryJson.WriteXyz(writer, "shearModulus", ShearModulus);
        GeometryJson.WriteXyz(writer, "thermalExpansion", ThermalExpansionCoefficient);
        writer.WriteNumber("density", Density);
        writer.WriteNumber("concreteCompression", ConcreteCompression);
        writer.WriteNumber("minimumYieldStress", MinimumYieldStress);
        writer.WriteNumber("minimumTensileStrength", MinimumTensileStrength);
        writer.WriteEndObject();
    }

    internal static StructuralAsset ReadJson(JsonElement json) => new(GeometryJson.String(json, "name", "")!, GeometryJson.Enum(json, "class", StructuralAssetClass.Generic))
    {
        Behavior = GeometryJson.Enum(json, "behavior", StructuralBehavior.Isotropic),
        YoungModulus = GeometryJson.ReadXyz(json, "youngModulus", XYZ.Zero)!,
        PoissonRatio = GeometryJson.ReadXyz(json, "poissonRatio", XYZ.Zero)!,
        ShearModulus = GeometryJson.ReadXyz(json, "shearModulus", XYZ.Zero)!,
        ThermalExpansionCoefficient = GeometryJson.ReadXyz(json, "thermalExpansion", XYZ.Zero)!,
        Density = GeometryJson.Double(json, "density"),
        ConcreteCompression = GeometryJson.Double(json, "concreteCompression"),
        MinimumYieldStress = GeometryJson.Double(json, "minimumYieldStress"),
        MinimumTensileStrength = GeometryJson.Double(json, "minimumTensileStrength"),
    };
}

public class ThermalAsset
{
    public ThermalAsset(string name, ThermalMaterialType thermalMaterialType) { Name = name; ThermalMaterialType = thermalMaterialType; }

    public string Name { get; set; }
    /// <summary>
    /// Revit's ThermalAsset.ThermalMaterialType is public. Here it is internal, so outside callers
    /// can fix the type only through the constructor.
    /// </summary>
    internal ThermalMaterialType ThermalMaterialType { get; set; }
    public StructuralBehavior Behavior { get; set; }
    public double ThermalConductivity { get; set; }
    public double SpecificHeat { get; set; }
    public double Density { get; set; }

    internal ThermalAsset Copy() => (ThermalAsset)MemberwiseClone();

    internal void WriteJson(Utf8JsonWriter writer)
    {
        writer.WriteStartObject("thermal");
        writer.WriteString("name", Name);
        writer.WriteString("type", ThermalMaterialType.ToString());
        writer.WriteString("behavior", Behavior.ToString());
        writer.WriteNumber("conductivity", ThermalConductivity);
        writer.WriteNumber("specificHeat", SpecificHeat);
        writer.WriteNumber("density", Density);
        writer.WriteEndObject();
    }

    internal static ThermalAsset ReadJson(JsonElement json) => new(GeometryJson.String(json, "name", "")!, GeometryJson.Enum(json, "type", ThermalMaterialType.Solid))
    {
        Behavior = GeometryJson.Enum(json, "behavior", StructuralBehavior.Isotropic),
        ThermalConductivity = GeometryJson.Double(json, "conductivity"),
        SpecificHeat = GeometryJson.Double(json, "specificHeat"),
        Density = GeometryJson.Double(json, "density"),
    };
}

public class PropertySetElement : Element
{
    StructuralAsset? _structural;
    ThermalAsset? _thermal;

    internal PropertySetElement(Document document) : base(document) { }

    protected internal override bool NamesMustBeUnique => true;

    public static PropertySetElement Create(Document document, StructuralAsset structuralAsset) =>
        Create(document, structuralAsset.Name, e => e._structural = structuralAsset.Copy());

    public static PropertySetElement Create(Document document, ThermalAsset thermalAsset) =>
        Create(document, thermalAsset.Name, e => e._thermal = thermalAsset.Copy());

    static PropertySetElement Create(Document document, string name, Action<PropertySetElement> init)
    {
        var element = new PropertySetElement(document);
        if (string.IsNullOrWhiteSpace(name) || document.NameTaken(element, name))
            throw new Exceptions.ArgumentException($"The property set name \"{name}\" is empty or already in use.");
        element.NameValue = name;
        init(element);
        return document.Add(element);
    }

    public void SetStructuralAsset(StructuralAsset structuralAsset)
    {
        Document.CheckModifiable();
        _structural = structuralAsset.Copy();
        Document.Changed(Id);
    }

    public void SetThermalAsset(ThermalAsset thermalAsset)
    {
        Document.CheckModifiable();
        _thermal = thermalAsset.Copy();
        Document.Changed(Id);
    }

    internal override bool VisibleIn(View view) => false;

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        _structural?.WriteJson(writer);
        _thermal?.WriteJson(writer);
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        _structural = json.TryGetProperty("structural", out var s) ? StructuralAsset.ReadJson(s) : null;
        _thermal = json.TryGetProperty("thermal", out var t) ? ThermalAsset.ReadJson(t) : null;
    }
}
