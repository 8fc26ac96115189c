// Stand-in for the Revit API (Autodesk.Revit.DB parameters, definitions, bindings, categories): plain in-memory model, not Revit.
// Parameter values live on the element (see Element.cs for the mechanism). The built-in table below gives each
// known BuiltInParameter its storage type, label, group and the elements that carry it by default.
// Shared parameters: Application.OpenSharedParameterFile reads Revit's tab-separated shared parameter file
// (*GROUP / *PARAM lines) and Definitions.Create appends to it; BindingMap.Insert creates a SharedParameterElement
// and attaches the definition to every element of the bound categories.
using System.Collections;
using System.Globalization;
using System.Text;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB;

public enum StorageType { None = 0, Integer = 1, Double = 2, String = 3, ElementId = 4 }

public class Parameter
{
    readonly Func<object?>? _get;
    readonly Action<object?>? _set;
    readonly bool _readOnly;

    internal Parameter(Element element, Definition definition, bool readOnly)
    {
        Element = element;
        Definition = definition;
        _readOnly = readOnly;
        IsStored = true;
        if (definition is InternalDefinition { BuiltInParameter: not BuiltInParameter.INVALID } d)
            StoredValue = BuiltInParameters.Default(d.BuiltInParameter);
    }

    internal Parameter(Element element, Definition definition, Func<object?> get, Action<object?>? set)
    {
        Element = element;
        Definition = definition;
        _get = get;
        _set = set;
        _readOnly = set is null;
    }

    public Element Element { get; }
    public Definition Definition { get; }
    public StorageType StorageType => Definition.StorageType;
    public bool IsReadOnly => _readOnly;
    public bool UserModifiable => !_readOnly;
    public bool IsShared => SharedGuid is not null;
    public Guid GUID => SharedGuid ?? throw new Exceptions.InvalidOperationException("The parameter is not shared.");

    public ElementId Id => Definition switch
    {
        InternalDefinition { BuiltInParameter: not BuiltInParameter.INVALID } d => new ElementId(d.BuiltInParameter),
        ExternalDefinition e => SharedParameterElement.Lookup(Element.Document, e.GUID)?.Id ?? ElementId.InvalidElementId,
        _ => ElementId.InvalidElementId,
    };

    internal Guid? SharedGuid { get; init; }
    internal bool IsStored { get; }
    internal bool IsNamed { get; init; }
    internal object? StoredValue { get; set; }

    internal object? RawValue => SharedGuid is { } g ? Element.GetSharedValue(g) : IsStored ? StoredValue : _get!();

    public bool HasValue => RawValue is not null;

    public string? AsString() => StorageType == StorageType.String ? RawValue as string ?? (RawValue is null ? null : Convert.ToString(RawValue, CultureInfo.InvariantCulture)) : null;

    public int AsInteger() => StorageType == StorageType.Integer && RawValue is { } v ? Convert.ToInt32(v, CultureInfo.InvariantCulture) : 0;

    public double AsDouble() => StorageType == StorageType.Double && RawValue is { } v ? Convert.ToDouble(v, CultureInfo.InvariantCulture) : 0.0;

    public ElementId AsElementId() => StorageType == StorageType.ElementId
        ? RawValue switch { ElementId id => id, null => ElementId.InvalidElementId, var v => new ElementId(Convert.ToInt64(v, CultureInfo.InvariantCulture)) }
        : ElementId.InvalidElementId;

    // Display text in metric project units (length in mm, area in m²), as Revit formats it.
    public string? AsValueString()
    {
        if (!HasValue) return StorageType == StorageType.ElementId ? "<None>" : null;
        var spec = Definition.GetDataType();
        switch (StorageType)
        {
            case StorageType.String: return AsString();
            case StorageType.Integer:
                return spec == SpecTypeId.Boolean.YesNo ? (AsInteger() == 1 ? "Yes" : "No") : AsInteger().ToString(CultureInfo.InvariantCulture);
            case StorageType.ElementId:
                var id = AsElementId();
                return id == ElementId.InvalidElementId ? "<None>" : Element.Document.GetElement(id)?.Name ?? id.ToString();
            default:
                var d = AsDouble();
                if (spec == SpecTypeId.Length) return (d * 304.8).ToString("0", CultureInfo.InvariantCulture);
                if (spec == SpecTypeId.Area) return (d * 0.09290304).ToString("0.00", CultureInfo.InvariantCulture) + " m²";
                if (spec == SpecTypeId.Volume) return (d * 0.028316846592).ToString("0.00", CultureInfo.InvariantCulture) + " m³";
                return d.ToString("0.###", CultureInfo.InvariantCulture);
        }
    }

