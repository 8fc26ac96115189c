/*
 * Fills a unit's number, kind, area kind, bedroom count, block and entrance onto Revit rooms, or
 * marks them as common area when the number is blank. PrepareSettings pre-fills the wizard from
 * the selected rooms' current values. Preview calls Plan to build one Change per room and keeps
 * that list in _changes, together with the regulation profile in _profile. Execute uses the kept
 * plan, or plans again if there is none, clears it, binds the parameters and writes six values per
 * room. Describe builds the before and after summaries, and comparing them marks rows that do not
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Core.Regulation;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Revit.Adapter.Commands;

/// <summary>
/// Bir daireyi kurar: seçili ya da tüm mahallere bağımsız bölüm numarası, nitelik,
/// oda sayısı, blok ve giriş parametresini yazar. Numara boşsa mahaller ortak alan
/// olur ve türleri odanın adından önerilir. Bir mahal zaten bu değerlerdeyse
/// önizlemede değişmiyor görünür.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class UnitAssignCommand : GalveTecExternalCommand
{
    /// <summary>
    /// Plan built by Preview and used by the next Execute, which sets it back to null so a later
    /// run plans again.
    /// </summary>
    private List<Change>? _changes;
    /// <summary>
    /// Loaded lazily; PrepareSettings, Preview and Execute each load it if it is still null.
    /// </summary>
    private RegulationProfile? _profile;

    public override string Id => "galvetec.unit-assign";
    public override LocalizedText DisplayName => new("BB Ata", "Assign Unit");

    public override LocalizedText Description => new(
        "Seçili mahalleri bir bağımsız bölüme bağlar (no, nitelik, oda sayısı) ya da ortak alan türünü yazar.",
        "Assigns the selected rooms to a unit (number, kind, bedrooms) or sets their common-area kind.");

    public override string TabKey => "galvetec.mimari";
    public override string PanelKey => "mimari.bagimsiz-bolum";
    public override string IconKey => "unit_number";
    public override Type SettingsType => typeof(UnitAssignSettings);

    public override void PrepareSettings(ICommandContext context, object settings)
    {
        // The options are the profile's kind labels, so the value picked here matches a kind by
        // label in Plan.
        _profile = RegulationProfiles.Load(context);
        var s = (UnitAssignSettings)settings;
        s.AreaKindOptions = _profile.Kinds.Select(k => k.Label).ToList();

        // Açılırken seçili yerleştirilmiş mahallere bakıp numarayı, türü, nitelik,
        // oda sayısını, blok ve giriş parametrelerini dolduruyoruz: aynı daireyi bir
        // daha elle yazmak gerekmez, yalnızca yeni mahalleri seçip Uygula basılır.
        // Hepsi tek değerdeyse gösterilir; aksi halde boş kalır.
        var revit = (IRevitCommandContext)context;
        var doc = revit.Document;
        if (doc is null || revit.UiDocument is null)
            return;

        // Rooms with zero area are dropped, the same filter Plan uses in selection mode.
        var selectedRooms = revit.UiDocument.Selection.GetElementIds()
            .Select(doc.GetElement).OfType<Room>().Where(room => room.Area > 0).ToList();
        if (selectedRooms.Count == 0)
            return;

        // Any qualifying selection switches the wizard to selection mode, even when no shared unit
        // number is found below.
        s.OnlySelected = true;

        // Single returns empty when the rooms disagree or are all blank, so selecting rooms from
        // two different units also leaves the fields empty.
        var unitNo = Single(selectedRooms, UnitParameters.UnitNo);
        if (unitNo.Length == 0)
            return; // Ortak alanlar ve yeni mahaller numarasız — sihirbaz boş kalır.

        s.UnitNo = unitNo;
        s.Block = Single(selectedRooms, UnitParameters.Block);
        s.Entrance = Single(selectedRooms, UnitParameters.Entrance);

        s.AreaKind = Single(selectedRooms, UnitParameters.AreaKind);

        // Nitelik: mahallere yazılmış değerden.
        var unitKind = UnitKinds.KeyOf(Single(selectedRooms, UnitParameters.UnitKind));
        // A null key leaves UnitKind at its existing value; any key other than the three listed
        // maps to Mesken.
        if (unitKind is not null)
            s.UnitKind = unitKind switch
            {
                "dukkan" => UnitKindOption.Dukkan,
                "ofis" => UnitKindOption.Ofis,
                "diger" => UnitKindOption.Diger,
                _ => UnitKindOption.Mesken,
            };

        // Seçimde tek bir oda sayısı varsa o alınır, aksi halde 0 kalır.
        var bedroomValues = selectedRooms.Select(r => UnitParameters.Integer(r, UnitParameters.Bedrooms)).Distinct().ToList();
        // For example, bedroom values 3, 3 and 3 give 3, while 3 and 2 give 0.
        s.Bedrooms = bedroomValues.Count == 1 ? bedroomValues[0] : 0;
    }

    /// <summary>
    /// Culture-aware, case-insensitive match, used in whole-unit mode to compare unit number, block
    /// and entrance.
    /// </summary>
    private static bool Same(string a, string b) =>
        string.Equals(a, b, StringComparison.CurrentCultureIgnoreCase);

    /// <summary>
    /// Seçimdeki mahallerden ortak parametre değerini döndürür. Değer tek değilse
    /// boş döner.
    /// </summary>
    private static string Single(IReadOnlyList<Room> rooms, ParcelParameter parameter)
    {
        // Distinct ignores case, so "A" and "a" count as one value and the first one seen is
        // returned; an empty room list yields 0 values and so "".
        var values = rooms.Select(r => UnitParameters.Text(r, parameter)).Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();
        return values.Count == 1 ? values[0] : "";
    }

    public override PreviewResult Preview(ICommandContext context, object settings)
    {
        var s = (UnitAssignSettings)settings;
        var revit = (IRevitCommandContext)context;
        // Loaded here only if PrepareSettings did not already set it.
        _profile ??= RegulationProfiles.Load(context);
        _changes = Plan(revit, s, _profile);

        var notes = new List<string>();
        if (_changes.Count == 0)
            notes.Add(L(context, s.OnlySelected ? "Seçimde yerleştirilmiş mahal yok. Önce dairenin odalarını seçin."
                                                : "Projede yerleştirilmiş mahal yok.",
                                 s.OnlySelected ? "No placed rooms in the selection. Select the unit's rooms first."
                                                : "No placed rooms in the project."));
        // Trimmed the same way as in Plan, so this note appears exactly when Plan treats the rooms
        // as common area.
        if (s.UnitNo.Trim().Length == 0)
            notes.Add(L(context, "Bağımsız bölüm numarası boş: mahaller ORTAK ALAN olarak işaretlenecek, türleri adlarından önerildi.",
                                 "Unit number is blank: rooms will be marked COMMON AREA with kinds suggested from their names."));

        // Changed rows get no note; rows whose before and after summaries match are flagged as
        // unchanged.
        var rows = _changes.Select(c => new PreviewRow(c.Label, c.Before, c.After,
                                                       c.Differs ? null : L(context, "değişmiyor", "unchanged"))).ToList();
        return new PreviewResult(DisplayName, rows, notes.Count > 0 ? notes : null);
    }

    public override ExecutionResult Execute(ICommandContext context, object settings)
    {
        var revit = (IRevitCommandContext)context;
        var doc = revit.Document;
        // Without a prior Preview the plan is built from the current settings; clearing _changes
        // keeps the next Execute from reusing this plan.
        var changes = _changes ?? Plan(revit, (UnitAssignSettings)settings, _profile ??= RegulationProfiles.Load(context));
        _changes = null;
        if (changes.Count == 0)
            return ExecutionResult.Fail(new LocalizedText("Atanacak mahal yok.", "No rooms to assign."));

        // Binding uses the first planned room, which exists because an empty plan has already
        // returned.
        UnitParameters.EnsureBound(doc, revit.UiApplication.Application, changes[0].Room);

        var done = new List<string>();
        var failed = new List<string>();

        foreach (var change in changes)
        {
            // The non-short-circuit & runs all six Set calls even after one returns false; the
            // room counts as failed if any of them fails.
            var ok = UnitParameters.Set(change.Room, UnitParameters.UnitNo, change.UnitNo)
                   & UnitParameters.Set(change.Room, UnitParameters.UnitKind, change.UnitKind)
                   & UnitParameters.Set(change.Room, UnitParameters.AreaKind, change.AreaKind)
                   & UnitParameters.Set(change.Room, UnitParameters.Bedrooms, change.Bedrooms)
                   & UnitParameters.Set(change.Room, UnitParameters.Block, change.Block)
                   & UnitParameters.Set(change.Room, UnitParameters.Entrance, change.Entrance);
            if (ok)
                done.Add($"{change.Label}: {change.After}");
            else
                failed.Add(change.Label);
        }

        // A single failed room makes the whole result Fail and lists only the failed labels,
        // although other rooms were written in the loop.
        return failed.Count == 0
            ? ExecutionResult.Ok(new LocalizedText($"{done.Count} mahal güncellendi.", $"{done.Count} rooms updated."), done)
            : ExecutionResult.Fail(
                new LocalizedText($"Parametre yazılamadı: {string.Join(", ", failed)}.",
                                  $"Parameters could not be written: {string.Join(", ", failed)}."), failed);
    }

    private static List<Change> Plan(IRevitCommandContext revit, UnitAssignSettings settings, RegulationProfile profile)
    {
        var doc = revit.Document;

        // Selection mode uses the same positive-area filter as PrepareSettings; otherwise all
        // placed rooms from the collector are planned.
        var rooms = settings.OnlySelected
            ? revit.UiDocument.Selection.GetElementIds().Select(doc.GetElement).OfType<Room>()
                .Where(r => r.Area > 0)
            : RegulationCollector.PlacedRooms(doc);

        var unitNo = settings.UnitNo.Trim();

        // Tüm daire: seçime, aynı numara, blok ve girişle işaretli bütün yerleştirilmiş
        // mahaller eklenir; tekrarlar bir kez sayılır.
        if (settings.WholeUnit && unitNo.Length > 0)
        {
            // Materialized because the selection is read by Single twice and then concatenated. If
            // the selected rooms disagree on block or entrance, Single gives "", so only rooms
            // with that field blank match.
            var selection = rooms.ToList();
            var currentBlock = Single(selection, UnitParameters.Block);
            var currentEntrance = Single(selection, UnitParameters.Entrance);
            // Grouping by element id keeps the first copy, so a room that is both selected and
            // matched appears once.
            rooms = selection.Concat(RegulationCollector.PlacedRooms(doc).Where(r =>
                        Same(UnitParameters.Text(r, UnitParameters.UnitNo), unitNo) && Same(UnitParameters.Text(r, UnitParameters.Block), currentBlock) && Same(UnitParameters.Text(r, UnitParameters.Entrance), currentEntrance)))
                    .GroupBy(r => r.Id.Value)
                    .Select(g => g.First());
        }
        var block = settings.Block.Trim();
        var entrance = settings.Entrance.Trim();
        var hasUnit = unitNo.Length > 0;
        // Common areas get an empty unit kind.
        var unitKind = hasUnit ? UnitKinds.LabelOf(settings.UnitKind) : "";
        // Matches either a label (culture, case-insensitive) or a key (ordinal, case-insensitive);
        // a blank or unknown AreaKind gives null.
        var chosenKind = profile.Kinds.FirstOrDefault(k =>
            string.Equals(k.Label, settings.AreaKind.Trim(), StringComparison.CurrentCultureIgnoreCase)
            || string.Equals(k.Key, settings.AreaKind.Trim(), StringComparison.OrdinalIgnoreCase));

        var changes = new List<Change>();
        // Ordered by level elevation, then level name; rooms without a level sort as elevation 0.
        foreach (var room in rooms.OrderBy(r => r.Level?.Elevation ?? 0).ThenBy(r => r.Level?.Name))
        {
            // Falls back to the element name when ROOM_NAME is missing or null.
            var name = room.get_Parameter(BuiltInParameter.ROOM_NAME)?.AsString() ?? room.Name;
            var current = UnitParameters.Text(room, UnitParameters.AreaKind);

            // Listede seçilen tür önceliklidir. Daire odalarına yalnızca eklenti ve
            // balkon önerileri yazılır; ortak alanda öneri yoksa mevcut tür kalır.
            var suggested = RoomClassifier.Suggest(name, profile);
            string areaLabel;
            // Priority is the kind chosen in the list, then the kind already written in whole-unit
            // mode, then a filtered suggestion. For a unit room whose suggestion is neither annex
            // nor balcony, the label is "". A common-area room with no suggestion keeps its
            // current kind.
            if (chosenKind is not null)
                areaLabel = chosenKind.Label;
            else if (settings.WholeUnit && current.Length > 0)
                areaLabel = current; // Tüm daire işleminde yazılı tür korunur.
            else if (hasUnit)
                areaLabel = suggested is { IsUnitAnnex: true } or { IsBalcony: true } ? suggested.Label : "";
            else
                areaLabel = suggested?.Label ?? current;

            // Negative input is clamped to 0; common areas always get 0.
            var bedrooms = hasUnit ? Math.Max(0, settings.Bedrooms) : 0;

            // Differs is an ordinal string comparison of the two summaries, so a block changing
            // from "a" to "A" counts as a change.
            var before = Describe(UnitParameters.Text(room, UnitParameters.UnitNo),
                                  UnitParameters.Text(room, UnitParameters.UnitKind), current,
                                  UnitParameters.Integer(room, UnitParameters.Bedrooms),
                                  UnitParameters.Text(room, UnitParameters.Block),
                                  UnitParameters.Text(room, UnitParameters.Entrance));
            var after = Describe(unitNo, unitKind, areaLabel, bedrooms, block, entrance);

            changes.Add(new Change(room, $"{RegulationCollector.RoomLabel(room)} ({room.Level?.Name})", before, after,
                                   unitNo, unitKind, areaLabel, bedrooms, block, entrance, before != after));
        }
        return changes;
    }

    /// <summary>
    /// Example: block "A", entrance "", unit "5", no kinds and 3 bedrooms give "A blok · BB 5 ·
    /// 3+1". A blank unit number gives "ortak alan", and 0 bedrooms adds nothing.
    /// </summary>
    private static string Describe(string unitNo, string unitKind, string areaKind, int bedrooms, string block, string entrance)
    {
        var parts = new List<string>();
        if (block.Length > 0)
            parts.Add(entrance.Length > 0 ? $"{block} blok {entrance} giriş" : $"{block} blok");
        else if (entrance.Length > 0)
            parts.Add($"{entrance} giriş");

        parts.Add(unitNo.Length > 0 ? $"BB {unitNo}" : "ortak alan");
        if (unitKind.Length > 0) parts.Add(unitKind);
        if (areaKind.Length > 0) parts.Add(areaKind);
        if (bedrooms > 0) parts.Add($"{bedrooms}+1");
        return string.Join(" · ", parts);
    }

    /// <summary>
    /// Turkish text is returned only for the Turkish language; every other language gets English.
    /// </summary>
    private static string L(ICommandContext context, string tr, string en) =>
        context.Language == Contracts.Localization.AppLanguage.Turkish ? tr : en;

    /// <summary>
    /// Holds the room, its display label, both summaries and the exact values Execute writes, so
    /// Execute does not recompute them from the settings.
    /// </summary>
    private sealed record Change(Room Room, string Label, string Before, string After, string UnitNo, string UnitKind,
                                 string AreaKind, int Bedrooms, string Block, string Entrance, bool Differs);
}
