using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Text.Json;
using System.Text.Json.Serialization;
using GalveTec.Core.RollSheet;

namespace GalveTec.Revit.Adapter.Services;

/// <summary>
/// Oluşturulan rulonun veri olarak sakladığı bilgi: aileyi tekrar
/// kurmaya yetecek tüm alanlar.
/// </summary>
/// <param name="FamilyName">Antetin aile adı (RollSheetFamilyBuilder.FamilyName).</param>
/// <param name="SavedAtUtc">ISO-8601 (UTC): kaydın zamanı.</param>
public sealed record StoredRollSheet(
    string FamilyName,
    Roll Roll,
    int RollWidthMm,
    string SavedAtUtc);

/// <summary>
/// Rulonun Revit projesine yazılan hâli.
/// </summary>
/// <remarks>
/// Kayıt, paftanın üzerinde Extensible Storage ile tutulur: rulonun düzeni
/// (JSON), rulo eni, antet ailesinin adı ve kayıt zamanı.
/// </remarks>
public static class RollSheetStorage
{
    /// <summary>
    /// Changing this GUID orphans every roll already stored in existing projects, since Load looks
    /// the schema up by it.
    /// </summary>
    private static readonly Guid SchemaGuid = new("4c9e2b71-6d3a-4f58-9b12-7e0c5a8d1f36");
    private const string SchemaName = "GalveTecRollSheet";
    private const string VendorId = "GalveTec";
    private const string FieldFamilyName = "FamilyName";
    private const string FieldRollJson = "RollJson";
    private const string FieldRollWidth = "RollWidthMm";
    private const string FieldSavedAt = "SavedAtUtc";

    /// <summary>
    /// Projede GalveTecRollSheet kaydı taşıyan tüm paftalar ve her birinin
    /// saklanmış rulo kaydı.
    /// </summary>
    public static IReadOnlyList<(ViewSheet Sheet, StoredRollSheet Stored)> FindAll(Document document)
    {
        var list = new List<(ViewSheet, StoredRollSheet)>();
        foreach (var sheet in new FilteredElementCollector(document).OfClass(typeof(ViewSheet)).Cast<ViewSheet>())
        {
            var stored = Load(sheet);
            if (stored is not null) list.Add((sheet, stored));
        }
        return list;
    }


    public static void Save(ViewSheet sheet, string familyName, Roll roll, int rollWidthMm)
    {
        var schema = GetOrCreateSchema();
        var entity = new Entity(schema);
        entity.Set(schema.GetField(FieldFamilyName), familyName);
        // Enums are written as names, so renaming an enum member breaks reading of older records.
        entity.Set(schema.GetField(FieldRollJson), JsonSerializer.Serialize(roll, Json));
        entity.Set(schema.GetField(FieldRollWidth), rollWidthMm);
        // Round-trip "O" format in UTC, matching the ISO-8601 note on StoredRollSheet.
        entity.Set(schema.GetField(FieldSavedAt), DateTime.UtcNow.ToString("O"));
        // Replaces any earlier record of this schema on the sheet.
        sheet.SetEntity(entity);
    }

    /// <summary>
    /// Returns null when the schema is not registered in this session, read access is denied, the
    /// sheet has no record, or the JSON is unreadable or null.
    /// </summary>
    public static StoredRollSheet? Load(ViewSheet sheet)
    {
        var schema = Schema.Lookup(SchemaGuid);
        // Lookup does not create the schema, so reading never registers it.
        if (schema is null || !schema.ReadAccessGranted()) return null;
        var entity = sheet.GetEntity(schema);
        if (entity is null || !entity.IsValid()) return null;
        try
        {
            // Only JsonException is caught; other errors from reading the entity reach the caller.
            var roll = JsonSerializer.Deserialize<Roll>(entity.Get<string>(schema.GetField(FieldRollJson)), Json);
            if (roll is null) return null;
            return new StoredRollSheet(
                entity.Get<string>(schema.GetField(FieldFamilyName)),
                roll,
                entity.Get<int>(schema.GetField(FieldRollWidth)),
                entity.Get<string>(schema.GetField(FieldSavedAt)));
        }
        catch (JsonException)
        {
            // Okunamayan kayıt yok sayılır.
            return null;
        }
    }

    /// <summary>
    /// Shared by Save and Load so both use the same enum form.
    /// </summary>
    private static JsonSerializerOptions Json { get; } = new()
    {
        // Enum değerleri ad olarak yazılır.
        Converters = { new JsonStringEnumConverter() }
    };

    /// <summary>
    /// Kayıtlı şema varsa onu verir, yoksa bir kez kurar. Yazma izni
    /// yalnız bizim, okuma herkese açık.
    /// </summary>
    private static Schema GetOrCreateSchema()
    {
        var existing = Schema.Lookup(SchemaGuid);
        // A schema with this GUID is reused as found; its field set is not checked against the
        // constants here.
        if (existing is not null) return existing;
        var builder = new SchemaBuilder(SchemaGuid);
        builder.SetSchemaName(SchemaName);
        builder.SetVendorId(VendorId);
        builder.SetDocumentation("GalveTec — rulo paftanın dizilim planı ve antet ailesinin adı.");
        builder.SetReadAccessLevel(AccessLevel.Public);
        // Vendor write level ties writing to the VendorId above; reading stays public.
        builder.SetWriteAccessLevel(AccessLevel.Vendor);
        builder.AddSimpleField(FieldFamilyName, typeof(string));
        builder.AddSimpleField(FieldRollJson, typeof(string));
        builder.AddSimpleField(FieldRollWidth, typeof(int));
        builder.AddSimpleField(FieldSavedAt, typeof(string));
        return builder.Finish();
    }
}
