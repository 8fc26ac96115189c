/*
 * Creates or upgrades a room schedule that lists independent units, keyed by its Turkish or
 * English name. Ensure looks the schedule up by either name. A hit goes through Migrate and is
 * returned with Created false. A miss builds a new schedule from the Columns list, using SharedId
 * and FieldFor to turn each column's parameter into a schedulable field. Shared parameters are
 * found by GUID, so any that the project has not loaded come back as InvalidElementId, and their
 * columns, filters and sorts drop out. Both paths change the document, so they need an open Revit
 * transaction.
 */
using Autodesk.Revit.DB;

using GalveTec.Contracts.Localization;

namespace GalveTec.Revit.Adapter.Services;

public static class UnitSchedule
{
    public const string NameTr = "WF Bağımsız Bölüm Listesi";
    public const string NameEn = "WF Unit List";

    public static (ViewSchedule Schedule, bool Created) Ensure(Document document, AppLanguage language)
    {
        // Either name matches, so a list made in the other language is reused as it stands and is
        // not renamed; on that path the language only sets the headings of columns that Migrate
        // adds.
        var existing = new FilteredElementCollector(document)
            .OfClass(typeof(ViewSchedule))
            .Cast<ViewSchedule>()
            .FirstOrDefault(v => v.Name == NameTr || v.Name == NameEn);
        if (existing is not null)
        {
            Migrate(document, existing, language);
            return (existing, false);
        }

        var schedule = ViewSchedule.CreateSchedule(document, new ElementId(BuiltInCategory.OST_Rooms));
        schedule.Name = language == AppLanguage.Turkish ? NameTr : NameEn;
        var def = schedule.Definition;
        var fieldable = def.GetSchedulableFields();
        // Keyed by parameter id so the filters and sorts below can find their fields;
        // InvalidElementId never becomes a key, because FieldFor returns null for it.
        var added = new Dictionary<ElementId, ScheduleField>();
        foreach (var column in Columns(document))
        {
            // A column whose shared parameter is not loaded finds no field and is skipped.
            if (FieldFor(fieldable, column.ParameterId) is not { } sf)
            {
                continue; // a shared parameter can be absent; skip that column
            }

            var field = def.AddField(sf);
            field.ColumnHeading = column.Heading.Get(language);
            field.IsHidden = column.Hidden;
            if (column.Totals)
            {
                field.DisplayType = ScheduleFieldDisplayType.Totals;
            }

            field.HorizontalAlignment = column.Center
                ? ScheduleHorizontalAlignment.Center
                : ScheduleHorizontalAlignment.Left;
            added[column.ParameterId] = field;
        }

        // When the unit number parameter is not loaded, SharedId yields InvalidElementId and the
        // lookup fails; unitField then stays null, which also skips the second sort below.
        if (added.TryGetValue(SharedId(document, UnitParameters.UnitNo), out var unitField))
        {
            // list only real independent-unit rows (no null/empty rows).
            def.AddFilter(new ScheduleFilter(unitField.FieldId, ScheduleFilterType.HasValue));
        }

        if (added.TryGetValue(SharedId(document, UnitParameters.AreaKind), out var kindField))
        {
            // skip rows that carry an area kind.
            def.AddFilter(new ScheduleFilter(kindField.FieldId, ScheduleFilterType.HasNoValue));
        }

        // Rows sort first by the hidden order column and then by unit number, so the order
        // parameter decides display order and unit number breaks ties.
        if (added.TryGetValue(SharedId(document, UnitParameters.Order), out var orderField))
        {
            def.AddSortGroupField(new ScheduleSortGroupField(orderField.FieldId, ScheduleSortOrder.Ascending));
        }

        if (unitField is not null)
        {
            def.AddSortGroupField(new ScheduleSortGroupField(unitField.FieldId, ScheduleSortOrder.Ascending));
        }

        // Not itemized, so rooms that share both sort values collapse into one row; net area, the
        // only Totals column, is summed for that row.
        def.IsItemized = false;
        def.ShowGrandTotal = true;
        def.ShowGrandTotalTitle = true;
        def.ShowGrandTotalCount = true;
        // The title, like the headings, is fixed in the language chosen at creation.
        def.GrandTotalTitle = language == AppLanguage.Turkish ? "TOPLAM" : "TOTAL";
        return (schedule, true);
    }

