/*
 * Defines the shared room parameters for independent-unit inputs and for computed results. It
 * binds any that are missing to the Rooms category and writes a regulation report's per-unit
 * results into those rooms. WriteResults walks the report units in order and resolves each unit's
 * rooms by key. It derives the annex labels from the rooms' area-kind input and then writes
 * identical values to every room of the unit. The setters skip missing or read-only parameters and
 * do not rewrite unchanged values. The writes change the document, so they need an open
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using GalveTec.Core.Regulation;

namespace GalveTec.Revit.Adapter.Services;

/// <summary>
/// Bağımsız bölüm girdileri (odaya elle girilir) ve Proje Hesapları'nın yazdığı
/// sonuçlar. Girdiler ve sonuçlar ayrı paylaşılan parametreler; GUID'ler sabit.
/// </summary>
public static class UnitParameters
{
    private const string GroupName = "GalveTec Bağımsız Bölüm";
    /// <summary>
    /// Square feet per m² is (1000 / 304.8)², which matches the feet-to-mm factor in
    /// UnitConversion.
    /// </summary>
    private const double SquareFeetPerM2 = 10.763910416709722;

    /// <summary>
    /// Revit identifies a shared parameter by its GUID, so changing one of these GUIDs yields a
    /// different parameter from the one already bound in existing projects.
    /// </summary>
    public static ParcelParameter UnitNo { get; } = new(
        "Bağımsız Bölüm No", new Guid("7ec9bcca-4419-4631-96e6-440176c84aae"),
        "Mahalin ait olduğu bağımsız bölüm; ortak alanlarda boş.");

    public static ParcelParameter UnitKind { get; } = new(
        "Bağımsız Bölüm Niteliği", new Guid("3012c7f5-95c2-4642-985a-712035527d11"),
        "Mesken / Dükkan / Ofis / Diğer.");

    public static ParcelParameter AreaKind { get; } = new(
        "Emsal Alan Türü", new Guid("eeea9fd2-1dae-4b35-97e2-66fa8ead063e"),
        "Asansör, merdiven evi, kat holü, balkon, depo… Bağımsız bölümün kendi odalarında boş.");

    public static ParcelParameter Bedrooms { get; } = new(
        "Oda Sayısı", new Guid("ffaa0b0a-28ca-4f60-98be-4bf4f65b532f"),
        "Dairenin yatak odası sayısı (2+1 için 2); 0 ise oda adlarından sayılır.",
        ParameterKind.Integer);

    public static ParcelParameter Block { get; } = new(
        "Blok", new Guid("3d8b736c-5b09-4fa1-9f94-3485434d6a36"),
        "Mahalin bloğu (A, B…); tek bloklu projede ve blokların ortak alanında boş.");

    public static ParcelParameter Entrance { get; } = new(
        "Giriş", new Guid("d5d2fa2d-69c5-4a28-b636-603c08724d2a"),
        "Bloğun içindeki giriş (B, F…); kademeli ortak alan paylaşımında hesaba girer.");

    /// <summary>
    /// These are the values typed by hand into rooms. WriteResults reads only AreaKind and fills
    /// Block and Entrance.
    /// </summary>
    public static IReadOnlyList<ParcelParameter> Inputs { get; } =
        [UnitNo, UnitKind, AreaKind, Bedrooms, Block, Entrance];

    public static ParcelParameter Order { get; } = new(
        "BB Sıra", new Guid("5c1d0c6e-2f8b-4c1a-9a3e-6f2d8b7a1c01"),
        "Listedeki sıra (blok › kat › numara); Proje Hesapları yazar.",
        ParameterKind.Integer);
    public static ParcelParameter RoomLabel { get; } = new(
        "BB Oda Sayısı", new Guid("8e4b2a17-6d3c-4f5e-b2a1-3c9d7e6f5a02"),
        "2+1 gibi; Proje Hesapları yazar.");
    public static ParcelParameter AnnexLabel { get; } = new(
        "BB Eklentisi", new Guid("a3f7c5d9-1b2e-4a6c-8d7f-9e0b1c2d3e03"),
        "Bağımsız bölüme bağlı eklentiler (depo…); Proje Hesapları yazar.");
    public static ParcelParameter LandShare { get; } = new(
        "Arsa Payı", new Guid("c6e2b8a4-7f1d-4e3b-a5c9-2d8f4b6a7c04"),
        "Kat irtifakındaki arsa payı; elle girilir.");
    public static ParcelParameter Owner { get; } = new(
        "Maliki", new Guid("d9a1e3f5-4b7c-4d2e-9f8a-1c3e5b7d9a05"),
        "Bağımsız bölümün maliki; elle girilir.");
    public static ParcelParameter GrossArea { get; } = new(
        "BB Brüt Alanı", new Guid("e2c4a6b8-5d1f-4e9a-b7c3-8a2d4f6e8b06"),
        "Bağımsız bölümün brüt alanı (duvar paylarıyla); Proje Hesapları yazar.",
        ParameterKind.Area);
    public static ParcelParameter AnnexNetArea { get; } = new(
        "BB Eklenti Net Alanı", new Guid("f5b7d9e1-6c2a-4f8b-a1d4-9b3e5c7a9d07"),
        "Eklentilerin net alanı; Proje Hesapları yazar.",
        ParameterKind.Area);
    public static ParcelParameter AnnexGrossArea { get; } = new(
        "BB Eklenti Brüt Alanı", new Guid("0a8c2e4f-7d3b-4a1c-b6e8-0c4f6a8b0e08"),
        "Eklentilerin brüt alanı; Proje Hesapları yazar.",
        ParameterKind.Area);
    public static ParcelParameter TotalGrossArea { get; } = new(
        "BB Toplam Brüt Alanı", new Guid("1b9d3f5a-8e4c-4b2d-a7f9-1d5a7b9c1f09"),
        "Brüt + eklenti brütü; Proje Hesapları yazar.",
        ParameterKind.Area);
    public static ParcelParameter CommonShare { get; } = new(
        "BB Ortak Alan Payı", new Guid("2cae4a6b-9f5d-4c3e-b8a0-2e6b8c0d2a10"),
        "Bağımsız bölüme düşen ortak alan; Proje Hesapları yazar.",
        ParameterKind.Area);
    public static ParcelParameter BlockResult { get; } = new(
        "BB Blok", new Guid("5c9a05aa-c475-49a6-ad88-c19a54d7c650"),
        "Bağımsız bölümün bloğu; odalardaki Blok girdisinden çözülür, Proje Hesapları yazar. Liste bunu okur.");
    public static ParcelParameter EntranceResult { get; } = new(
        "BB Giriş", new Guid("3b298910-8a02-4140-b04b-53fa8f06440c"),
        "Bağımsız bölümün girişi; odalardaki Giriş girdisinden çözülür, Proje Hesapları yazar. Liste bunu okur.");
    public static ParcelParameter GeneralGrossArea { get; } = new(
        "BB Genel Brüt Alanı", new Guid("3dbf5b7c-0a6e-4d4f-c9b1-3f7c9d1e3b11"),
        "Toplam brüt + ortak alan payı; Proje Hesapları yazar.",
        ParameterKind.Area);

    /// <summary>
    /// LandShare and Owner are listed here so they get bound, but WriteResults never writes them.
    /// </summary>
    public static IReadOnlyList<ParcelParameter> Results { get; } =
        [Order, RoomLabel, AnnexLabel, LandShare, Owner, GrossArea, AnnexNetArea,
            AnnexGrossArea, TotalGrossArea, CommonShare, GeneralGrossArea,
            BlockResult, EntranceResult];

    /// <summary>
    /// Inputs come first and then Results, 19 parameters in total.
    /// </summary>
    public static IReadOnlyList<ParcelParameter> All { get; } = [.. Inputs, .. Results];

    public static void EnsureBound(Document document, Application application, Room sample)
        => EnsureBound(document, application, sample, All);

    public static void EnsureBound(Document document, Application application, Room sample,
        IReadOnlyList<ParcelParameter> parameters)
    {
        // Presence is judged by name on a single room. Any parameter already visible under that
        // name, shared or not, counts as bound. If nothing is missing, the binder is not called.
        var missing = parameters.Where(p => sample.LookupParameter(p.Name) is null).ToList();
        if (missing.Count > 0)
            SharedParameterBinder.Bind(
                document,
                application,
                BuiltInCategory.OST_Rooms,
                GroupName,
                missing);
    }

    /// <summary>
    /// Denetimin çıktısını bağımsız bölümlerin odalarına yazar; yazılan oda sayısını döner.
    /// </summary>
    public static int WriteResults(RegulationReport report,
        IReadOnlyDictionary<string, Room> roomsByKey, RegulationProfile profile)
    {
        // This counts room writes, not units, and it increments whether or not the individual Set
        // calls succeed.
        var written = 0;
        var order = 0;
        foreach (var unit in report.Units)
        {
            // The order is the unit's 1-based position in report.Units. A unit whose rooms are all
            // missing still uses up its number.
            order++;
            // Keys absent from the dictionary give null, and OfType<Room> drops them.
            var rooms = unit.RoomKeys
                .Select(k => roomsByKey.GetValueOrDefault(k))
                .OfType<Room>()
                .ToList();

            // An AreaKind text matches a profile kind by its Label (current culture, ignoring
            // case) or by its Key (ordinal, ignoring case). Only kinds flagged IsUnitAnnex are
            // kept. Because the kind's own Label is emitted, rooms entered as "depo" and "Depo"
            // that match the same kind collapse to a single entry.
            var annexLabels = rooms
                .Select(r => Text(r, AreaKind))
                .Where(label => label.Length > 0)
                .Select(label => profile.Kinds.FirstOrDefault(k =>
                    string.Equals(k.Label, label, StringComparison.CurrentCultureIgnoreCase) ||
                    string.Equals(k.Key, label, StringComparison.OrdinalIgnoreCase)))
                .Where(kind => kind is { IsUnitAnnex: true })
                .Select(kind => kind!.Label)
                .Distinct()
                .ToList();

            foreach (var room in rooms)
            {
                Set(room, Order, order);
                // Fill writes the input parameter only when the room's value is empty and the
                // unit's value is not, so a manual entry is kept. The result parameters below
                // always mirror the unit.
                Fill(room, Block, unit.Block);
                Fill(room, Entrance, unit.Entrance);
                Set(room, BlockResult, unit.Block);
                Set(room, EntranceResult, unit.Entrance);
                // Non-residential units get an empty label, which clears any earlier one.
                Set(room, RoomLabel, unit.IsResidential ? unit.RoomLabel : "");
                Set(room, AnnexLabel, string.Join(", ", annexLabels));
                SetArea(room, GrossArea, unit.GrossM2);
                SetArea(room, AnnexNetArea, unit.AnnexNetM2);
                SetArea(room, AnnexGrossArea, unit.AnnexGrossM2);
                SetArea(room, TotalGrossArea, unit.TotalGrossM2);
                SetArea(room, CommonShare, unit.CommonShareM2);
                SetArea(room, GeneralGrossArea, unit.GeneralGrossM2);
                written++;
            }
        }
        return written;
    }

    /// <summary>
    /// Returns true without writing when the new value is empty or the room already has text.
    /// Otherwise it returns what Set returns. For example, Block "A" stays "A" even when the unit's
    /// value is "B".
    /// </summary>
    public static bool Fill(Element room, ParcelParameter parameter, string value)
        => value.Length == 0 || Text(room, parameter).Length > 0 || Set(room, parameter, value);

    public static bool SetArea(Element room, ParcelParameter parameter, double areaM2)
    {
        var parameterWrapper = room.LookupParameter(parameter.Name);
        if (parameterWrapper is null || parameterWrapper.IsReadOnly)
            return false;
        // Area parameters store square feet internally, so 100 m² becomes 1076.39 ft². The 1e-6
        // tolerance treats float noise as "unchanged" and returns true without writing.
        var squareFeet = areaM2 * SquareFeetPerM2;
        if (Math.Abs(parameterWrapper.AsDouble() - squareFeet) < 1e-6)
            return true;
        return parameterWrapper.Set(squareFeet);
    }

    /// <summary>
    /// A missing parameter or a null string yields "", and surrounding whitespace is trimmed.
    /// </summary>
    public static string Text(Element room, ParcelParameter parameter)
        => room.LookupParameter(parameter.Name)?.AsString()?.Trim() ?? "";

    /// <summary>
    /// A missing parameter yields 0.
    /// </summary>
    public static int Integer(Element room, ParcelParameter parameter)
        => room.LookupParameter(parameter.Name)?.AsInteger() ?? 0;

    public static bool Set(Element room, ParcelParameter parameter, string value)
    {
        var parameterWrapper = room.LookupParameter(parameter.Name);
        if (parameterWrapper is null || parameterWrapper.IsReadOnly)
            return false;
        // A null stored string counts as "", so writing "" to an unset parameter returns true
        // without calling Set.
        if ((parameterWrapper.AsString() ?? "") == value)
            return true;
        return parameterWrapper.Set(value);
    }

    public static bool Set(Element room, ParcelParameter parameter, int value)
    {
        var parameterWrapper = room.LookupParameter(parameter.Name);
        if (parameterWrapper is null || parameterWrapper.IsReadOnly)
            return false;
        // Writing the same integer returns true without touching the parameter.
        if (parameterWrapper.AsInteger() == value)
            return true;
        return parameterWrapper.Set(value);
    }
}
