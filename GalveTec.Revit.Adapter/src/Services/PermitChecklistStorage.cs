using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using GalveTec.Core.PermitDocuments;

namespace GalveTec.Revit.Adapter.Services;

/// <summary>
/// Evrak denetim durumu (ruhsat-evrak-listesi). Proje dosyası kapatılıp açılınca
/// işaretli maddeler kaybolmasın diye JSON olarak Extensible Storage'a kaydedilir;
/// okuma ve yazma erişimi herkese açıktır.
/// GUID sabit: aynı şemayla kaydedilmiş eski kayıtlar okunur.
/// </summary>
public static class PermitChecklistStorage
{
    /// <summary>
    /// Keep this GUID fixed so checklists saved earlier stay readable. Changing the field layout
    /// needs a new GUID.
    /// </summary>
    private static readonly Guid SchemaId = new("8b3e5d2a-6f14-4c9b-a7d0-52e1f8c4936b");
    private const string SchemaName = "GalveTecPermitChecklist";
    private const string JsonField = "Json";

    private const string ElementName = "GalveTec Evrak Listesi";

    /// <summary>
    /// Bu şemayı taşıyan ilk kap; yoksa null.
    /// </summary>
    private static DataStorage? FindStorage(Document document, Schema schema) =>
        new FilteredElementCollector(document)
            .OfClass(typeof(DataStorage))
            .Cast<DataStorage>()
            .FirstOrDefault(s => s.GetEntity(schema).IsValid());

    public static PermitChecklist? Load(Document document)
    {
        var schema = Schema.Lookup(SchemaId);
        if (schema is null)
        {
            return null;
        }

        var storage = FindStorage(document, schema);
        if (storage is null)
        {
            return null;
        }

        // Read by field name. An empty or whitespace JSON string is treated as no checklist saved.
        var json = storage.GetEntity(schema).Get<string>(JsonField);
        return string.IsNullOrWhiteSpace(json) ? null : PermitChecklist.FromJson(json);
    }

    public static void Save(Document document, PermitChecklist checklist)
    {
        // The schema is built on first save only. Load returns null until then, because Lookup
        // finds nothing.
        var schema = Schema.Lookup(SchemaId) ?? BuildSchema();

        // Varsa mevcut kabın üzerine yazılır; yoksa adlı yeni bir kap açılır.
        var storage = FindStorage(document, schema);
        if (storage is null)
        {
            storage = DataStorage.Create(document);
            // The name only helps identify the element. Lookup always goes by the schema, never by
            // this name.
            storage.Name = ElementName;
        }

        var entity = new Entity(schema);
        entity.Set(JsonField, checklist.ToJson());
        storage.SetEntity(entity);
    }

    private static Schema BuildSchema()
    {
        var builder = new SchemaBuilder(SchemaId);
        builder.SetSchemaName(SchemaName);
        builder.SetDocumentation("GalveTec ruhsat evrak listesi (JSON).");
        builder.SetReadAccessLevel(AccessLevel.Public);
        // Public write access lets any add-in overwrite the checklist, unlike the parcel schema,
        // which is vendor-only.
        builder.SetWriteAccessLevel(AccessLevel.Public);
        builder.AddSimpleField(JsonField, typeof(string));
        return builder.Finish();
    }
}
