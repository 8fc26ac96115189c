// Stand-in for the Revit API (Autodesk.Revit.DB Element, ElementId, ElementType): plain in-memory model, not Revit.
//
// Element parameters (how an element answers get_Parameter / LookupParameter / Parameters):
// - Registered parameters: a subclass registers its built-in parameters in its constructor with
//     AddParameter(bip)                                  stored value (storage type from BuiltInParameters table)
//     AddParameter(bip, storage, readOnly: true)          stored, read-only (the model file may still set it)
//     AddParameter(bip, storage, get, set)                computed or backed by a field; set == null means read-only.
//   Stored values round-trip through the base WriteJson/ReadJson ("parameters"); computed ones are backed by
//   the subclass's own fields, which the subclass writes in its WriteJson override.
// - Default built-ins: a built-in parameter not registered but listed in BuiltInParameters.AppliesTo for the
//   element's category (and instance/type kind), e.g. ALL_MODEL_INSTANCE_COMMENTS, PROJECT_NAME, ROOM_FINISH_*,
//   is created as a stored parameter on first access. The model file can also give any other built-in by name.
// - Shared parameters: values by GUID. A definition bound through Document.ParameterBindings to the element's
//   category answers get_Parameter(guid), LookupParameter(name) and appears in Parameters (existing and new elements).
// - Named parameters: a model file may give parameters by plain name (family/project parameters); they answer
//   LookupParameter(name) and Parameters.
// Element JSON (base part): "class", "id", "uniqueId", "name", "category", "typeId", "levelId", "ownerViewId",
// "pinned", "parameters" { BIP name | GUID | plain name : value }, "entities" { schemaGuid : { field : value } };
// a built-in given as { "value": .., "readOnly": true } is read-only.
using System.Collections;
using System.Text.Json;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB;

public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
{
    public static readonly ElementId InvalidElementId = new(-1L);

    public ElementId(long id) { Value = id; }
    public ElementId(int id) { Value = id; }
    public ElementId(BuiltInCategory category) { Value = (long)category; }
    public ElementId(BuiltInParameter parameter) { Value = (long)parameter; }

    public long Value { get; }
    public int IntegerValue => (int)Value;

    public bool Equals(ElementId? other) => other is not null && other.Value == Value;
    public override bool Equals(object? obj) => obj is ElementId other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public int CompareTo(ElementId? other) => other is null ? 1 : Value.CompareTo(other.Value);
    public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);

    public static bool operator ==(ElementId? a, ElementId? b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(ElementId? a, ElementId? b) => !(a == b);
}

public class Element
{
    readonly List<Parameter> _parameters = [];
    readonly Dictionary<Guid, object?> _sharedValues = [];
    readonly Dictionary<Guid, Parameter> _sharedParameters = [];
    readonly Dictionary<Guid, Entity> _entities = [];
    string _name = "";
    bool _pinned;

    protected Element(Document document) { Document = document; }

    public Document Document { get; }
    public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
    public string UniqueId { get; internal set; } = "";
    public bool IsValidObject { get; internal set; } = true;

    // Category id (BuiltInCategory value, or a custom id); the subclass sets a default in its constructor.
    internal ElementId CategoryId { get; set; } = ElementId.InvalidElementId;
    internal ElementId TypeId { get; set; } = ElementId.InvalidElementId;
    internal ElementId LevelIdValue { get; set; } = ElementId.InvalidElementId;
    internal ElementId OwnerViewIdValue { get; set; } = ElementId.InvalidElementId;

    public virtual string Name
    {
        get => _name;
        set
        {
            Document.CheckModifiable();
            if (value == _name) return;
            ValidateName(value);
            _name = value;
            Document.Changed(Id);
        }
    }

    // Name without checks (factories, loading).
    internal string NameValue { get => _name; set => _name = value ?? ""; }

    // Name set: Revit refuses empty names, prohibited characters and (types, levels, grids, views...) a name
    // already used by another element of the same kind (NamesMustBeUnique; Document.NameTaken compares class and category).
    internal virtual void ValidateName(string name)
    {
        if (string.IsNullOrEmpty(name) || name.IndexOfAny(ProhibitedNameCharacters) >= 0)
            throw new Exceptions.ArgumentException("The name is empty or contains prohibited characters.");
        if (NamesMustBeUnique && Document.NameTaken(this, name))
            throw new Exceptions.ArgumentException($"The name \"{name}\" is already in use.");
    }

