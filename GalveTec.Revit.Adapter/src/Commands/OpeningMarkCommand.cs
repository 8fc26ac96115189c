/*
 * Writes door and window Type Marks computed by OpeningMarkPlanner in two phases that share
 * instance state. Preview collects the types of placed openings, builds a plan, caches it in _plan
 * and turns it into rows and notes. Execute takes that cached plan, or builds one if Preview was
 * skipped, and clears it. It then writes each assignment's new mark through _typesByKey, which
 * maps the planner's string keys back to Revit types. BuildPlan fills both the planner inputs and
 * that map, reading sizes through SelectedCategories and ReadLengthMm. Any unwritable Type Mark
 * turns the whole run into a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Core.OpeningMarks;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Revit.Adapter.Commands;

/// <summary>
/// <c>Kapı/Pencere Pozları</c> ribbon button: generates pozlar (e.g. <c>90/210</c>) from the
/// door and/or window type sizes and writes them into the types' Revit <c>Tip İşareti</c>
/// parameter, so schedules and legends that read Type Mark pick them up without any extra
/// documentation work. Existing marks are preserved unless overwriting is asked for.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class OpeningMarkCommand : GalveTecExternalCommand
{
    /// <summary>
    /// Holds the plan built by the last Preview; the next Execute consumes and clears it.
    /// </summary>
    private OpeningMarkPlan? _plan;
    /// <summary>
    /// Rebuilt on every BuildPlan call. Its keys are element id values as strings, matching the Key
    /// each OpeningTypeInput carries to the planner.
    /// </summary>
    private Dictionary<string, ElementType>? _typesByKey;

    /// <inheritdoc />
    public override string Id => "galvetec.opening-marks";

    /// <inheritdoc />
    public override LocalizedText DisplayName => new("Kapı/Pencere Pozları", "Door/Window Marks");

    /// <inheritdoc />
    public override LocalizedText Description => new(
        "Kapı ve pencere tiplerinin ölçülerinden poz (örn. 90/210) üretip Tip İşareti'ne yazar.",
        "Builds marks like 90/210 from door/window type sizes and writes them to Type Mark.");

    /// <inheritdoc />
    public override string TabKey => "galvetec.mimari";

    /// <inheritdoc />
    public override string PanelKey => "mimari.etiketler";

    /// <inheritdoc />
    public override string IconKey => "mark";

    /// <inheritdoc />
    public override Type SettingsType => typeof(OpeningMarkSettings);

    /// <inheritdoc />
    public override CommandAvailability Availability => new(true, false, ViewKind.Any, true, true);

    /// <inheritdoc />
    public override PreviewResult? Preview(ICommandContext context, object settings)
    {
        var revit = (IRevitCommandContext)context;
        // Execute reuses this plan, so the marks it writes are the ones shown here.
        _plan = BuildPlan(revit, (OpeningMarkSettings)settings);

        // Rows list assignments first, with their current and new marks. Unchanged and preserved
        // types follow, with empty mark columns and a status label.
        var rows = _plan.Assignments.Select(a => new PreviewRow(
                a.TypeName,
                a.CurrentMark,
                a.NewMark))
            .Concat(_plan.UnchangedTypes.Select(t => new PreviewRow(t, "", "",
                L(context, "değişmiyor", "unchanged"))))
            .Concat(_plan.PreservedTypes.Select(t => new PreviewRow(t, "", "",
                L(context, "dolu poz korunuyor", "existing mark kept"))))
            .ToList();

        var notes = new List<string>();
        if (_plan.MissingDimensionTypes.Count > 0)
        {
            notes.Add(L(context,
                "Ölçüsü okunamayan tipler atlandı: " + string.Join(", ", _plan.MissingDimensionTypes),
                "Types without readable dimensions were skipped: " +
                    string.Join(", ", _plan.MissingDimensionTypes)));
        }
        // Missing-dimension types never become rows, so when every found type lacks sizes both
        // notes appear.
        if (rows.Count == 0)
        {
            notes.Add(L(context,
                "Projede seçilen kategoride yerleştirilmiş kapı/pencere bulunamadı.",
                "No placed doors/windows of the chosen category were found in the project."));
        }

        // Notes is null rather than an empty list when there is nothing to report.
        return new PreviewResult(DisplayName, rows, notes.Count > 0 ? notes : null);
    }

    /// <inheritdoc />
    public override ExecutionResult Execute(ICommandContext context, object settings)
    {
        var revit = (IRevitCommandContext)context;
        // Without a prior Preview the plan is built here, which also fills _typesByKey for the
        // loop below.
        OpeningMarkPlan plan = _plan ?? BuildPlan(revit, (OpeningMarkSettings)settings);
        // Clearing the cache means a later run rebuilds the plan from the current document instead
        // of reusing this one.
        _plan = null;

        // Not null here, because BuildPlan has run either in Preview or on the line above. A plan
        // cached from Preview is paired with the map built by that same call.
        Dictionary<string, ElementType> typesByKey = _typesByKey!;
        var failed = new List<string>();

        foreach (OpeningMarkAssignment assignment in plan.Assignments)
        {
            // Every assignment key must be one that BuildPlan registered; an unknown key throws
            // KeyNotFoundException.
            ElementType elementType = typesByKey[assignment.Key];
            Parameter? parameter = elementType.get_Parameter(
                BuiltInParameter.ALL_MODEL_TYPE_MARK);

            // The loop continues past a failure so the message can name every type that could not
            // be written.
            if (parameter is null || parameter.IsReadOnly)
            {
                failed.Add(assignment.TypeName);
                continue;
            }

            parameter.Set(assignment.NewMark);
        }

        if (failed.Count > 0)
        {
            // A partial write would leave a mix of old and new Type Marks across the types,
            // which is worse than no change at all for something schedules are built on.
            // The whole transaction already rolled back if we return failure; say so plainly.
            return ExecutionResult.Fail(new LocalizedText(
                "Tip İşareti yazılamadı (salt okunur/eksik): " + string.Join(", ", failed) +
                    ". Hiçbir değişiklik yapılmadı.",
                "Type Mark could not be written (read-only/missing): " +
                    string.Join(", ", failed) + ". No changes were made."));
        }

        // The second list pairs each type with its old and new mark, showing an em dash when the
        // old mark is empty, for example "Door: F - T: — → 90/210". The third list holds the
        // unchanged types.
        return ExecutionResult.Ok(
            new LocalizedText(
                $"{plan.Assignments.Count} tipe poz yazıldı; {plan.UnchangedTypes.Count} tip " +
                    "zaten doğruydu" +
                    (plan.PreservedTypes.Count > 0
                        ? $", {plan.PreservedTypes.Count} dolu poz korundu."
                        : "."),
                $"{plan.Assignments.Count} types marked; {plan.UnchangedTypes.Count} already " +
                    "correct" +
                    (plan.PreservedTypes.Count > 0
                        ? $", {plan.PreservedTypes.Count} existing marks kept."
                        : ".")),
            plan.Assignments.Select(a =>
                $"{a.TypeName}: {(a.CurrentMark.Length > 0 ? a.CurrentMark : "—")} → {a.NewMark}")
                .ToList(),
            plan.UnchangedTypes.ToList());
    }

    /// <summary>
    /// Collects the opening types in the document, reads their dimensions through the
    /// language-independent built-in parameters, and asks the core planner for a plan.
    /// </summary>
    private OpeningMarkPlan BuildPlan(
        IRevitCommandContext context,
        OpeningMarkSettings settings)
    {
        Document document = context.Document;
        // Replacing the map here drops types from earlier runs, so it always matches the plan
        // being built.
        _typesByKey = new Dictionary<string, ElementType>();
        var types = new List<OpeningTypeInput>();

        foreach (var (category, widthParam, heightParam, trLabel, enLabel) in SelectedCategories(settings))
        {
            // Collecting instances rather than types limits the plan to types with at least one
            // placed door or window. Distinct keeps each type only once per category.
            ICollection<ElementId> typeIds = new FilteredElementCollector(document)
                .OfCategory(category)
                .WhereElementIsNotElementType()
                .Select(instance => instance.GetTypeId())
                .Where(id => id != ElementId.InvalidElementId)
                .Distinct()
                .ToList();

            foreach (ElementId typeId in typeIds)
            {
                // An id that does not resolve to an ElementType is skipped and never reaches the
                // planner.
                if (document.GetElement(typeId) is not ElementType elementType)
                {
                    continue;
                }

                // Element ids are unique within a document, so the numeric value serves as the
                // planner key.
                string key = typeId.Value.ToString();
                _typesByKey[key] = elementType;

                // Width and height fall back from the category's own parameter to the generic one.
                // CurrentMark is empty when the Type Mark parameter is missing or has no string
                // value.
                types.Add(new OpeningTypeInput(
                    Key: key,
                    TypeName: L(context, trLabel, enLabel) + ": " + elementType.FamilyName + " - " +
                        elementType.Name,
                    CurrentMark: elementType.get_Parameter(
                        BuiltInParameter.ALL_MODEL_TYPE_MARK)?.AsString() ?? "",
                    WidthMm: ReadLengthMm(elementType,
                        widthParam, BuiltInParameter.GENERIC_WIDTH),
                    HeightMm: ReadLengthMm(elementType,
                        heightParam, BuiltInParameter.GENERIC_HEIGHT)));
            }
        }

        return OpeningMarkPlanner.Plan(types, settings);
    }

    // Door vs window is decided by the element's Revit category, which is language
    // independent — layer names never decide this.
    private static IEnumerable<(
        BuiltInCategory Category,
        BuiltInParameter WidthParameter,
        BuiltInParameter HeightParameter,
        string TurkishLabel,
        string EnglishLabel)> SelectedCategories(OpeningMarkSettings settings)
    {
        // When Both is selected, doors are yielded before windows, so door types are collected
        // first.
        if (settings.Category is OpeningCategoryFilter.Doors or OpeningCategoryFilter.Both)
        {
            yield return (
                BuiltInCategory.OST_Doors,
                // Door types always carry these two properties; window types do too.
                BuiltInParameter.DOOR_WIDTH,
                BuiltInParameter.DOOR_HEIGHT,
                "Kapı",
                "Door");
        }

        if (settings.Category is OpeningCategoryFilter.Windows or OpeningCategoryFilter.Both)
        {
            yield return (
                BuiltInCategory.OST_Windows,
                BuiltInParameter.WINDOW_WIDTH,
                BuiltInParameter.WINDOW_HEIGHT,
                "Pencere",
                "Window");
        }
    }

    // The first given length parameter that actually has a positive value wins.
    private static double? ReadLengthMm(ElementType elementType, params BuiltInParameter[] parameters)
    {
        foreach (BuiltInParameter parameter in parameters)
        {
            Parameter? p = elementType.get_Parameter(parameter);
            // Parameters are tried in the given order. Only Double-stored parameters that have a
            // value are read. AsDouble returns Revit's internal feet, which are converted here to
            // millimetres, so 2.9528 ft becomes about 900 mm.
            if (p is not null && p.StorageType == StorageType.Double && p.HasValue)
            {
                double mm = UnitConversion.FeetToMm(p.AsDouble());
                // A zero or negative length moves on to the next parameter. If none is positive
                // the result is null, and the planner gets no size for that side.
                if (mm > 0)
                {
                    return mm;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Every language other than Turkish gets the English text.
    /// </summary>
    private static string L(ICommandContext context, string tr, string en) =>
        context.Language != AppLanguage.Turkish ? en : tr;
}
