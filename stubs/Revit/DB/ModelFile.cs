// Stand-in for the Revit API (the .rvt/.rfa/.rft model file): plain in-memory model, not Revit.
// A model file is one JSON document (UTF-8); the extension does not matter (.json, .rvt, .rfa, .rft):
// {
//   "version": 1,
//   "title": "Sample",                       informational; Title comes from the file name
//   "isFamilyDocument": false,               optional (NewFamilyDocument always opens as a family document)
//   "familyCategory": -2000280,              optional, a family document's category (e.g. title blocks)
//   "readOnly": false, "centralPath": "",    optional; a non-empty centralPath makes the document workshared
//   "activeView": 2001,                      optional, id of the active view
//   "defaultTypes": { "TextNoteType": 3001 },            optional, ElementTypeGroup -> type id
//   "schemas": [ { "guid", "name", "vendorId", "documentation", "readAccess", "writeAccess",
//                  "fields": [ { "name": "Json", "type": "String" } ] } ],   extensible storage schemas used below
//   "bindings": [ { "guid": "...", "kind": "instance" | "type", "group": "<GroupTypeId>", "categories": [-2000160] } ],
//                                            shared parameter bindings; each guid needs a SharedParameterElement below
//   "elements": [
//     { "class": "Level", "id": 311, "name": "Level 1", "category": -2000240 | "OST_Levels", "typeId": 312,
//       "levelId": .., "ownerViewId": .., "uniqueId": "..", "pinned": false,
//       "parameters": { "ROOM_NAME": "Salon",                         built-in parameter by enum name (computed ones
//                                                                     go through the kind's setter after its own fields)
//                       "6f0c...-guid": "A-12",                      shared parameter value by GUID
//                       "Width": 0.3 | { "storage": "Double", "value": 0.3 },     plain named parameter
//                       "ALL_MODEL_MARK": { "value": "K1", "readOnly": true } },   a read-only built-in
//       "entities": { "<schema guid>": { "Field": "value" } },
//       ...fields of the element kind (see each kind's ReadJson) }
//   ]
// }
// "class" is the element class name (Autodesk.Revit.DB, .Architecture, .ExtensibleStorage...); ids are kept;
// an element without "id" gets the next free id. Lengths are in feet, areas in square feet (Revit's internal units).
// SharedParameterElement adds "guid", "dataType" (a spec id or a shared-file DATATYPE such as TEXT), "description".
using System.Reflection;
using System.Text.Json;

namespace Autodesk.Revit.DB;

public static class ModelFile
{
    public const int FormatVersion = 1;