    // Types, levels, grids, views...: a second element of the same class (and category) may not take the name.
    protected internal virtual bool NamesMustBeUnique => this is ElementType;

    internal static readonly char[] ProhibitedNameCharacters = ['{', '}', '[', ']', '|', ';', '<', '>', '?', '`', '~', '\\', ':'];

    public Category? Category => Document.Settings.Categories.Find(CategoryId);
    public virtual ElementId LevelId => LevelIdValue;
    public ElementId OwnerViewId => OwnerViewIdValue;
    public virtual Location? Location => null;

    public bool Pinned
    {
        get => _pinned;
        set { Document.CheckModifiable(); _pinned = value; Document.Changed(Id); }
    }

    public ElementId GetTypeId() => TypeId;

    public virtual ElementId ChangeTypeId(ElementId typeId)
    {
        if (!IsValidType(typeId))
            throw new Exceptions.ArgumentException("The type is not valid for this element.");
        Document.CheckModifiable();
        TypeId = typeId;
        Document.Changed(Id);
        return typeId;
    }

    public static IDictionary<ElementId, ElementId> ChangeTypeId(Document document, ICollection<ElementId> elementIds, ElementId typeId)
    {
        var result = new Dictionary<ElementId, ElementId>();
        foreach (var id in elementIds)
            if (document.GetElement(id) is { } e)
                result[id] = e.ChangeTypeId(typeId);
        return result;
    }

    // Valid types: element types of the same class as the current type (and same category).
    public virtual ICollection<ElementId> GetValidTypes()
    {
        if (Document.GetElement(TypeId) is not ElementType current) return [];
        return Document.AllElements.OfType<ElementType>()
            .Where(t => t.GetType() == current.GetType() && t.CategoryId == current.CategoryId)
            .Select(t => t.Id).ToList();
    }

    public static ICollection<ElementId> GetValidTypes(Document document, ICollection<ElementId> elementIds)
    {
        ICollection<ElementId>? common = null;
        foreach (var id in elementIds)
        {
            var valid = document.GetElement(id)?.GetValidTypes() ?? [];
            common = common is null ? valid.ToList() : common.Intersect(valid).ToList();
        }
        return common ?? [];
    }

    public bool IsValidType(ElementId typeId) => GetValidTypes().Contains(typeId);

    public static bool IsValidType(Document document, ICollection<ElementId> elementIds, ElementId typeId) =>
        elementIds.All(id => document.GetElement(id)?.IsValidType(typeId) == true);

    public virtual BoundingBoxXYZ? get_BoundingBox(View? view) => null;
    public virtual GeometryElement? get_Geometry(Options options) => null;
    public virtual GeometryObject? GetGeometryObjectFromReference(Reference reference) => null;

    // ---- parameters ----

    protected Parameter AddParameter(BuiltInParameter parameter, StorageType? storage = null, bool readOnly = false)
    {
        var p = new Parameter(this, InternalDefinition.Of(parameter, storage), readOnly);
        _parameters.RemoveAll(x => x.Definition is InternalDefinition d && d.BuiltInParameter == parameter);
        _parameters.Add(p);
        return p;
    }

    protected Parameter AddParameter(BuiltInParameter parameter, StorageType storage, Func<object?> get, Action<object?>? set)
    {
        var p = new Parameter(this, InternalDefinition.Of(parameter, storage), get, set);
        _parameters.RemoveAll(x => x.Definition is InternalDefinition d && d.BuiltInParameter == parameter);
        _parameters.Add(p);
        return p;
    }

    // A plain named parameter (model file or family parameter), stored.
    internal Parameter AddNamedParameter(string name, StorageType storage)
    {
        var p = new Parameter(this, new InternalDefinition(name, BuiltInParameter.INVALID, storage), false) { IsNamed = true };
        _parameters.Add(p);
        return p;
    }

    public Parameter? get_Parameter(BuiltInParameter parameter)
    {
        if (parameter == BuiltInParameter.INVALID) return null;
        foreach (var p in _parameters)
            if (p.Definition is InternalDefinition d && d.BuiltInParameter == parameter) return p;
        if (!BuiltInParameters.AppliesTo(parameter, this)) return null;
        return AddParameter(parameter);
    }

