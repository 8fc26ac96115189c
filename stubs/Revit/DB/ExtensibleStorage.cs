// Stand-in for the Revit API (Autodesk.Revit.DB.ExtensibleStorage): plain in-memory model, not Revit.
// Schemas are process-wide (Schema.Lookup), as in Revit; a model file also carries the schemas its entities use.
// Entities are stored per element (Element.GetEntity/SetEntity/DeleteEntity) as copies, field values by name.
using System.Text.Json;

namespace Autodesk.Revit.DB.ExtensibleStorage;

/// <summary>
/// Schemas are built by SchemaBuilder, which checks the schema name, the vendor id and each field's
/// name and type. Finish copies the fields into a new Schema and registers it in a lock-guarded,
/// process-wide table keyed by GUID; that table refuses a second schema with the same GUID. An
/// Entity keeps field values by field name. Get and Set first check that the field belongs to the
/// entity's schema and holds exactly the requested type. An unset field reads as an empty string,
/// InvalidElementId or the type's default. Schema and Entity write and read JSON, and reading a
/// schema reuses one already registered.
/// </summary>
public enum AccessLevel { Public = 1, Vendor = 2, Application = 3 }

public class Schema
{
    static readonly Dictionary<Guid, Schema> Registry = [];
    internal readonly List<Field> FieldList = [];

    internal Schema(Guid guid) { GUID = guid; }

    public Guid GUID { get; }
    public string SchemaName { get; internal set; } = "";
    public string VendorId { get; internal set; } = "";
    public string Documentation { get; internal set; } = "";
    public AccessLevel ReadAccessLevel { get; internal set; } = AccessLevel.Public;
    public AccessLevel WriteAccessLevel { get; internal set; } = AccessLevel.Public;
    /// <summary>
    /// Fixed at true in this stub; in Revit it turns false once the schema is no longer usable.
    /// </summary>
    public bool IsValidObject => true;

    public static Schema? Lookup(Guid guid)
    {
        lock (Registry) return Registry.GetValueOrDefault(guid);
    }

    public static IList<Schema> ListSchemas()
    {
        lock (Registry) return Registry.Values.ToList();
    }

    internal static Schema Register(Schema schema)
    {
        lock (Registry)
        {
            if (Registry.ContainsKey(schema.GUID))
                throw new Exceptions.InvalidOperationException($"A schema with GUID {schema.GUID} already exists.");
            Registry[schema.GUID] = schema;
            return schema;
        }
    }

    public Field? GetField(string fieldName) => FieldList.FirstOrDefault(f => f.FieldName == fieldName);
    public IList<Field> ListFields() => FieldList.ToList();
    /// <summary>
    /// Both checks give true in this stub, whatever the access levels; Revit grants Vendor or
    /// Application access only to the add-in whose vendor id or application GUID matches.
    /// </summary>
    public bool ReadAccessGranted() => true;
    public bool WriteAccessGranted() => true;

    internal void WriteJson(Utf8JsonWriter writer)
    {
        writer.WriteStartObject();
        writer.WriteString("guid", GUID.ToString());
        writer.WriteString("name", SchemaName);
        writer.WriteString("vendorId", VendorId);
        writer.WriteString("documentation", Documentation);
        writer.WriteString("readAccess", ReadAccessLevel.ToString());
        writer.WriteString("writeAccess", WriteAccessLevel.ToString());
        writer.WriteStartArray("fields");
        foreach (var f in FieldList)
        {
            writer.WriteStartObject();
            writer.WriteString("name", f.FieldName);
            writer.WriteString("type", f.ValueType.Name);
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
        writer.WriteEndObject();
    }

    // A schema from a model file: the registered one if this process already has it, otherwise registered now.
    internal static Schema ReadJson(JsonElement json)
    {
        var guid = Guid.Parse(json.GetProperty("guid").GetString()!);
        if (Lookup(guid) is { } existing) return existing;
        var builder = new SchemaBuilder(guid).SetSchemaName(json.GetProperty("name").GetString()!);
        if (json.TryGetProperty("vendorId", out var v) && v.GetString() is { Length: > 0 } vendor) builder.SetVendorId(vendor);
        if (json.TryGetProperty("documentation", out var d)) builder.SetDocumentation(d.GetString() ?? "");
        if (json.TryGetProperty("readAccess", out var r)) builder.SetReadAccessLevel(Enum.Parse<AccessLevel>(r.GetString()!));
        if (json.TryGetProperty("writeAccess", out var w)) builder.SetWriteAccessLevel(Enum.Parse<AccessLevel>(w.GetString()!));
        foreach (var f in json.GetProperty("fields").EnumerateArray())
            builder.AddSimpleField(f.GetProperty("name").GetString()!, Field.TypeOf(f.GetProperty("type").GetString()!));
        return builder.Finish();
    }
}

public class Field
{
    internal Field(Schema schema, string name, Type valueType)
    {
        Schema = schema;
        FieldName = name;
        ValueType = valueType;
    }