    public bool Set(string value) => StorageType == StorageType.String && Assign(value);
    public bool Set(int value) => StorageType == StorageType.Integer && Assign(value);
    public bool Set(double value) => StorageType == StorageType.Double && Assign(value);
    public bool Set(ElementId value) => StorageType == StorageType.ElementId && Assign(value);

    public bool SetValueString(string text)
    {
        switch (StorageType)
        {
            case StorageType.String: return Set(text);
            case StorageType.Integer: return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) && Set(i);
            case StorageType.Double:
                if (!double.TryParse(text.Replace("m²", "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return false;
                var spec = Definition.GetDataType();
                return Set(spec == SpecTypeId.Length ? d / 304.8 : spec == SpecTypeId.Area ? d / 0.09290304 : d);
            default: return false;
        }
    }

    bool Assign(object? value)
    {
        if (_readOnly) throw new Exceptions.InvalidOperationException("The parameter is read-only.");
        Element.Document.CheckModifiable();
        if (SharedGuid is { } g) Element.SetSharedValue(g, value);
        else if (IsStored) StoredValue = value;
        else _set!(value);
        Element.Document.Changed(Element.Id);
        return true;
    }

    internal void SetValue(object? value)
    {
        if (SharedGuid is { } g) Element.SetSharedValue(g, value);
        else if (IsStored) StoredValue = value;
        else _set?.Invoke(value);
    }

    public override string ToString() => $"{Definition.Name} = {AsValueString()}";
}

public class ParameterSet : IEnumerable
{
    readonly List<Parameter> _items = [];
    public int Size => _items.Count;
    public bool IsEmpty => _items.Count == 0;
    public bool Insert(Parameter parameter) { if (_items.Contains(parameter)) return false; _items.Add(parameter); return true; }
    public bool Contains(Parameter parameter) => _items.Contains(parameter);
    public IEnumerator GetEnumerator() => _items.GetEnumerator();
}

// ---- ForgeTypeId and the spec / group / unit ids ----

public class ForgeTypeId : IEquatable<ForgeTypeId>
{
    public ForgeTypeId() : this("") { }
    public ForgeTypeId(string typeId) { TypeId = typeId ?? ""; }
    public string TypeId { get; }
    public bool Empty() => TypeId.Length == 0;
    public bool Equals(ForgeTypeId? other) => other is not null && other.TypeId == TypeId;
    public override bool Equals(object? obj) => obj is ForgeTypeId other && Equals(other);
    public override int GetHashCode() => TypeId.GetHashCode();
    public override string ToString() => TypeId;
    public static bool operator ==(ForgeTypeId? a, ForgeTypeId? b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(ForgeTypeId? a, ForgeTypeId? b) => !(a == b);
}

public static class SpecTypeId
{
    public static ForgeTypeId Length { get; } = new("autodesk.spec.aec:length-2.0.0");
    public static ForgeTypeId Area { get; } = new("autodesk.spec.aec:area-2.0.0");
    public static ForgeTypeId Volume { get; } = new("autodesk.spec.aec:volume-2.0.0");
    public static ForgeTypeId Angle { get; } = new("autodesk.spec.aec:angle-2.0.0");
    public static ForgeTypeId Number { get; } = new("autodesk.spec.aec:number-2.0.0");
    internal static ForgeTypeId ElementReference { get; } = new("autodesk.spec:spec.reference-1.0.0");

    public static class String
    {
        public static ForgeTypeId Text { get; } = new("autodesk.spec:spec.string-2.0.0");
        public static ForgeTypeId MultilineText { get; } = new("autodesk.spec:spec.string.multiline-2.0.0");
    }

    public static class Int
    {
        public static ForgeTypeId Integer { get; } = new("autodesk.spec:spec.int64-2.0.0");
    }

    public static class Boolean
    {
        public static ForgeTypeId YesNo { get; } = new("autodesk.spec:spec.bool-1.0.0");
    }

    internal static StorageType StorageOf(ForgeTypeId spec) =>
        spec == String.Text || spec == String.MultilineText ? StorageType.String
        : spec == Int.Integer || spec == Boolean.YesNo ? StorageType.Integer
        : spec == ElementReference ? StorageType.ElementId
        : StorageType.Double;

    // Shared parameter file DATATYPE column <-> spec.
    internal static ForgeTypeId FromFileName(string name) => name.ToUpperInvariant() switch
    {
        "TEXT" => String.Text,
        "MULTILINETEXT" => String.MultilineText,
        "INTEGER" => Int.Integer,
        "YESNO" => Boolean.YesNo,
        "LENGTH" => Length,
        "AREA" => Area,
        "VOLUME" => Volume,
        "ANGLE" => Angle,
        "NUMBER" => Number,
        "MATERIAL" => ElementReference,
        _ => name.Contains(':') ? new ForgeTypeId(name) : String.Text,
    };

    internal static string ToFileName(ForgeTypeId spec) =>
        spec == String.Text ? "TEXT" : spec == String.MultilineText ? "MULTILINETEXT" : spec == Int.Integer ? "INTEGER"
        : spec == Boolean.YesNo ? "YESNO" : spec == Length ? "LENGTH" : spec == Area ? "AREA" : spec == Volume ? "VOLUME"
        : spec == Angle ? "ANGLE" : spec == Number ? "NUMBER" : spec == ElementReference ? "MATERIAL" : spec.TypeId;
}

public static class GroupTypeId
{
    public static ForgeTypeId IdentityData { get; } = new("autodesk.parameter.group:identityData-1.0.0");
    public static ForgeTypeId Constraints { get; } = new("autodesk.parameter.group:constraints-1.0.0");
    public static ForgeTypeId Geometry { get; } = new("autodesk.parameter.group:geometry-1.0.0");
    public static ForgeTypeId Text { get; } = new("autodesk.parameter.group:text-1.0.0");
    public static ForgeTypeId Graphics { get; } = new("autodesk.parameter.group:graphics-1.0.0");
    public static ForgeTypeId Data { get; } = new("autodesk.parameter.group:data-1.0.0");
    public static ForgeTypeId General { get; } = new("autodesk.parameter.group:general-1.0.0");
    public static ForgeTypeId Phasing { get; } = new("autodesk.parameter.group:phasing-1.0.0");
    public static ForgeTypeId Construction { get; } = new("autodesk.parameter.group:construction-1.0.0");
}

public static class UnitTypeId
{
    public static ForgeTypeId Feet { get; } = new("autodesk.unit.unit:feet-1.0.1");
    public static ForgeTypeId Millimeters { get; } = new("autodesk.unit.unit:millimeters-1.0.1");
    public static ForgeTypeId Centimeters { get; } = new("autodesk.unit.unit:centimeters-1.0.1");
    public static ForgeTypeId Meters { get; } = new("autodesk.unit.unit:meters-1.0.1");
    public static ForgeTypeId SquareMeters { get; } = new("autodesk.unit.unit:squareMeters-1.0.1");
    public static ForgeTypeId SquareFeet { get; } = new("autodesk.unit.unit:squareFeet-1.0.1");
    public static ForgeTypeId CubicMeters { get; } = new("autodesk.unit.unit:cubicMeters-1.0.1");
    public static ForgeTypeId Degrees { get; } = new("autodesk.unit.unit:degrees-1.0.1");
    public static ForgeTypeId Radians { get; } = new("autodesk.unit.unit:radians-1.0.1");
    public static ForgeTypeId InverseDegreesCelsius { get; } = new("autodesk.unit.unit:inverseDegreesCelsius-1.0.1");
    public static ForgeTypeId JoulesPerKilogramDegreeCelsius { get; } = new("autodesk.unit.unit:joulesPerKilogramDegreeCelsius-1.0.1");
    public static ForgeTypeId KilogramsPerCubicMeter { get; } = new("autodesk.unit.unit:kilogramsPerCubicMeter-1.0.1");
    public static ForgeTypeId Megapascals { get; } = new("autodesk.unit.unit:megapascals-1.0.1");
    public static ForgeTypeId WattsPerMeterKelvin { get; } = new("autodesk.unit.unit:wattsPerMeterKelvin-1.0.1");
}

// Revit's internal units: feet, kilograms, seconds, kelvin, radians.
public static class UnitUtils
{
    static double Factor(ForgeTypeId unit)
    {
        if (unit == UnitTypeId.Feet || unit == UnitTypeId.SquareFeet || unit == UnitTypeId.Radians) return 1;
        if (unit == UnitTypeId.Millimeters) return 1 / 304.8;
        if (unit == UnitTypeId.Centimeters) return 1 / 30.48;
        if (unit == UnitTypeId.Meters) return 1 / 0.3048;
        if (unit == UnitTypeId.SquareMeters) return 1 / 0.09290304;
        if (unit == UnitTypeId.CubicMeters) return 1 / 0.028316846592;
        if (unit == UnitTypeId.Degrees) return Math.PI / 180;
        if (unit == UnitTypeId.InverseDegreesCelsius) return 1;
        if (unit == UnitTypeId.JoulesPerKilogramDegreeCelsius) return 1 / (0.3048 * 0.3048);
        if (unit == UnitTypeId.KilogramsPerCubicMeter) return 0.028316846592;
        if (unit == UnitTypeId.Megapascals) return 1e6 * 0.3048;
        if (unit == UnitTypeId.WattsPerMeterKelvin) return 1 / 0.3048;
        throw new Exceptions.ArgumentException($"Unknown unit {unit.TypeId}.");
    }

    public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value * Factor(unitTypeId);
    public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value / Factor(unitTypeId);
}

public static class LabelUtils
{
    public static string GetLabelForGroup(ForgeTypeId groupTypeId)
    {
        var key = groupTypeId.TypeId;
        var colon = key.IndexOf(':');
        var dash = key.LastIndexOf('-');
        if (colon < 0) return "Other";
        var name = dash > colon ? key[(colon + 1)..dash] : key[(colon + 1)..];
        return name switch
        {
            "identityData" => "Identity Data",
            "geometry" => "Dimensions",
            _ => BuiltInParameters.Words(char.ToUpperInvariant(name[0]) + name[1..]),
        };
    }

    public static string GetLabelFor(BuiltInParameter parameter) => BuiltInParameters.Label(parameter);
    public static string GetLabelFor(BuiltInCategory category) => Category.NameOf(category);
}

// ---- definitions ----

public abstract class Definition
{
    protected Definition(string name, ForgeTypeId dataType, ForgeTypeId group)
    {
        Name = name;
        DataType = dataType;
        Group = group;
    }

    public string Name { get; internal set; }
    internal ForgeTypeId DataType { get; }
    internal ForgeTypeId Group { get; set; }
    internal virtual StorageType StorageType => SpecTypeId.StorageOf(DataType);

    public ForgeTypeId GetDataType() => DataType;
    public ForgeTypeId GetGroupTypeId() => Group;
}

public class InternalDefinition : Definition
{
    readonly StorageType _storage;

    internal InternalDefinition(string name, BuiltInParameter parameter, StorageType storage, ForgeTypeId? dataType = null, ForgeTypeId? group = null)
        : base(name, dataType ?? SpecFor(storage), group ?? new ForgeTypeId())
    {
        BuiltInParameter = parameter;
        _storage = storage;
    }

    internal static InternalDefinition Of(BuiltInParameter parameter, StorageType? storage = null)
    {
        var info = BuiltInParameters.Info(parameter);
        return new InternalDefinition(info.Label, parameter, storage ?? info.Storage,
            storage is null || storage == info.Storage ? info.Spec : null, info.Group);
    }

    static ForgeTypeId SpecFor(StorageType storage) => storage switch
    {
        StorageType.String => SpecTypeId.String.Text,
        StorageType.Integer => SpecTypeId.Int.Integer,
        StorageType.ElementId => SpecTypeId.ElementReference,
        _ => SpecTypeId.Number,
    };

    public BuiltInParameter BuiltInParameter { get; }
    public ElementId Id => new(BuiltInParameter);
    public bool VariesAcrossGroups => false;
    internal override StorageType StorageType => _storage;
}

public class ExternalDefinition : Definition, IEquatable<ExternalDefinition>
{
    internal ExternalDefinition(Guid guid, string name, ForgeTypeId dataType, DefinitionGroup? owner)
        : base(name, dataType, GroupTypeId.Data)
    {
        GUID = guid;
        OwnerGroup = owner;
    }

    public Guid GUID { get; }
    public string Description { get; internal set; } = "";
    public bool UserModifiable { get; internal set; } = true;
    public bool Visible { get; internal set; } = true;
    public DefinitionGroup? OwnerGroup { get; }

    public bool Equals(ExternalDefinition? other) => other is not null && other.GUID == GUID;
    public override bool Equals(object? obj) => obj is ExternalDefinition other && Equals(other);
    public override int GetHashCode() => GUID.GetHashCode();
}

public class ExternalDefinitionCreationOptions
{
    public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType)
    {
        Name = name;
        Type = dataType;
    }

    public string Name { get; set; }
    public ForgeTypeId Type { get; set; }
    public Guid GUID { get; set; } = Guid.Empty;
    public string Description { get; set; } = "";
    public bool UserModifiable { get; set; } = true;
    public bool Visible { get; set; } = true;
    public bool HideWhenNoValue { get; set; }
}

// A shared parameter file (Revit's text format), read by Application.OpenSharedParameterFile.
public class DefinitionFile
{
    internal DefinitionFile(string filename)
    {
        Filename = filename;
        Groups = new DefinitionGroups(this);
    }

    public string Filename { get; }
    public DefinitionGroups Groups { get; }

    internal static DefinitionFile Read(string path)
    {
        var file = new DefinitionFile(path);
        var groupsById = new Dictionary<int, DefinitionGroup>();
        foreach (var raw in File.ReadAllLines(path))
        {
            if (raw.Length == 0 || raw.StartsWith('#') || raw.StartsWith('*')) continue;
            var cells = raw.Split('\t');
            switch (cells[0])
            {
                case "META": break;
                case "GROUP" when cells.Length >= 3:
                    var group = new DefinitionGroup(file, int.Parse(cells[1], CultureInfo.InvariantCulture), cells[2]);
                    groupsById[group.Id] = group;
                    file.Groups.Items.Add(group);
                    break;
                case "PARAM" when cells.Length >= 6:
                    if (!groupsById.TryGetValue(int.Parse(cells[5], CultureInfo.InvariantCulture), out var owner))
                        throw new Exceptions.InvalidOperationException($"Shared parameter file {path}: unknown group {cells[5]}.");
                    var definition = new ExternalDefinition(Guid.Parse(cells[1]), cells[2], SpecTypeId.FromFileName(cells[3]), owner)
                    {
                        Visible = cells.Length <= 6 || cells[6] != "0",
                        Description = cells.Length > 7 ? cells[7] : "",
                        UserModifiable = cells.Length <= 8 || cells[8] != "0",
                    };
                    owner.Definitions.Items.Add(definition);
                    break;
                default:
                    throw new Exceptions.InvalidOperationException($"Shared parameter file {path}: unexpected line \"{raw}\".");
            }
        }
        return file;
    }

    internal void Write()
    {
        var text = new StringBuilder();
        text.AppendLine("# This is a Revit shared parameter file.");
        text.AppendLine("# Do not edit manually.");
        text.AppendLine("*META\tVERSION\tMINVERSION");
        text.AppendLine("META\t2\t1");
        text.AppendLine("*GROUP\tID\tNAME");
        foreach (var group in Groups.Items) text.AppendLine($"GROUP\t{group.Id}\t{group.Name}");
        text.AppendLine("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\tHIDEWHENNOVALUE");
        foreach (var group in Groups.Items)
            foreach (var d in group.Definitions.Items.OfType<ExternalDefinition>())
                text.AppendLine($"PARAM\t{d.GUID}\t{d.Name}\t{SpecTypeId.ToFileName(d.GetDataType())}\t\t{group.Id}\t{(d.Visible ? 1 : 0)}\t{d.Description}\t{(d.UserModifiable ? 1 : 0)}\t0");
        File.WriteAllText(Filename, text.ToString(), new UTF8Encoding(false));
    }
}

public class DefinitionGroups : IEnumerable<DefinitionGroup>
{
    readonly DefinitionFile _file;
    internal DefinitionGroups(DefinitionFile file) { _file = file; }
    internal List<DefinitionGroup> Items { get; } = [];

    public int Size => Items.Count;
    public bool IsEmpty => Items.Count == 0;
    public DefinitionGroup? this[string name] => Items.FirstOrDefault(g => g.Name == name);

    public DefinitionGroup Create(string name)
    {
        if (this[name] is not null) throw new Exceptions.ArgumentException($"The group \"{name}\" already exists.");
        var group = new DefinitionGroup(_file, Items.Count == 0 ? 1 : Items.Max(g => g.Id) + 1, name);
        Items.Add(group);
        _file.Write();
        return group;
    }

    public IEnumerator<DefinitionGroup> GetEnumerator() => Items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class DefinitionGroup
{
    internal DefinitionGroup(DefinitionFile file, int id, string name)
    {
        Id = id;
        Name = name;
        Definitions = new Definitions(file, this);
    }

    internal int Id { get; }
    public string Name { get; }
    public Definitions Definitions { get; }
}

public class Definitions : IEnumerable<Definition>
{
    readonly DefinitionFile _file;
    readonly DefinitionGroup _group;
    internal Definitions(DefinitionFile file, DefinitionGroup group) { _file = file; _group = group; }
    internal List<Definition> Items { get; } = [];

    public int Size => Items.Count;
    public bool IsEmpty => Items.Count == 0;
    public Definition? this[string name] => Items.FirstOrDefault(d => d.Name == name);
    public bool Contains(Definition definition) => Items.Contains(definition);

    public Definition Create(ExternalDefinitionCreationOptions options)
    {
        if (string.IsNullOrWhiteSpace(options.Name) || this[options.Name] is not null)
            throw new Exceptions.ArgumentException($"The name \"{options.Name}\" is empty or already used in the group.");
        var guid = options.GUID == Guid.Empty ? Guid.NewGuid() : options.GUID;
        if (_file.Groups.Items.SelectMany(g => g.Definitions.Items).OfType<ExternalDefinition>().Any(d => d.GUID == guid))
            throw new Exceptions.ArgumentException($"The GUID {guid} is already used in the shared parameter file.");
        var definition = new ExternalDefinition(guid, options.Name, options.Type, _group)
        {
            Description = options.Description,
            UserModifiable = options.UserModifiable,
            Visible = options.Visible,
        };
        Items.Add(definition);
        _file.Write();
        return definition;
    }

    public IEnumerator<Definition> GetEnumerator() => Items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

// ---- bindings ----

public abstract class Binding { }

public abstract class ElementBinding : Binding
{
    protected ElementBinding(CategorySet categories) { Categories = categories; }
    public CategorySet Categories { get; set; }
}

public class InstanceBinding : ElementBinding
{
    public InstanceBinding() : this(new CategorySet()) { }
    public InstanceBinding(CategorySet categories) : base(categories) { }
}

public class TypeBinding : ElementBinding
{
    public TypeBinding() : this(new CategorySet()) { }
    public TypeBinding(CategorySet categories) : base(categories) { }
}

// Document.ParameterBindings: shared parameter definitions bound to categories. Keyed by the definition's GUID.
public class BindingMap : IEnumerable<Definition>
{
    readonly Document _document;
    internal BindingMap(Document document) { _document = document; }

    internal sealed record Entry(ExternalDefinition Definition, ElementBinding Binding, ForgeTypeId Group);
    internal Dictionary<Guid, Entry> Entries { get; } = [];

    public int Size => Entries.Count;
    public bool IsEmpty => Entries.Count == 0;

    public bool Contains(Definition definition) => definition is ExternalDefinition e && Entries.ContainsKey(e.GUID);

    public Binding? this[Definition definition] => definition is ExternalDefinition e && Entries.TryGetValue(e.GUID, out var entry) ? entry.Binding : null;

    public bool Insert(Definition definition, Binding binding) => Insert(definition, binding, GroupTypeId.Data);

    public bool Insert(Definition definition, Binding binding, ForgeTypeId groupTypeId)
    {
        if (Contains(definition)) return false;
        return Bind(definition, binding, groupTypeId);
    }

    public bool ReInsert(Definition definition, Binding binding) => ReInsert(definition, binding, GroupTypeId.Data);

    public bool ReInsert(Definition definition, Binding binding, ForgeTypeId groupTypeId) => Bind(definition, binding, groupTypeId);

    public bool Remove(Definition definition)
    {
        _document.CheckModifiable();
        return definition is ExternalDefinition e && Entries.Remove(e.GUID);
    }

    public void Clear()
    {
        _document.CheckModifiable();
        Entries.Clear();
    }

    bool Bind(Definition definition, Binding binding, ForgeTypeId group)
    {
        if (definition is not ExternalDefinition external)
            throw new Exceptions.ArgumentException("Only shared parameter definitions can be bound in this stand-in.");
        if (binding is not ElementBinding elementBinding || elementBinding.Categories.IsEmpty)
            throw new Exceptions.ArgumentException("The binding has no categories.");
        _document.CheckModifiable();
        var element = SharedParameterElement.Lookup(_document, external.GUID) ?? SharedParameterElement.Create(_document, external);
        external.Group = group;
        Entries[external.GUID] = new Entry(element.Definition(group), elementBinding, group);
        return true;
    }

    // Shared definitions bound to this element's category (instance bindings for instances, type bindings for types).
    internal IEnumerable<ExternalDefinition> DefinitionsFor(Element element)
    {
        foreach (var entry in Entries.Values)
            if ((entry.Binding is TypeBinding) == (element is ElementType) && entry.Binding.Categories.Contains(element.CategoryId))
                yield return entry.Definition;
    }

    internal ExternalDefinition? DefinitionFor(Guid guid, Element element) =>
        DefinitionsFor(element).FirstOrDefault(d => d.GUID == guid);

    public IEnumerator<Definition> GetEnumerator() => Entries.Values.Select(e => (Definition)e.Definition).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

// The element a shared parameter leaves in the project once bound; its id is the parameter's id in schedules.
public class SharedParameterElement : Element
{
    internal SharedParameterElement(Document document) : base(document) { }

    public Guid GuidValue { get; internal set; }
    internal ForgeTypeId DataType { get; set; } = SpecTypeId.String.Text;
    internal string Description { get; set; } = "";
    internal bool Visible { get; set; } = true;
    internal bool UserModifiable { get; set; } = true;

    public static SharedParameterElement? Lookup(Document document, Guid guid) =>
        document.AllElements.OfType<SharedParameterElement>().FirstOrDefault(e => e.GuidValue == guid);

    internal static SharedParameterElement Create(Document document, ExternalDefinition definition) =>
        document.Add(new SharedParameterElement(document)
        {
            NameValue = definition.Name,
            GuidValue = definition.GUID,
            DataType = definition.GetDataType(),
            Description = definition.Description,
            Visible = definition.Visible,
            UserModifiable = definition.UserModifiable,
        });

    internal ExternalDefinition Definition(ForgeTypeId group) =>
        new(GuidValue, NameValue, DataType, null)
        {
            Group = group,
            Description = Description,
            Visible = Visible,
            UserModifiable = UserModifiable,
        };

    public InternalDefinition GetDefinition() => new(NameValue, BuiltInParameter.INVALID, SpecTypeId.StorageOf(DataType), DataType);

    internal override void WriteJson(System.Text.Json.Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        writer.WriteString("guid", GuidValue.ToString());
        writer.WriteString("dataType", DataType.TypeId);
        writer.WriteString("description", Description);
        writer.WriteBoolean("visible", Visible);
        writer.WriteBoolean("userModifiable", UserModifiable);
    }

    internal override void ReadJson(System.Text.Json.JsonElement json)
    {
        base.ReadJson(json);
        GuidValue = Guid.Parse(json.GetProperty("guid").GetString()!);
        DataType = json.TryGetProperty("dataType", out var t) ? SpecTypeId.FromFileName(t.GetString()!) : SpecTypeId.String.Text;
        Description = json.TryGetProperty("description", out var d) ? d.GetString() ?? "" : "";
        Visible = !json.TryGetProperty("visible", out var v) || v.GetBoolean();
        UserModifiable = !json.TryGetProperty("userModifiable", out var u) || u.GetBoolean();
    }
}

// ---- categories ----

public enum CategoryType { Invalid = 0, Model = 1, Annotation = 2, Internal = 3, AnalyticalModel = 4 }

public class Category
{
    internal Category(BuiltInCategory builtIn)
    {
        BuiltInCategory = builtIn;
        Id = new ElementId(builtIn);
        Name = NameOf(builtIn);
        CategoryType = AnnotationCategories.Contains(builtIn) ? CategoryType.Annotation
            : InternalCategories.Contains(builtIn) ? CategoryType.Internal : CategoryType.Model;
    }

    public ElementId Id { get; }
    public string Name { get; }
    public BuiltInCategory BuiltInCategory { get; }
    public CategoryType CategoryType { get; }
    public bool AllowsBoundParameters => CategoryType == CategoryType.Model || BuiltInCategory is BuiltInCategory.OST_ProjectInformation
        or BuiltInCategory.OST_Areas or BuiltInCategory.OST_Rooms or BuiltInCategory.OST_Materials or BuiltInCategory.OST_Sheets or BuiltInCategory.OST_Views;
    public bool IsCuttable => BuiltInCategory is BuiltInCategory.OST_Walls or BuiltInCategory.OST_Floors or BuiltInCategory.OST_Columns
        or BuiltInCategory.OST_StructuralColumns or BuiltInCategory.OST_Doors or BuiltInCategory.OST_Windows;
    public Category? Parent => null;

    public static Category GetCategory(Document document, BuiltInCategory categoryId) => document.Settings.Categories.get_Item(categoryId);
    public static Category? GetCategory(Document document, ElementId categoryId) => document.Settings.Categories.Find(categoryId);

    static readonly HashSet<BuiltInCategory> AnnotationCategories =
    [
        BuiltInCategory.OST_Dimensions, BuiltInCategory.OST_TextNotes, BuiltInCategory.OST_RoomTags, BuiltInCategory.OST_AreaTags,
        BuiltInCategory.OST_Grids, BuiltInCategory.OST_Levels, BuiltInCategory.OST_TitleBlocks, BuiltInCategory.OST_GenericAnnotation,
        BuiltInCategory.OST_ReferenceViewer, BuiltInCategory.OST_Viewports, BuiltInCategory.OST_DoorTags, BuiltInCategory.OST_WindowTags,
        BuiltInCategory.OST_SpotElevations, BuiltInCategory.OST_Sections, BuiltInCategory.OST_Elev,
    ];

    static readonly HashSet<BuiltInCategory> InternalCategories =
    [
        BuiltInCategory.OST_ProjectInformation, BuiltInCategory.OST_Views, BuiltInCategory.OST_Sheets, BuiltInCategory.OST_Materials,
        BuiltInCategory.OST_Schedules, BuiltInCategory.OST_AreaSchemes, BuiltInCategory.OST_ColorFillSchema, BuiltInCategory.OST_Phases,
    ];

    internal static string NameOf(BuiltInCategory category) => category switch
    {
        BuiltInCategory.OST_CLines => "Reference Planes",
        BuiltInCategory.OST_SpecialityEquipment => "Specialty Equipment",
        BuiltInCategory.OST_ReferenceViewer => "Reference Callouts",
        BuiltInCategory.OST_SiteProperty => "Property Lines",
        BuiltInCategory.OST_ColorFillSchema => "Color Fill Schema",
        BuiltInCategory.OST_RasterImages => "Raster Images",
        BuiltInCategory.OST_StairsRailing => "Railings",
        BuiltInCategory.OST_Elev => "Elevations",
        _ => BuiltInParameters.Words(category.ToString().Replace("OST_", "")),
    };

    public override string ToString() => Name;
}

public class Categories : IEnumerable
{
    readonly Dictionary<long, Category> _items;

    internal Categories()
    {
        _items = Enum.GetValues<BuiltInCategory>().Where(c => c != BuiltInCategory.INVALID).Distinct()
            .ToDictionary(c => (long)c, c => new Category(c));
    }

    public int Size => _items.Count;
    public bool IsEmpty => _items.Count == 0;
    public Category get_Item(BuiltInCategory category) =>
        _items.TryGetValue((long)category, out var c) ? c : throw new Exceptions.ArgumentException($"No category {category}.");
    public Category? get_Item(string name) => _items.Values.FirstOrDefault(c => c.Name == name);
    public bool Contains(string name) => get_Item(name) is not null;
    internal Category? Find(ElementId id) => id is not null && _items.TryGetValue(id.Value, out var c) ? c : null;
    public IEnumerator GetEnumerator() => _items.Values.GetEnumerator();
}

public class CategorySet : IEnumerable
{
    readonly List<Category> _items = [];
    public int Size => _items.Count;
    public bool IsEmpty => _items.Count == 0;
    public bool Insert(Category category)
    {
        if (category is null || Contains(category)) return false;
        _items.Add(category);
        return true;
    }
    public bool Erase(Category category) => _items.RemoveAll(c => c.Id == category.Id) > 0;
    public bool Contains(Category category) => _items.Any(c => c.Id == category.Id);
    internal bool Contains(ElementId categoryId) => _items.Any(c => c.Id == categoryId);
    public void Clear() => _items.Clear();
    public IEnumerator GetEnumerator() => _items.GetEnumerator();
}

public class Settings
{
    internal Settings(Document document) { Document = document; }
    internal Document Document { get; }
    public Categories Categories { get; } = new();
}