    public Parameter? get_Parameter(Guid guid)
    {
        if (_sharedParameters.TryGetValue(guid, out var cached) && IsBound(cached.Definition)) return cached;
        var definition = Document.ParameterBindings.DefinitionFor(guid, this);
        if (definition is null) return null;
        var p = new Parameter(this, definition, false) { SharedGuid = guid };
        _sharedParameters[guid] = p;
        return p;
    }

    public Parameter? get_Parameter(Definition definition) =>
        definition is ExternalDefinition e ? get_Parameter(e.GUID)
        : definition is InternalDefinition { BuiltInParameter: not BuiltInParameter.INVALID } i ? get_Parameter(i.BuiltInParameter)
        : LookupParameter(definition.Name);

    public Parameter? LookupParameter(string name)
    {
        foreach (var p in _parameters)
            if (p.Definition.Name == name) return p;
        foreach (var definition in Document.ParameterBindings.DefinitionsFor(this))
            if (definition.Name == name) return get_Parameter(definition);
        foreach (var bip in BuiltInParameters.DefaultsFor(this))
            if (BuiltInParameters.Label(bip) == name) return get_Parameter(bip);
        return null;
    }

    public ParameterSet Parameters
    {
        get
        {
            var set = new ParameterSet();
            foreach (var p in GetOrderedParameters()) set.Insert(p);
            return set;
        }
    }

    public IList<Parameter> GetOrderedParameters()
    {
        foreach (var bip in BuiltInParameters.DefaultsFor(this)) get_Parameter(bip);
        var list = new List<Parameter>(_parameters);
        foreach (var definition in Document.ParameterBindings.DefinitionsFor(this))
            if (get_Parameter(definition) is { } p && !list.Contains(p)) list.Add(p);
        return list;
    }

    bool IsBound(Definition definition) => Document.ParameterBindings.DefinitionsFor(this).Contains(definition);

    internal object? GetSharedValue(Guid guid) => _sharedValues.GetValueOrDefault(guid);
    internal void SetSharedValue(Guid guid, object? value) => _sharedValues[guid] = value;

    // ---- extensible storage ----

    public Entity GetEntity(Schema schema) =>
        _entities.TryGetValue(schema.GUID, out var e) ? e.Copy() : new Entity();

    public void SetEntity(Entity entity)
    {
        if (!entity.IsValid()) throw new Exceptions.ArgumentException("The entity is not valid.");
        Document.CheckModifiable();
        _entities[entity.Schema!.GUID] = entity.Copy();
        Document.Changed(Id);
    }

    public bool DeleteEntity(Schema schema)
    {
        Document.CheckModifiable();
        Document.Changed(Id);
        return _entities.Remove(schema.GUID);
    }

    public IList<Guid> GetEntitySchemaGuids() => _entities.Keys.ToList();

    // ---- model file / transaction snapshots ----

    internal virtual void WriteJson(Utf8JsonWriter writer)
    {
        writer.WriteString("class", GetType().Name);
        writer.WriteNumber("id", Id.Value);
        writer.WriteString("uniqueId", UniqueId);
        writer.WriteString("name", _name);
        if (CategoryId != ElementId.InvalidElementId) writer.WriteNumber("category", CategoryId.Value);
        if (TypeId != ElementId.InvalidElementId) writer.WriteNumber("typeId", TypeId.Value);
        if (LevelIdValue != ElementId.InvalidElementId) writer.WriteNumber("levelId", LevelIdValue.Value);
        if (OwnerViewIdValue != ElementId.InvalidElementId) writer.WriteNumber("ownerViewId", OwnerViewIdValue.Value);
        if (_pinned) writer.WriteBoolean("pinned", true);

        writer.WriteStartObject("parameters");
        foreach (var p in _parameters)
        {
            if (!p.IsStored || !p.HasValue) continue;
            if (p.IsNamed)
            {
                writer.WriteStartObject(p.Definition.Name);
                writer.WriteString("storage", p.StorageType.ToString());
                writer.WritePropertyName("value");
                Json.WriteValue(writer, p.StoredValue);
                writer.WriteEndObject();
            }
            else
            {
                writer.WritePropertyName(((InternalDefinition)p.Definition).BuiltInParameter.ToString());
                if (p.IsReadOnly) { writer.WriteStartObject(); writer.WriteBoolean("readOnly", true); writer.WritePropertyName("value"); }
                Json.WriteValue(writer, p.StoredValue);
                if (p.IsReadOnly) writer.WriteEndObject();
            }
        }
        foreach (var (guid, value) in _sharedValues)
        {
            if (value is null) continue;
            writer.WritePropertyName(guid.ToString());
            Json.WriteValue(writer, value);
        }
        writer.WriteEndObject();

        if (_entities.Count > 0)
        {
            writer.WriteStartObject("entities");
            foreach (var (guid, entity) in _entities)
            {
                writer.WritePropertyName(guid.ToString());
                entity.WriteJson(writer);
            }
            writer.WriteEndObject();
        }
    }