    /// <summary>
    /// Upgrades an existing list in place. When the entrance result column is missing, the block
    /// and entrance result columns are added; each takes the slot of its location column, which is
    /// removed, or is placed near the top when that column is absent.
    /// </summary>
    private static void Migrate(Document document, ViewSchedule schedule, AppLanguage language)
    {
        var def = schedule.Definition;
        var order = def.GetFieldOrder().ToList();
        // Maps each field's parameter id to its field id so a location column can be found by the
        // shared parameter it shows.
        var existingIds = order.ToDictionary(id => def.GetField(id).ParameterId, id => id);
        var blockResult = SharedId(document, UnitParameters.BlockResult);
        var entranceResult = SharedId(document, UnitParameters.EntranceResult);

        // A present entrance result column marks a list that was already upgraded; a missing block
        // result parameter ends the method before any change is made.
        if (blockResult == ElementId.InvalidElementId || existingIds.ContainsKey(entranceResult))
        {
            return; // non-building projects, or the list was already upgraded
        }

        var fieldable = def.GetSchedulableFields();
        // Each entry pairs a location column with the result column that replaces it, using the
        // same headings Columns gives those result columns.
        var mirrors = new[]
        {
            (LocId: SharedId(document, UnitParameters.Block), ResultId: blockResult,
                Text: new LocalizedText("BLOK NO", "BLOCK")),
            (LocId: SharedId(document, UnitParameters.Entrance), ResultId: entranceResult,
                Text: new LocalizedText("GİRİŞ", "ENTRANCE"))
        };
        foreach (var m in mirrors)
        {
            if (FieldFor(fieldable, m.ResultId) is not { } sf)
            {
                continue;
            }

            var field = def.AddField(sf);
            field.ColumnHeading = m.Text.Get(language);
            field.HorizontalAlignment = ScheduleHorizontalAlignment.Center;
            order.Remove(field.FieldId); // the new field is placed below
            if (existingIds.TryGetValue(m.LocId, out var locId))
            {
                // Writing into the location column's slot keeps its position: for example, [Order,
                // Block, Entrance, UnitNo] becomes [Order, BlockResult, EntranceResult, UnitNo].
                order[order.IndexOf(locId)] = field.FieldId; // take the location's slot
                def.RemoveField(locId); // the result column replaces the location column
            }
            else
            {
                // Index 1 puts the column after the first one, or at index 0 when the list is
                // empty; with [Order, UnitNo] and neither location column present, the loop gives
                // [Order, EntranceResult, BlockResult, UnitNo].
                order.Insert(Math.Min(1, order.Count), field.FieldId); // no location column: near the top
            }
        }

        // The edited list, without the removed ids and with the new ones, is applied in a single
        // call.
        def.SetFieldOrder(order);
    }

    /// <summary>
    /// Yields columns in display order; the built-in level and area ids are never InvalidElementId,
    /// while any SharedId may be, and Ensure then skips that column.
    /// </summary>
    private static IEnumerable<Column> Columns(Document document)
    {
        yield return new Column(SharedId(document, UnitParameters.Order),
            new LocalizedText("SIRA", "ORDER"), Hidden: true);
        yield return new Column(SharedId(document, UnitParameters.BlockResult),
            new LocalizedText("BLOK NO", "BLOCK"), Center: true);
        yield return new Column(SharedId(document, UnitParameters.EntranceResult),
            new LocalizedText("GİRİŞ", "ENTRANCE"), Center: true);
        yield return new Column(SharedId(document, UnitParameters.UnitNo),
            new LocalizedText("BAĞIMSIZ BÖLÜM NO", "UNIT NO"), Center: true);
        yield return new Column(new ElementId(BuiltInParameter.ROOM_LEVEL_ID),
            new LocalizedText("KATI", "FLOOR"), Center: true);
        yield return new Column(SharedId(document, UnitParameters.UnitKind),
            new LocalizedText("NİTELİĞİ", "USE"), Center: true);
        yield return new Column(SharedId(document, UnitParameters.RoomLabel),
            new LocalizedText("ODA SAYISI", "ROOMS"), Center: true);
        yield return new Column(SharedId(document, UnitParameters.AnnexLabel),
            new LocalizedText("EKLENTİSİ", "ANNEX"), Center: true);
        yield return new Column(SharedId(document, UnitParameters.LandShare),
            new LocalizedText("ARSA PAYI", "LAND SHARE"), Center: true);
        yield return new Column(new ElementId(BuiltInParameter.ROOM_AREA),
            new LocalizedText("BAĞIMSIZ BÖLÜM NET ALANI", "UNIT NET AREA"), Totals: true, Center: true);
        yield return new Column(SharedId(document, UnitParameters.GrossArea),
            new LocalizedText("BAĞIMSIZ BÖLÜM BRÜT ALANI", "UNIT GROSS AREA"), Center: true);
        yield return new Column(SharedId(document, UnitParameters.AnnexNetArea),
            new LocalizedText("EKLENTİ NET ALANI", "ANNEX NET AREA"), Center: true);
        yield return new Column(SharedId(document, UnitParameters.AnnexGrossArea),
            new LocalizedText("EKLENTİ BRÜT ALANI", "ANNEX GROSS AREA"), Center: true);
        yield return new Column(SharedId(document, UnitParameters.TotalGrossArea),
            new LocalizedText("TOPLAM BRÜT ALANI", "TOTAL GROSS AREA"), Center: true);
        yield return new Column(SharedId(document, UnitParameters.CommonShare),
            new LocalizedText("ORTAK ALAN", "COMMON SHARE"), Center: true);
        yield return new Column(SharedId(document, UnitParameters.GeneralGrossArea),
            new LocalizedText("GENEL BRÜT ALANI", "OVERALL GROSS AREA"), Center: true);
        yield return new Column(SharedId(document, UnitParameters.Owner),
            new LocalizedText("MALİKİ", "OWNER"), Center: false);
    }

    /// <summary>
    /// The schedulable field of a parameter. InvalidElementId, the id of a shared parameter that is
    /// not loaded, finds none, since the Count field carries that id as well.
    /// </summary>
    private static SchedulableField? FieldFor(IList<SchedulableField> fieldable, ElementId parameterId)
        => parameterId == ElementId.InvalidElementId ? null : fieldable.FirstOrDefault(f => f.ParameterId == parameterId);

    /// <summary>
    /// Looks the shared parameter up by its GUID in this document and falls back to
    /// InvalidElementId when it is not there.
    /// </summary>
    private static ElementId SharedId(Document document, ParcelParameter parameter)
        => SharedParameterElement.Lookup(document, parameter.Guid)?.Id ?? ElementId.InvalidElementId;

    /// <summary>
    /// Columns are centred unless set otherwise; only the owner column turns centring off.
    /// </summary>
    private sealed record Column(ElementId ParameterId, LocalizedText Heading,
        bool Totals = false, bool Hidden = false, bool Center = true);
}
