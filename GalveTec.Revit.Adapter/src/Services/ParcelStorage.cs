/*
 * Saves and restores one parcel record (raw GeoJSON, query time, EPSG code and survey
 * easting/northing) in a DataStorage element through Revit Extensible Storage. Save obtains the
 * schema, reuses the first DataStorage already carrying a valid entity of it or creates one, and
 * replaces its entity. Load returns null at each point where the schema, read access, storage
 * element or entity is missing. Easting and northing go through Text and Number as
 * invariant-culture strings, so they read back the same under any locale. Save changes the
 * document and needs an open transaction.
 */
using System.Globalization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using GalveTec.Core.Parcel;

namespace GalveTec.Revit.Adapter.Services;

/// <summary>Revit'e yazılan ham veri. Depolamadan bağımsız, düz veri nesnesi.</summary>
public sealed record StoredParcel(
    string GeoJson,
    string QueriedAtUtc,
    int Epsg,
    double SurveyEastingM,
    double SurveyNorthingM);

/// <summary>
/// Parsel verisi Extensible Storage üzerinden proje dosyasındaki bir DataStorage
/// öğesine yazılır. Şema herkes tarafından okunabilir, yalnızca üretici
/// tarafından yazılabilir. Şema GUID'i sabittir; şema değiştirileceğinde GUID de
/// değiştirilmeli, aksi halde açılmış projeler yeni sürümle çakışır.
/// </summary>
public static class ParcelStorage
{
    private const string SchemaName = "GalveTecParcel";
    private const string VendorId = "GalveTec";
    /// <summary>
    /// Both Load and GetOrCreateSchema look the schema up by this GUID, not by SchemaName.
    /// </summary>
    private static readonly Guid SchemaGuid = new("b7f3c1d4-8a62-4e59-9c0b-2f5d7a1e4c83");

    private const string FieldGeoJson = "GeoJson";
    private const string FieldQueriedAt = "QueriedAtUtc";
    private const string FieldEpsg = "Epsg";
    private const string FieldEasting = "SurveyEastingM";
    private const string FieldNorthing = "SurveyNorthingM";

    public static void Save(Document document, StoredParcel parcel)
    {
        var schema = GetOrCreateSchema();
        // Reusing the found element keeps one parcel record per document instead of adding a new
        // DataStorage on every save.
        var storage = FindStorage(document, schema) ?? DataStorage.Create(document);

        var entity = new Entity(schema);
        entity.Set(schema.GetField(FieldGeoJson), parcel.GeoJson);
        entity.Set(schema.GetField(FieldQueriedAt), parcel.QueriedAtUtc);
        entity.Set(schema.GetField(FieldEpsg), parcel.Epsg);
        entity.Set(schema.GetField(FieldEasting), Text(parcel.SurveyEastingM));
        entity.Set(schema.GetField(FieldNorthing), Text(parcel.SurveyNorthingM));

        // SetEntity replaces any earlier entity of this schema on the element, so the previous
        // parcel is overwritten rather than merged.
        storage.SetEntity(entity);
    }

    /// <summary>Parsel kaydedilmemişse ya da okunamıyorsa null döner.</summary>
    public static StoredParcel? Load(Document document)
    {
        var schema = Schema.Lookup(SchemaGuid);
        // Read access is checked before touching any entity; lacking it is treated the same as
        // having no saved parcel.
        if (schema is null || !schema.ReadAccessGranted())
        {
            return null;
        }

        if (FindStorage(document, schema) is not { } storage)
        {
            return null;
        }

        var entity = storage.GetEntity(schema);
        if (entity is null || !entity.IsValid())
        {
            return null;
        }

        return new StoredParcel(
            entity.Get<string>(schema.GetField(FieldGeoJson)),
            entity.Get<string>(schema.GetField(FieldQueriedAt)),
            entity.Get<int>(schema.GetField(FieldEpsg)),
            Number(entity.Get<string>(schema.GetField(FieldEasting))),
            Number(entity.Get<string>(schema.GetField(FieldNorthing))));
    }

    /// <summary>
    /// Kültürden bağımsız gidiş-dönüş metni. "R", çift hassasiyetli sayının
    /// geri okunabilir biçimi.
    /// </summary>
    private static string Text(double value) =>
        value.ToString("R", CultureInfo.InvariantCulture);

    /// <summary>
    /// Text that does not parse gives 0 rather than throwing; "512345.678" parses with the dot as
    /// decimal separator whatever the current culture.
    /// </summary>
    private static double Number(string text) =>
        double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value)
            ? value
            : 0;

    /// <summary>
    /// Returns the first element whose entity for this schema is valid; other DataStorage elements,
    /// including those holding other schemas, are passed over.
    /// </summary>
    private static DataStorage? FindStorage(Document document, Schema schema) =>
        new FilteredElementCollector(document)
            .OfClass(typeof(DataStorage))
            .OfType<DataStorage>()
            .FirstOrDefault(candidate => candidate.GetEntity(schema) is { } e && e.IsValid());

    private static Schema GetOrCreateSchema()
    {
        // The registered schema is reused, so the builder below runs only when no schema with this
        // GUID is found.
        if (Schema.Lookup(SchemaGuid) is { } existing)
        {
            return existing;
        }

        var builder = new SchemaBuilder(SchemaGuid);
        builder.SetSchemaName(SchemaName);
        builder.SetVendorId(VendorId);
        builder.SetDocumentation("GalveTec — TKGM parsel sorgusundan gelen ham GeoJSON ve sorgu bilgisi.");
        builder.SetReadAccessLevel(AccessLevel.Public);
        // Anyone may read entities of this schema, but writes are restricted to the vendor set
        // above.
        builder.SetWriteAccessLevel(AccessLevel.Vendor);

        builder.AddSimpleField(FieldGeoJson, typeof(string));
        builder.AddSimpleField(FieldQueriedAt, typeof(string));
        builder.AddSimpleField(FieldEpsg, typeof(int));
        builder.AddSimpleField(FieldEasting, typeof(string));
        builder.AddSimpleField(FieldNorthing, typeof(string));

        return builder.Finish();
    }
}
