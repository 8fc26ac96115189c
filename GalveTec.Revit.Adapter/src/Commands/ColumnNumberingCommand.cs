/*
 * Renumbers the Mark parameter of Revit column elements. Preview gathers the in-scope columns with
 * their positions and levels, hands them to the core planner, and turns the resulting plan into
 * preview rows and localized notes. Execute then writes each assignment's new mark onto the
 * element stored under the assignment key. The plan and the key-to-element map are kept in
 * instance fields between the two calls. If Execute runs without a stored plan, it rebuilds the
 * plan first, and that rebuild also refills the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalveTec.Contracts.Commands;
using GalveTec.Core.ColumnNumbering;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace GalveTec.Revit.Adapter.Commands;

/// <summary>
/// Numbers every column floor by floor (see <see cref="ColumnNumberingPlanner"/>),
/// writing the Revit "Mark" as <c>SB001</c> / <c>SZ001</c> / <c>S1001</c>.
/// The plan (with its skip/unchanged lists) is computed at preview time so ✓ Uygula writes
/// exactly what was shown.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed partial class ColumnNumberingCommand : GalveTecExternalCommand
{
    // Plan computed during Preview and handed to Execute. The pipeline runs Preview (modal) then
    // Execute on the same command instance, so one outstanding plan is enough; the element map is
    // kept alongside so Execute never re-collects (and so the written marks match the preview).
    private ColumnNumberingPlan? _plan;
    /// <summary>
    /// Keyed by the element id as a decimal string, the same key passed to the planner in each
    /// ColumnInput. It is replaced wholesale by every BuildPlan call.
    /// </summary>
    private Dictionary<string, Element>? _columnsByKey;

    public override string Id => "galvetec.column-numbering";
    public override Contracts.Localization.LocalizedText DisplayName => new("Kolon Numaralama", "Column Numbering");
    public override Contracts.Localization.LocalizedText Description => new(
        "Kolonları kat kat konumlarına göre sıralayıp SB001 / SZ001 / S1001 biçiminde numaralandırır.",
        "Numbers columns floor by floor in positional order as SB001 / SZ001 / S1001.");
    public override string TabKey => "galvetec.mimari";
    public override string PanelKey => "mimari.etiketler";
    public override string IconKey => "column_numbering";
    public override Type? SettingsType => typeof(ColumnNumberingSettings);
    public override CommandAvailability Availability => new(
        RequiresActiveDocument: true,
        RequiresSelection: false,
        AllowedViews: ViewKind.Any,
        ModifiesDocument: true,
        SuppressRevitWarnings: true);

    public override PreviewResult Preview(ICommandContext context, object? settings)
    {
        var rev = (IRevitCommandContext)context;
        // Settings is assumed to be a non-null ColumnNumberingSettings, since SettingsType
        // declares that type.
        var opt = (ColumnNumberingSettings)settings!;

        var notes = new List<string>();
        // BuildPlan may already have added a skipped-column warning to notes, so that warning
        // comes before the plan-derived notes below.
        _plan = BuildPlan(rev, opt, notes);

        var rows = _plan.Assignments
            .Select(a => new PreviewRow(a.LevelName, a.CurrentMark.Length > 0 ? a.CurrentMark : "—", a.NewMark))
            .ToList();

        if (_plan.RuleErrors.Count > 0)
            notes.Add(L(context,
                "Anlaşılamayan kural satırları yok sayıldı: " + string.Join(" • ", _plan.RuleErrors),
                "Unparsable rule lines were ignored: " + string.Join(" • ", _plan.RuleErrors)));

        if (_plan.SkippedLevels.Count > 0)
            notes.Add(L(context,
                "Kat kodu çözülemeyen seviyeler atlandı: " + string.Join(", ", _plan.SkippedLevels) + ". Kural tablosuna bir satır ekleyin.",
                "Levels without a resolvable floor code were skipped: " + string.Join(", ", _plan.SkippedLevels) + ". Add a line to the rule table."));

        if (_plan.UnchangedColumns.Count > 0)
            notes.Add(L(context,
                $"{_plan.UnchangedColumns.Count} kolon zaten doğru numaralı.",
                $"{_plan.UnchangedColumns.Count} columns already have the correct mark."));

        if (_plan.PreservedColumns.Count > 0)
            notes.Add(L(context,
                "Dolu numaralar korunuyor: " + string.Join(", ", _plan.PreservedColumns),
                "Existing marks kept: " + string.Join(", ", _plan.PreservedColumns)));

        if (rows.Count == 0)
            notes.Add(L(context, "Kapsamda numaralandırılacak kolon bulunamadı.", "No columns to number in scope."));

        // Notes are passed as null rather than as an empty list when there is nothing to report.
        return new PreviewResult(DisplayName, rows, notes.Count > 0 ? notes : null);
    }

    public override ExecutionResult Execute(ICommandContext context, object? settings)
    {
        var rev = (IRevitCommandContext)context;
        // The fallback BuildPlan also resets _columnsByKey, so the map read on the next line is
        // always filled when a plan exists. Its warnings go into a throwaway list and are not
        // reported.
        var plan = _plan ?? BuildPlan(rev, (ColumnNumberingSettings)settings!, new List<string>());
        // Clears the stored plan so a later Execute does not reuse a plan from an earlier preview.
        _plan = null;
        var columnsByKey = _columnsByKey!;

        var writeFailures = new List<string>();
        foreach (var assignment in plan.Assignments)
        {
            // The indexer expects every assignment key to have been registered by BuildPlan; a key
            // that is missing from the map would throw.
            var markParam = columnsByKey[assignment.Key].get_Parameter(BuiltInParameter.ALL_MODEL_MARK);
            // Read-only or missing Mark parameters do not stop the loop. They are collected so a
            // single failure message can list every affected level and new mark.
            if (markParam is null || markParam.IsReadOnly)
                writeFailures.Add($"{assignment.LevelName} / {assignment.NewMark}");
            else
                markParam.Set(assignment.NewMark);
        }

        if (writeFailures.Count > 0)
            return ExecutionResult.Fail(new Contracts.Localization.LocalizedText(
                "İşaret parametresi yazılamadı (salt okunur/eksik): " + string.Join(", ", writeFailures) +
                ". Hiçbir değişiklik yapılmadı.",
                "Mark parameter could not be written (read-only/missing): " + string.Join(", ", writeFailures) +
                ". No changes were made."));

        // The detail lines mirror the preview rows, for example "Kat 1: — → SB001" for a column
        // that had no mark.
        return ExecutionResult.Ok(
            new Contracts.Localization.LocalizedText(
                $"{plan.Assignments.Count} kolon numaralandı; {plan.UnchangedColumns.Count} kolon zaten doğruydu" +
                (plan.SkippedLevels.Count > 0 ? $", {plan.SkippedLevels.Count} seviye atlandı." : "."),
                $"{plan.Assignments.Count} columns numbered; {plan.UnchangedColumns.Count} already correct" +
                (plan.SkippedLevels.Count > 0 ? $", {plan.SkippedLevels.Count} levels skipped." : ".")),
            plan.Assignments.Select(a => $"{a.LevelName}: {(a.CurrentMark.Length > 0 ? a.CurrentMark : "—")} → {a.NewMark}").ToList(),
            plan.UnchangedColumns.ToList());
    }

    /// <summary>
    /// Collects columns in scope (all columns of the chosen categories, or the selected
    /// elements), reads each column's point location and level, and lets the core produce the plan.
    /// </summary>
    private ColumnNumberingPlan BuildPlan(IRevitCommandContext context, ColumnNumberingSettings settings, List<string> warnings)
    {
        var document = context.Document!;
        _columnsByKey = new Dictionary<string, Element>();
        var inputs = new List<ColumnInput>();
        int skippedUnreadable = 0;

        // In selection mode the raw selected ids are used, so non-column elements and ids that no
        // longer resolve still have to pass the checks in the loop.
        var columnsInScope = settings.OnlySelected
            ? context.UiDocument!.Selection.GetElementIds().Select(document.GetElement)
            : CategoriesOf(settings).SelectMany(category =>
                new FilteredElementCollector(document).OfCategory(category).WhereElementIsNotElementType().ToElements());

        // BuiltInCategory values are compared as longs against Category.Id.Value. This lets
        // selected elements outside the chosen categories be dropped as well.
        var scopeCategories = CategoriesOf(settings).Select(c => (long)c).ToHashSet();
        foreach (var element in columnsInScope)
        {
            // GetElement can return null for a stale selection id, and some elements have no
            // category.
            if (element is null || element.Category is null || !scopeCategories.Contains(element.Category.Id.Value))
                continue;

            // Only columns placed by a single point are numbered. Any other kind of location is
            // counted as unreadable.
            var point = (element.Location as LocationPoint)?.Point;
            if (point is null)
            {
                skippedUnreadable++;
                continue;
            }

            // A column without a resolvable level is also counted as unreadable rather than being
            // given a guessed floor.
            var level = ResolveLevel(document, element);
            if (level is null)
            {
                skippedUnreadable++;
                continue;
            }

            var key = element.Id.Value.ToString();
            // Assigning by indexer means a repeated element id keeps only the last element instead
            // of throwing.
            _columnsByKey[key] = element;
            inputs.Add(new ColumnInput(
                key,
                element.get_Parameter(BuiltInParameter.ALL_MODEL_MARK)?.AsString() ?? "",
                UnitConversion.ToPoint2DMm(point),
                level.Name,
                UnitConversion.FeetToMm(level.Elevation)));
        }

        // One combined count covers both skip reasons, so for example three point-less columns and
        // one level-less column report "4 columns skipped".
        if (skippedUnreadable > 0)
            warnings.Add(L(context,
                $"{skippedUnreadable} kolon atlandı (konum ya da seviye okunamadı).",
                $"{skippedUnreadable} columns skipped (no readable location or level)."));

        return ColumnNumberingPlanner.Plan(inputs, settings);
    }

    private static IEnumerable<BuiltInCategory> CategoriesOf(ColumnNumberingSettings settings)
    {
        // Both yields the two categories in order, structural first. A value that matches neither
        // branch yields nothing, which leaves the scope empty.
        if (settings.Category is ColumnCategoryFilter.StructuralColumns or ColumnCategoryFilter.Both)
            yield return BuiltInCategory.OST_StructuralColumns;
        if (settings.Category is ColumnCategoryFilter.Architectural or ColumnCategoryFilter.Both)
            yield return BuiltInCategory.OST_Columns;
    }

    /// <summary>
    /// Any language other than English falls back to the Turkish text.
    /// </summary>
    private static string L(ICommandContext context, string tr, string en) =>
        context.Language == Contracts.Localization.AppLanguage.English ? en : tr;
}