    public Schema Schema { get; }
    public string FieldName { get; }
    public Type ValueType { get; }
    public string Documentation { get; internal set; } = "";
    internal ForgeTypeId Spec { get; set; } = new();
    public ForgeTypeId GetSpecTypeId() => Spec;

    /// <summary>
    /// Revit also accepts XYZ, UV and Entity as simple field types; this stub rejects them both in
    /// AddSimpleField and when reading a model file.
    /// </summary>
    internal static readonly Type[] SimpleTypes =
        [typeof(string), typeof(int), typeof(short), typeof(byte), typeof(bool), typeof(double), typeof(float), typeof(Guid), typeof(ElementId)];

    internal static Type TypeOf(string name) =>
        SimpleTypes.FirstOrDefault(t => t.Name == name) ?? throw new Exceptions.ArgumentException($"Unsupported field type {name}.");
}

public class FieldBuilder
{
    internal FieldBuilder(string name, Type type) { Name = name; Type = type; }
    internal string Name { get; }
    internal Type Type { get; }
    internal string Documentation { get; private set; } = "";
    internal ForgeTypeId Spec { get; private set; } = new();

    public FieldBuilder SetDocumentation(string documentation) { Documentation = documentation; return this; }
    public FieldBuilder SetSpec(ForgeTypeId specTypeId) { Spec = specTypeId; return this; }
    public bool NeedsUnits() => Type == typeof(double) || Type == typeof(float);
}

public class SchemaBuilder
{
    readonly Guid _guid;
    readonly List<FieldBuilder> _fields = [];
    string _name = "";
    string _vendor = "";
    string _documentation = "";
    AccessLevel _read = AccessLevel.Public, _write = AccessLevel.Public;

    public SchemaBuilder(Guid guid)
    {
        if (guid == Guid.Empty) throw new Exceptions.ArgumentException("The schema GUID is empty.");
        _guid = guid;
    }

    static bool IsIdentifier(string text) =>
        text.Length > 0 && char.IsAsciiLetter(text[0]) && text.All(c => char.IsAsciiLetterOrDigit(c) || c == '_');

    public static bool GUIDIsValid(Guid guid) => guid != Guid.Empty;

    public SchemaBuilder SetSchemaName(string schemaName)
    {
        if (!IsIdentifier(schemaName)) throw new Exceptions.ArgumentException($"Invalid schema name \"{schemaName}\".");
        _name = schemaName;
        return this;
    }

    public SchemaBuilder SetVendorId(string vendorId)
    {
        if (string.IsNullOrEmpty(vendorId) || !vendorId.All(c => char.IsAsciiLetterOrDigit(c) || c is '.' or '_' or '-'))
            throw new Exceptions.ArgumentException($"Invalid vendor id \"{vendorId}\".");
        _vendor = vendorId;
        return this;
    }

    public SchemaBuilder SetDocumentation(string documentation) { _documentation = documentation ?? ""; return this; }
    public SchemaBuilder SetReadAccessLevel(AccessLevel level) { _read = level; return this; }
    public SchemaBuilder SetWriteAccessLevel(AccessLevel level) { _write = level; return this; }

    public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
    {
        if (!IsIdentifier(fieldName)) throw new Exceptions.ArgumentException($"Invalid field name \"{fieldName}\".");
        if (_fields.Any(f => f.Name == fieldName)) throw new Exceptions.ArgumentException($"The field \"{fieldName}\" already exists.");
        if (!Field.SimpleTypes.Contains(fieldType)) throw new Exceptions.ArgumentException($"Unsupported field type {fieldType.Name}.");
        var builder = new FieldBuilder(fieldName, fieldType);
        _fields.Add(builder);
        return builder;
    }

    public Schema Finish()
    {
        if (_name.Length == 0) throw new Exceptions.InvalidOperationException("The schema has no name.");
        if ((_read == AccessLevel.Vendor || _write == AccessLevel.Vendor) && _vendor.Length == 0)
            throw new Exceptions.InvalidOperationException("A vendor access level needs a vendor id.");
        var schema = new Schema(_guid)
        {
            SchemaName = _name,
            VendorId = _vendor,
            Documentation = _documentation,
            ReadAccessLevel = _read,
            WriteAccessLevel = _write,
        };
        foreach (var f in _fields)
            schema.FieldList.Add(new Field(schema, f.Name, f.Type) { Documentation = f.Documentation, Spec = f.Spec });
        return Schema.Register(schema);
    }
}

public class Entity
{
    readonly Dictionary<string, object?> _values = [];