    static readonly Dictionary<string, Type> Classes = typeof(Element).Assembly.GetTypes()
        .Where(t => typeof(Element).IsAssignableFrom(t) && !t.IsAbstract)
        .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());

    public static Document Open(ApplicationServices.Application application, string path) => Open(application, path, family: null);

    internal static Document Open(ApplicationServices.Application application, string path, bool? family)
    {
        using var json = ReadFile(path);
        return Open(application, path, family, json.RootElement);
    }

    // The model file's JSON, for Open (LoadFamily also keeps it as the loaded family's content).
    internal static JsonDocument ReadFile(string path)
    {
        if (!File.Exists(path)) throw new Exceptions.FileArgumentNotFoundException($"The model file {path} does not exist.");
        try { return JsonDocument.Parse(File.ReadAllBytes(path), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }); }
        catch (JsonException e) { throw new Exceptions.CorruptModelException($"The model file {path} is not valid JSON: {e.Message}", e); }
    }

    internal static Document Open(ApplicationServices.Application application, string path, bool? family, JsonElement root)
    {
        var isFamily = family ?? (root.TryGetProperty("isFamilyDocument", out var f) && f.GetBoolean());
        var document = new Document(application, isFamily)
        {
            PathName = Path.GetFullPath(path),
            Title = Path.GetFileNameWithoutExtension(path),
            // Unique ids of elements without one in the file stay the same from one opening to the next.
            EpisodeGuid = new Guid(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(Path.GetFileName(path)))),
        };
        try { Read(document, root); }
        catch (Exception e) when (e is not Exceptions.CorruptModelException)
        {
            application.OpenDocuments.Remove(document);
            throw new Exceptions.CorruptModelException($"The model file {path} could not be read: {e.Message}", e);
        }
        document.IsModified = false;
        return document;
    }

    // Reads a model from its JSON text into a new document (tests may build models in code this way).
    public static Document Parse(ApplicationServices.Application application, string json, string title = "Project1")
    {
        using var parsed = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
        var root = parsed.RootElement;
        var document = new Document(application, root.TryGetProperty("isFamilyDocument", out var f) && f.GetBoolean()) { Title = title };
        Read(document, root);
        document.IsModified = false;
        return document;
    }

    static void Read(Document document, JsonElement root)
    {
        if (root.TryGetProperty("version", out var v) && v.GetInt32() > FormatVersion)
            throw new Exceptions.CorruptModelException($"Model file version {v.GetInt32()} is newer than {FormatVersion}.");
        document.Loading = true;
        try
        {
            if (root.TryGetProperty("readOnly", out var ro)) document.IsReadOnly = ro.GetBoolean();
            if (root.TryGetProperty("centralPath", out var cp) && cp.GetString() is { Length: > 0 } central)
            {
                document.CentralPath = central;
                document.IsWorkshared = true;
            }
            if (root.TryGetProperty("familyCategory", out var fc)) document.FamilyCategoryId = CategoryId(fc);
            if (root.TryGetProperty("schemas", out var schemas))
                foreach (var s in schemas.EnumerateArray()) ExtensibleStorage.Schema.ReadJson(s);

            var read = new List<Element>();
            if (root.TryGetProperty("elements", out var elements))
            {
                foreach (var e in elements.EnumerateArray())
                {
                    var className = e.GetProperty("class").GetString() ?? "";
                    if (!Classes.TryGetValue(className.Split('.').Last(), out var type))
                        throw new Exceptions.CorruptModelException($"Unknown element class \"{className}\".");
                    var element = Instantiate(document, type);
                    element.ReadJson(e);
                    element.ApplyPendingValues();
                    if (element.Id != ElementId.InvalidElementId && document.GetElement(element.Id) is not null)
                        throw new Exceptions.CorruptModelException($"Duplicate element id {element.Id}.");
                    document.Add(element);
                    read.Add(element);
                }
            }
            ReadState(document, root);
            if (!document.AllElements.OfType<ProjectInfo>().Any() && !document.IsFamilyDocument) document.EnsureProjectInfo();
            foreach (var element in read) element.Regenerate();
        }
        finally { document.Loading = false; }
    }

    internal static ElementId CategoryId(JsonElement value) => value.ValueKind == JsonValueKind.String
        ? new ElementId(Enum.Parse<BuiltInCategory>(value.GetString()!))
        : new ElementId(value.GetInt64());

    internal static Element Instantiate(Document document, Type type)
    {
        var constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, [typeof(Document)])
            ?? throw new Exceptions.CorruptModelException($"The element class {type.Name} cannot be read from a model file.");
        return (Element)constructor.Invoke([document]);
    }

    public static void Save(Document document, string path)
    {
        var directory = Path.GetDirectoryName(Path.GetFullPath(path));
        if (directory is not null) Directory.CreateDirectory(directory);
        using (var stream = File.Create(path))
        using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
        {
            writer.WriteStartObject();
            writer.WriteNumber("version", FormatVersion);
            writer.WriteString("title", document.Title);
            if (document.IsFamilyDocument) writer.WriteBoolean("isFamilyDocument", true);
            if (document.FamilyCategoryId != ElementId.InvalidElementId) writer.WriteNumber("familyCategory", document.FamilyCategoryId.Value);
            if (document.CentralPath.Length > 0) writer.WriteString("centralPath", document.CentralPath);

            var schemaIds = document.AllElements.SelectMany(e => e.GetEntitySchemaGuids()).Distinct().ToList();
            if (schemaIds.Count > 0)
            {
                writer.WriteStartArray("schemas");
                foreach (var id in schemaIds) ExtensibleStorage.Schema.Lookup(id)?.WriteJson(writer);
                writer.WriteEndArray();
            }
            WriteStateProperties(document, writer);

            writer.WriteStartArray("elements");
            foreach (var element in document.AllElements)
            {
                writer.WriteStartObject();
                element.WriteJson(writer);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
            writer.WriteEndObject();
        }
        document.IsModified = false;
    }

    // Document state besides the elements (active view, default types, bindings): part of the file and of transaction snapshots.
    internal static string WriteState(Document document)
    {
        using var stream = new MemoryStream();
        using (var writer = new Utf8JsonWriter(stream))
        {
            writer.WriteStartObject();
            WriteStateProperties(document, writer);
            writer.WriteEndObject();
        }
        return System.Text.Encoding.UTF8.GetString(stream.ToArray());
    }

    static void WriteStateProperties(Document document, Utf8JsonWriter writer)
    {
        if (document.ActiveViewId != ElementId.InvalidElementId) writer.WriteNumber("activeView", document.ActiveViewId.Value);
        if (document.DefaultTypes.Count > 0)
        {
            writer.WriteStartObject("defaultTypes");
            foreach (var (group, id) in document.DefaultTypes) writer.WriteNumber(group.ToString(), id.Value);
            writer.WriteEndObject();
        }
        writer.WriteStartArray("bindings");
        foreach (var (guid, entry) in document.ParameterBindings.Entries)
        {
            writer.WriteStartObject();
            writer.WriteString("guid", guid.ToString());
            writer.WriteString("kind", entry.Binding is TypeBinding ? "type" : "instance");
            writer.WriteString("group", entry.Group.TypeId);
            writer.WriteStartArray("categories");
            foreach (Category c in entry.Binding.Categories) writer.WriteNumberValue(c.Id.Value);
            writer.WriteEndArray();
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
    }

    internal static void ReadState(Document document, string state)
    {
        using var json = JsonDocument.Parse(state);
        ReadState(document, json.RootElement);
    }

    static void ReadState(Document document, JsonElement root)
    {
        document.ActiveViewId = Json.Id(root, "activeView", ElementId.InvalidElementId);
        document.DefaultTypes.Clear();
        if (root.TryGetProperty("defaultTypes", out var defaults))
            foreach (var p in defaults.EnumerateObject())
                document.DefaultTypes[Enum.Parse<ElementTypeGroup>(p.Name)] = new ElementId(p.Value.GetInt64());
        document.ParameterBindings.Entries.Clear();
        if (root.TryGetProperty("bindings", out var bindings))
        {
            foreach (var b in bindings.EnumerateArray())
            {
                var guid = Guid.Parse(b.GetProperty("guid").GetString()!);
                var element = SharedParameterElement.Lookup(document, guid)
                    ?? throw new Exceptions.CorruptModelException($"Binding {guid} has no SharedParameterElement.");
                var categories = new CategorySet();
                foreach (var c in b.GetProperty("categories").EnumerateArray())
                    if (document.Settings.Categories.Find(CategoryId(c)) is { } category) categories.Insert(category);
                ElementBinding binding = b.TryGetProperty("kind", out var k) && k.GetString() == "type"
                    ? new TypeBinding(categories) : new InstanceBinding(categories);
                var group = b.TryGetProperty("group", out var g) ? new ForgeTypeId(g.GetString()!) : GroupTypeId.Data;
                document.ParameterBindings.Entries[guid] = new BindingMap.Entry(element.Definition(group), binding, group);
            }
        }
    }
}