    internal virtual void ReadJson(JsonElement json)
    {
        Id = Json.Id(json, "id", ElementId.InvalidElementId);
        UniqueId = json.TryGetProperty("uniqueId", out var u) && u.GetString() is { Length: > 0 } uid ? uid : UniqueId;
        _name = json.TryGetProperty("name", out var n) ? n.GetString() ?? "" : "";
        CategoryId = json.TryGetProperty("category", out var c) ? ModelFile.CategoryId(c) : CategoryId;
        TypeId = Json.Id(json, "typeId", ElementId.InvalidElementId);
        LevelIdValue = Json.Id(json, "levelId", ElementId.InvalidElementId);
        OwnerViewIdValue = Json.Id(json, "ownerViewId", ElementId.InvalidElementId);
        _pinned = json.TryGetProperty("pinned", out var pin) && pin.GetBoolean();

        _parameters.RemoveAll(p => p.IsNamed);
        foreach (var p in _parameters)
            if (p.IsStored) p.StoredValue = p.Definition is InternalDefinition d ? BuiltInParameters.Default(d.BuiltInParameter) : null;
        _sharedValues.Clear();
        if (json.TryGetProperty("parameters", out var parameters))
        {
            foreach (var property in parameters.EnumerateObject())
            {
                if (Guid.TryParse(property.Name, out var guid))
                    _sharedValues[guid] = Json.ReadValue(property.Value, null);
                else if (Enum.TryParse<BuiltInParameter>(property.Name, out var bip) && !int.TryParse(property.Name, out _))
                {
                    // { "value": .., "readOnly": true }: a stored built-in that cannot be set (IsReadOnly).
                    var locked = property.Value.ValueKind == JsonValueKind.Object && property.Value.TryGetProperty("readOnly", out var ro) && ro.GetBoolean();
                    var p = (locked ? null : _parameters.FirstOrDefault(x => x.Definition is InternalDefinition d && d.BuiltInParameter == bip))
                            ?? AddParameter(bip, readOnly: locked);
                    var value = locked ? property.Value.GetProperty("value") : property.Value;
                    if (p.IsStored) p.StoredValue = Json.ReadValue(value, p.StorageType);
                    else (PendingValues ??= []).Add((p, Json.ReadValue(value, p.StorageType)));
                }
                else if (property.Value.ValueKind == JsonValueKind.Object && property.Value.TryGetProperty("storage", out var s))
                {
                    var storage = Enum.Parse<StorageType>(s.GetString()!);
                    AddNamedParameter(property.Name, storage).StoredValue = Json.ReadValue(property.Value.GetProperty("value"), storage);
                }
                else
                {
                    var storage = property.Value.ValueKind switch
                    {
                        JsonValueKind.String => StorageType.String,
                        JsonValueKind.True or JsonValueKind.False => StorageType.Integer,
                        _ => StorageType.Double,
                    };
                    AddNamedParameter(property.Name, storage).StoredValue = Json.ReadValue(property.Value, storage);
                }
            }
        }

        _entities.Clear();
        if (json.TryGetProperty("entities", out var entities))
            foreach (var property in entities.EnumerateObject())
                if (Schema.Lookup(Guid.Parse(property.Name)) is { } schema)
                    _entities[schema.GUID] = Entity.ReadJson(schema, property.Value);
    }