    public Entity() { }
    public Entity(Schema schema) { Schema = schema ?? throw new Exceptions.ArgumentNullException(nameof(schema)); }
    public Entity(Guid schemaGuid) : this(Schema.Lookup(schemaGuid) ?? throw new Exceptions.ArgumentException("No schema with this GUID.")) { }

    public Schema? Schema { get; }
    public Guid SchemaGUID => Schema?.GUID ?? Guid.Empty;
    public bool IsValidObject => true;
    public bool IsValid() => Schema is not null;

    Field FieldOf(string name) =>
        (Schema ?? throw new Exceptions.InvalidOperationException("The entity is not valid.")).GetField(name)
        ?? throw new Exceptions.ArgumentException($"The schema has no field \"{name}\".");

    Field Check<T>(Field field)
    {
        if (Schema is null) throw new Exceptions.InvalidOperationException("The entity is not valid.");
        if (field.Schema.GUID != Schema.GUID) throw new Exceptions.ArgumentException("The field belongs to another schema.");
        if (field.ValueType != typeof(T)) throw new Exceptions.ArgumentException($"The field \"{field.FieldName}\" holds {field.ValueType.Name}, not {typeof(T).Name}.");
        return field;
    }

    public T Get<T>(string fieldName) => Get<T>(FieldOf(fieldName));

    public T Get<T>(Field field)
    {
        Check<T>(field);
        if (_values.TryGetValue(field.FieldName, out var v) && v is T t) return t;
        if (typeof(T) == typeof(string)) return (T)(object)"";
        if (typeof(T) == typeof(ElementId)) return (T)(object)ElementId.InvalidElementId;
        return default!;
    }

    /// <summary>
    /// The unit is ignored in this stub; Revit converts the stored value from internal units into
    /// the given unit.
    /// </summary>
    public T Get<T>(string fieldName, ForgeTypeId unitTypeId) => Get<T>(fieldName);
    public T Get<T>(Field field, ForgeTypeId unitTypeId) => Get<T>(field);

    public void Set<T>(string fieldName, T value) => Set(FieldOf(fieldName), value);

    public void Set<T>(Field field, T value)
    {
        Check<T>(field);
        if (value is null) throw new Exceptions.ArgumentNullException(field.FieldName);
        _values[field.FieldName] = value;
    }

    /// <summary>
    /// The unit is ignored here; Revit converts the value from the given unit into internal units
    /// before storing it.
    /// </summary>
    public void Set<T>(string fieldName, T value, ForgeTypeId unitTypeId) => Set(fieldName, value);
    public void Set<T>(Field field, T value, ForgeTypeId unitTypeId) => Set(field, value);

    public void Clear(string fieldName) => _values.Remove(fieldName);
    public void Clear(Field field) => _values.Remove(field.FieldName);

    internal Entity Copy()
    {
        var copy = Schema is null ? new Entity() : new Entity(Schema);
        foreach (var (k, v) in _values) copy._values[k] = v;
        return copy;
    }

    internal void WriteJson(Utf8JsonWriter writer)
    {
        writer.WriteStartObject();
        foreach (var (name, value) in _values)
        {
            writer.WritePropertyName(name);
            switch (value)
            {
                case float f: writer.WriteNumberValue(f); break;
                case short s: writer.WriteNumberValue(s); break;
                case byte b: writer.WriteNumberValue(b); break;
                default: Json.WriteValue(writer, value); break;
            }
        }
        writer.WriteEndObject();
    }

    internal static Entity ReadJson(Schema schema, JsonElement json)
    {
        var entity = new Entity(schema);
        foreach (var property in json.EnumerateObject())
        {
            var field = schema.GetField(property.Name);
            if (field is null) continue;
            var v = property.Value;
            entity._values[field.FieldName] = field.ValueType.Name switch
            {
                nameof(String) => v.GetString() ?? "",
                nameof(Int32) => v.GetInt32(),
                nameof(Int16) => v.GetInt16(),
                nameof(Byte) => v.GetByte(),
                nameof(Boolean) => v.GetBoolean(),
                nameof(Double) => v.GetDouble(),
                nameof(Single) => v.GetSingle(),
                nameof(Guid) => Guid.Parse(v.GetString()!),
                _ => new ElementId(v.GetInt64()),
            };
        }
        return entity;
    }
}

// An element that only carries entities (project-wide data).
public class DataStorage : Element
{
    internal DataStorage(Document document) : base(document) { }

    public static DataStorage Create(Document document) => document.Add(new DataStorage(document));
}
