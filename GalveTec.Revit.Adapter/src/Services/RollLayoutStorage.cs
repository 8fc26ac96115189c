/*
 * Keeps an ordered list of view keys inside the Revit document as one comma-joined string on a
 * DataStorage element, under a fixed schema GUID. Save registers the schema if needed, reuses the
 * DataStorage that already holds a valid entity for it or creates one, and overwrites that entity.
 * Load reverses this and yields an empty list when the schema is unregistered, unreadable or has
 * no stored entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace GalveTec.Revit.Adapter.Services;

/// <summary>
/// Pafta Düzeni'nde seçilen rulo görünümlerini ve sıralarını projenin içine kaydeder. Extensible
/// Storage kaydı projedeki bir <see cref="DataStorage"/> öğesinde durur ve projeyle taşınır.
/// </summary>
public static class RollLayoutStorage
{
    private const string SchemaName = "GalveTecRollLayout";
    private const string VendorId = "GalveTec";

    // Kimlikler kaydın kendisidir: asla yeniden üretilmez, dosyalar böyle el değmeden okunuyor olsa
    // bile aynı kalır.
    private static readonly Guid SchemaGuid = new("9a41d7c2-3e58-4b6f-a0d9-58c1e7b24f60");
    private const string FieldViewIds = "ViewIds";

    public static void Save(Document document, IReadOnlyList<string> viewKeys)
    {
        var schema = GetOrCreateSchema();
        // Reusing the found element means repeated saves keep a single DataStorage instead of
        // adding one each time.
        var storage = FindStorage(document, schema) ?? DataStorage.Create(document);

        var entity = new Entity(schema);
        // Keys are joined with commas; Load splits on the same character, so the key order
        // survives the round trip.
        entity.Set(schema.GetField(FieldViewIds), string.Join(",", viewKeys));
        storage.SetEntity(entity);
    }

    public static List<string> Load(Document document)
    {
        // Lookup rather than GetOrCreateSchema, so reading never registers the schema when nothing
        // was saved.
        var schema = Schema.Lookup(SchemaGuid);
        if (schema is null || !schema.ReadAccessGranted())
            return new List<string>();

        var storage = FindStorage(document, schema);
        var entity = storage?.GetEntity(schema);
        if (entity is null || !entity.IsValid())
            return new List<string>();

        // Empty entries are dropped and whitespace trimmed: "A, B,," comes back as ["A", "B"].
        return entity.Get<string>(schema.GetField(FieldViewIds))
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .ToList();
    }

    /// <summary>
    /// Only the first DataStorage with a valid entity for this schema is used.
    /// </summary>
    private static DataStorage? FindStorage(Document document, Schema schema) =>
        new FilteredElementCollector(document).OfClass(typeof(DataStorage))
            .OfType<DataStorage>()
            .FirstOrDefault(candidate => candidate.GetEntity(schema) is { } entity && entity.IsValid());

    private static Schema GetOrCreateSchema()
    {
        var existing = Schema.Lookup(SchemaGuid);
        if (existing is not null)
            return existing;

        var builder = new SchemaBuilder(SchemaGuid);
        builder.SetSchemaName(SchemaName);
        builder.SetVendorId(VendorId);
        builder.SetDocumentation("GalveTec — Pafta Düzeni'nde seçilen rulo görünümleri ve sırası.");
        // Herkes okuyabilsin; yalnız bu eklenti değiştirebilsin.
        builder.SetReadAccessLevel(AccessLevel.Public);
        builder.SetWriteAccessLevel(AccessLevel.Vendor);
        builder.AddSimpleField(FieldViewIds, typeof(string));
        return builder.Finish();
    }
}