    // Values a model file gives for computed parameters: applied through the kind's setter after its ReadJson.
    internal List<(Parameter Parameter, object? Value)>? PendingValues { get; set; }

    internal void ApplyPendingValues()
    {
        foreach (var (p, value) in PendingValues ?? []) p.SetValue(value);
        PendingValues = null;
    }

    // Hooks for the element kinds:
    // deleting the element `id` also deletes this one (level, owner view, type; kinds add hosts, views of a level...).
    internal virtual bool DependsOn(ElementId id) => LevelIdValue == id || OwnerViewIdValue == id || TypeId == id;
    // View-scoped collectors: owned by the view, or a model/datum instance (kinds narrow this, e.g. by level).
    internal virtual bool VisibleIn(View view) =>
        OwnerViewIdValue != ElementId.InvalidElementId ? OwnerViewIdValue == view.Id
        : this is not ElementType && Category is { CategoryType: CategoryType.Model or CategoryType.Annotation };
    // Document.Regenerate: recompute derived values (dimension values, areas, text extents).
    internal virtual void Regenerate() { }
    // Called after the element left the store (Delete, or a rollback dropping it).
    internal virtual void OnDeleted() { }
}

public class ElementType : Element
{
    protected ElementType(Document document) : base(document) { }

    public virtual string FamilyName => GetType().Name;

    public virtual ElementType Duplicate(string name)
    {
        if (Document.NameTaken(this, name))
            throw new Exceptions.ArgumentException($"The name \"{name}\" is already in use.");
        var copy = (ElementType)Document.CopyOf(this);
        copy.NameValue = name;
        return copy;
    }

    public System.Drawing.Bitmap? GetPreviewImage(System.Drawing.Size size) => null;
}

public class ElementSet : IEnumerable
{
    readonly List<Element> _items = [];
    public int Size => _items.Count;
    public bool IsEmpty => _items.Count == 0;
    public void Insert(Element element) => _items.Add(element);
    public IEnumerator GetEnumerator() => _items.GetEnumerator();
}

// Small JSON helpers shared by the stand-in (values of parameters, entities, ids).
internal static partial class Json
{
    public static ElementId Id(JsonElement json, string name, ElementId fallback) =>
        json.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number ? new ElementId(v.GetInt64()) : fallback;

    public static void WriteValue(Utf8JsonWriter writer, object? value)
    {
        switch (value)
        {
            case null: writer.WriteNullValue(); break;
            case string s: writer.WriteStringValue(s); break;
            case int i: writer.WriteNumberValue(i); break;
            case long l: writer.WriteNumberValue(l); break;
            case double d: writer.WriteNumberValue(d); break;
            case bool b: writer.WriteBooleanValue(b); break;
            case ElementId id: writer.WriteNumberValue(id.Value); break;
            case Guid g: writer.WriteStringValue(g.ToString()); break;
            default: writer.WriteStringValue(value.ToString()); break;
        }
    }

    // Reads a value in the shape of a storage type (null: as the JSON has it).
    public static object? ReadValue(JsonElement v, StorageType? storage) => storage switch
    {
        _ when v.ValueKind == JsonValueKind.Null => null,
        StorageType.String => v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText(),
        StorageType.Integer => v.ValueKind switch
        {
            JsonValueKind.True => 1,
            JsonValueKind.False => 0,
            JsonValueKind.String => int.Parse(v.GetString()!, System.Globalization.CultureInfo.InvariantCulture),
            _ => (int)v.GetDouble(),
        },
        StorageType.Double => v.ValueKind == JsonValueKind.String
            ? double.Parse(v.GetString()!, System.Globalization.CultureInfo.InvariantCulture) : v.GetDouble(),
        StorageType.ElementId => new ElementId(v.ValueKind == JsonValueKind.String ? long.Parse(v.GetString()!) : v.GetInt64()),
        _ => v.ValueKind switch
        {
            JsonValueKind.String => v.GetString(),
            JsonValueKind.True => 1,
            JsonValueKind.False => 0,
            JsonValueKind.Number => v.TryGetInt32(out var i) && !v.GetRawText().Contains('.') ? i : v.GetDouble(),
            _ => v.GetRawText(),
        },
    };
}
