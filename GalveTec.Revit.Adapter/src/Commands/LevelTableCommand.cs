/*
 * Reads the project's levels into an editable table when the command opens, lists the changes the
 * table implies, and applies them to the Revit document. PrepareSettings must run before Execute,
 * because it fills the shared _levelsByKey map that every write step uses to turn a row key into a
 * level. Without that map Execute falls back to an empty one, and only additions can take effect.
 * Execute works in a fixed order: release constraints if asked, delete, write elevations in
 * regenerating passes, rename, create, restore constraints, then read elevations back. Failures at
 * each step are collected as messages and do not stop the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Core.Levels;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;
using ApplicationException = Autodesk.Revit.Exceptions.ApplicationException;

namespace GalveTec.Revit.Adapter.Commands;

/// <summary>
/// Every level of the project in one table. Levels can be renamed, given a new elevation, added and deleted.
///
/// <para><see cref="PrepareSettings"/> reads the project's levels into the table, <see cref="Preview"/> lists
/// the planned changes, and <see cref="Execute"/> recomputes the same plan from the same rows and writes it.</para>
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class LevelTableCommand : GalveTecExternalCommand
{
    public override string Id => "galvetec.levels";

    public override LocalizedText DisplayName => new("Katlar", "Levels");

    public override LocalizedText Description => new(
        "Projedeki bütün kotları tek tabloda gösterir; kat adı, kot ve kat yüksekliği buradan düzenlenir.",
        "Shows every level of the project in one table; level name, elevation and storey height are edited here.");

    public override string TabKey => "galvetec.mimari";

    public override string PanelKey => "mimari.aks-kat";

    public override string IconKey => "levels";

    /// <summary>
    /// The settings object passed to PrepareSettings, Preview and Execute is cast straight to this
    /// type, so this type must match those casts.
    /// </summary>
    public override Type SettingsType => typeof(LevelTableSettings);

    public override string EditorKey => "level-table";

    /// <summary>
    /// One read of the project: the editor shows exactly the levels a later write resolves keys against, and
    /// elements-per-level runs only here, when the table opens.
    /// </summary>
    public override void PrepareSettings(ICommandContext context, object settings)
    {
        // The context is cast to the Revit-specific interface without a check, so this command
        // only runs under a Revit context.
        Document document = ((IRevitCommandContext)context).Document;
        // A fresh map replaces any earlier one each time the table opens, so keys from a previous
        // opening cannot resolve here.
        _levelsByKey = new Dictionary<string, Level>();

        var snapshots = new List<LevelSnapshot>();
        // Levels come ordered from highest to lowest elevation, so the snapshots and the table
        // rows built from them start at the top level.
        foreach (Level level in Levels(document))
        {
            // The key is the element id as text. The write and read-back loops skip rows whose key
            // is empty, so every existing level must get a non-empty key here.
            string key = level.Id.Value.ToString();
            _levelsByKey[key] = level;
            // The elevation is stored in millimetres, and the element count is taken only now.
            // Preview's deletion warnings use this count, not a fresh one.
            snapshots.Add(new LevelSnapshot(
                key,
                level.Name,
                UnitConversion.FeetToMm(level.Elevation),
                CountElementsOn(document, level)));
        }

        ((LevelTableSettings)settings).Table = LevelTable.FromSnapshots(snapshots);
    }

    public override PreviewResult Preview(ICommandContext context, object settings)
    {
        var tableSettings = (LevelTableSettings)settings;
        // Execute derives its plan from the same table the same way, so what is previewed matches
        // what is written as long as the rows are not edited in between.
        LevelTablePlan plan = tableSettings.Table.Plan();
        // tr only chooses the language of the constraint descriptions. In the rows built next, an
        // addition shows "—" as its old elevation, and a deletion shows the deleted marker in the
        // new-elevation column.
        bool tr = context.Language == AppLanguage.Turkish;

        // Changes first, then additions, then deletions.
        var rows = plan.Changes
            .Select(change => new PreviewRow(
                change.OldName,
                LevelTable.Metre(change.OldElevationMm),
                LevelTable.Metre(change.NewElevationMm),
                change.NameChanged ? "→ " + change.NewName : string.Empty))
            .Concat(plan.Additions.Select(addition => new PreviewRow(
                addition.Name,
                "—",
                LevelTable.Metre(addition.ElevationMm),
                L(context, "yeni kat", "new level"))))
            .Concat(plan.Deletions.Select(deletion => new PreviewRow(
                deletion.Name,
                LevelTable.Metre(deletion.ElevationMm),
                L(context, "SİLİNECEK", "DELETED"),
                deletion.ElementCount > 0
                    ? L(context, $"{deletion.ElementCount} eleman da silinir", $"{deletion.ElementCount} elements go with it")
                    : string.Empty)))
            .ToList();

        var notes = new List<string>();
        // No rows means the plan has no changes, additions or deletions.
        if (rows.Count == 0)
        {
            notes.Add(L(context, "Tabloda değişen bir şey yok.", "Nothing changed in the table."));
        }

        // The total is summed from the counts captured when the table opened. For example, two
        // deleted levels with 12 and 0 elements give "2 levels" and "12 in total".
        if (plan.Deletions.Count > 0)
        {
            notes.Add(
                L(context, $"DİKKAT — {plan.Deletions.Count} kat silinecek. Revit bir kat silinince ona bağlı elemanları ",
                    $"WARNING — {plan.Deletions.Count} levels will be deleted. Revit also deletes the elements hosted ") +
                L(context, $"(toplam {plan.Deletions.Sum(d => d.ElementCount)}) ve o katın plan görünümlerini de siler. " +
                    "Elemanları korumak istiyorsanız önce başka bir kata taşıyın.",
                    $"on a deleted level ({plan.Deletions.Sum(d => d.ElementCount)} in total) and its plan views. " +
                    "Move the elements to another level first if you want to keep them."));
        }

        // The constraint notes appear only when some elevation changes, which is the same
        // condition under which Execute releases constraints.
        if (plan.Changes.Any(c => c.ElevationChanged))
        {
            notes.Add(L(context,
                "Kot değişen katlara bağlı elemanlar (duvar, döşeme, kolon) katla birlikte taşınır.",
                "Elements hosted on a level whose elevation changes move with it (walls, floors, columns)."));

            // This scans the document as it is at preview time. Execute scans again, so a
            // constraint added or removed in between changes what is actually released.
            LevelConstraints constraints = LevelConstraints.Scan(((IRevitCommandContext)context).Document);
            if (constraints.Any)
            {
                string detail = string.Join(" • ", constraints.Describe(tr));
                // The note depends on the checkbox: ticked, it explains the release and restore;
                // unticked, it warns that typed heights will not reach the model.
                notes.Add(tableSettings.ReleaseConstraints
                    ? L(context,
                        $"Kotları birbirine bağlayan {constraints.Count} ölçü kısıtı iş süresince bırakılacak: {detail}. " +
                        "Kilitler sonra geri konur. Eşit aralık (EQ) kısıtı yalnız yeni yükseklikler hâlâ eşitse geri konur; değilse kaldırılmış olarak kalır.",

                        $"{constraints.Count} dimension constraints tying levels together will be released for the " +
                        $"operation: {detail}. Locks are put back afterwards. An equal-spacing (EQ) constraint is " +
                        "restored only if the new heights are still equal; otherwise it stays removed.")
                    : L(context,
                        $"DİKKAT — kotlar ölçü kısıtıyla birbirine bağlı: {detail}. Bu kısıtlar bir kot oynayınca " +
                        "komşu kotları da sürükler; yazdığınız yükseklik modele geçmez. Kat tablosundaki " +
                        "\"kot kısıtlarını iş süresince bırak\" kutusunu işaretleyin.",

                        $"WARNING — levels are tied together by dimension constraints: {detail}. They drag " +
                        "neighbouring levels when one moves, so the height you typed never reaches the model. " +
                        "Tick \"release level constraints for the operation\" in the level table."));
            }
        }

        if (plan.Unchanged.Count > 0)
        {
            notes.Add(L(context,
                $"{plan.Unchanged.Count} kat olduğu gibi kalıyor.",
                $"{plan.Unchanged.Count} levels stay as they are."));
        }

        return new PreviewResult(DisplayName, rows, notes);
    }

    /// <summary>Cap on the elevation write passes; writing stops early on the first pass that changes nothing.</summary>
    private const int MaxWritePasses = 3;

    /// <summary>The levels read by <see cref="PrepareSettings"/>, keyed by element id.</summary>
    private Dictionary<string, Level>? _levelsByKey;

    public override ExecutionResult Execute(ICommandContext context, object settings)
    {
        Document document = ((IRevitCommandContext)context).Document;
        var tableSettings = (LevelTableSettings)settings;
        LevelTablePlan plan = tableSettings.Table.Plan();
        // If PrepareSettings never ran, the map is empty. Deletions, elevation writes and the
        // read-back then skip every row, and each rename fails with a not-found message.
        Dictionary<string, Level> levelsByKey = _levelsByKey ?? new Dictionary<string, Level>();
        var errors = new List<string>();

        // An empty plan returns before any constraint scan or write, still passing along the
        // unchanged levels.
        if (plan.IsEmpty)
        {
            return ExecutionResult.Ok(
                new LocalizedText("Hiçbir kat değişmedi.", "No levels changed."),
                null,
                plan.Unchanged.ToList());
        }

        // Scan the constraints as the model holds them now.
        LevelConstraints constraints = LevelConstraints.Scan(document);
        context.LogInfo(
            $"{Id}: kısıt taraması → {constraints.Dump()}; bırak={tableSettings.ReleaseConstraints}");

        // Constraints are released only when an elevation changes and the checkbox is ticked.
        // Otherwise released is 0, constraints stay in place, and both the restore and the extra
        // regenerations below are skipped.
        int released = plan.Changes.Any(c => c.ElevationChanged) && tableSettings.ReleaseConstraints
            ? constraints.Release()
            : 0;

        // Let the released constraints take effect before anything is written.
        if (released > 0)
        {
            document.Regenerate();
        }

        // Deletion first: a level being removed must neither be renamed nor anchor the elevation pass.
        List<string> deleted = DeleteLevels(context, document, plan, levelsByKey, errors);

        // Elevations are written before the creations, so CreateLevels chooses each new level's
        // nearest neighbour by the final elevations.
        int writePasses = WriteElevations(document, tableSettings.Table, levelsByKey, errors);
        // Renames run before creations, so within Revit's rule that level names are unique, a new
        // level can take a name an existing level has just given up.
        WriteNames(context, plan, levelsByKey, errors);
        List<string> created = CreateLevels(
            context, document, plan, tableSettings.CreatePlanViews, errors);

        // Re-add the constraints last, after every elevation already reads its final value — Revit then has
        // nothing left to enforce and restores what it can: a locked constraint always, an equal-spacing one
        // only when the new heights actually are equal.
        (int relocked, int chainsRestored, int chainsRefused) = released > 0
            ? constraints.Restore()
            : (0, 0, 0);
        // The restore is regenerated before the read-back, so the deviation check sees what the
        // model holds once the restored constraints are enforced.
        if (released > 0)
        {
            document.Regenerate();
        }

        // Read the elevations back to find levels that did not settle on their table value.
        List<string> deviations = FindDeviations(context, tableSettings.Table, levelsByKey);
        // The log line records the pass count, the constraint counts and every deviation, which
        // the user-facing message points to.
        context.LogInfo(
            $"{Id}: tur={writePasses} bırakılan={released} geriKilit={relocked} " +
            $"EQgeri={chainsRestored} EQkalktı={chainsRefused} sapma={deviations.Count}" +
            (deviations.Count > 0 ? " → " + string.Join(" | ", deviations) : ""));

        var messages = new List<string>();
        if (released > 0)
        {
            messages.Add(L(context,
                $"{released} ölçü kısıtı iş süresince bırakıldı; {relocked} kilit geri kondu" +
                (chainsRestored > 0 ? $", {chainsRestored} EQ geri kondu" : "") +
                (chainsRefused > 0 ? $", {chainsRefused} EQ kısıtı kaldırılmış kaldı (yeni yükseklikler eşit değil)." : "."),

                $"{released} dimension constraints were released; {relocked} locks restored" +
                (chainsRestored > 0 ? $", {chainsRestored} EQ restored" : "") +
                (chainsRefused > 0 ? $", {chainsRefused} EQ constraints stay removed (new heights are not equal)." : ".")));
        }

        if (deviations.Count > 0)
        {
            messages.AddRange(deviations);
            messages.Add(L(context,
                "Bu katlar tablodaki kota oturmadı; Revit'te bulunamayan başka bir kısıt onları tutuyor. " +
                "İstemiyorsanız Ctrl+Z ile geri alın. Ayrıntı günlük dosyasında.",

                "These levels did not settle on the table values; a constraint the command could not find is " +
                "holding them. Undo with Ctrl+Z if unwanted. Details are in the log file."));
        }

        // Errors from the individual steps come after the constraint and deviation messages.
        messages.AddRange(errors);
        List<string> parts = new List<string>();
        List<string> partsEn = new List<string>();
        // This counts planned changes, not successful writes; a change that failed shows up only
        // in the messages.
        if (plan.Changes.Count > 0)
        {
            parts.Add($"{plan.Changes.Count} kat güncellendi");
            partsEn.Add($"{plan.Changes.Count} levels updated");
        }

        if (created.Count > 0)
        {
            parts.Add($"{created.Count} kat eklendi");
            partsEn.Add($"{created.Count} levels added");
        }

        if (deleted.Count > 0)
        {
            parts.Add($"{deleted.Count} kat silindi");
            partsEn.Add($"{deleted.Count} levels deleted");
        }

        // Parts are empty only when the plan has no changes and every addition and deletion
        // failed, so the result is a failure carrying all the collected messages.
        if (parts.Count == 0)
        {
            return ExecutionResult.Fail(
                new LocalizedText("Hiçbir değişiklik uygulanamadı.", "No change could be applied."),
                messages);
        }

        // A success result can still report levels that did not settle; that count is added to the
        // summary.
        var done = new LocalizedText(
            string.Join(", ", parts) +
            (deviations.Count > 0 ? $"; {deviations.Count} kat tablodaki kota OTURMADI." : "."),
            string.Join(", ", partsEn) +
            (deviations.Count > 0 ? $"; {deviations.Count} levels did NOT settle on the table value." : "."));

        var log = new List<string>();
        log.AddRange(plan.Changes.Select(Describe));
        log.AddRange(created);
        log.AddRange(deleted);

        // Errors is set only when there is something to report; otherwise it stays null.
        return ExecutionResult.Ok(done, log, plan.Unchanged.ToList()) with
        {
            Errors = messages.Count > 0 ? messages : null
        };
    }

    /// <summary>
    /// Deletes every level left out of the table; Revit removes their hosted elements and plan views with
    /// them. The document is regenerated once if anything was deleted.
    /// </summary>
    private static List<string> DeleteLevels(
        ICommandContext context,
        Document document,
        LevelTablePlan plan,
        Dictionary<string, Level> levelsByKey,
        List<string> errors)
    {
        var deleted = new List<string>();
        foreach (LevelDeletion deletion in plan.Deletions)
        {
            // A missing key or a level already gone from the document is skipped without a
            // message.
            if (!levelsByKey.TryGetValue(deletion.Key, out Level? level) || !level.IsValidObject)
            {
                continue;
            }

            try
            {
                document.Delete(level.Id);
                // Removing the key makes the elevation writes, renames and read-back skip the
                // deleted level.
                _ = levelsByKey.Remove(deletion.Key);
                deleted.Add(L(context,
                    $"{deletion.Name} ({LevelTable.Metre(deletion.ElevationMm)}) silindi",
                    $"{deletion.Name} ({LevelTable.Metre(deletion.ElevationMm)}) deleted"));
            }
            catch (ApplicationException problem)
            {
                // The error names the active-view case, a likely reason Revit refuses the
                // deletion.
                errors.Add(L(context,
                    $"{deletion.Name} silinemedi: {problem.Message} (Etkin görünüm bu katın planıysa başka bir görünüme geçip yeniden deneyin.)",
                    $"{deletion.Name} could not be deleted: {problem.Message} (If the active view is this level's plan, switch views and retry.)"));
            }
        }

        if (deleted.Count > 0)
        {
            // One regeneration after all deletions, rather than one per level.
            document.Regenerate();
        }

        return deleted;
    }

    /// <summary>
    /// Creates every added level with the type of the existing level nearest in elevation. With plan views
    /// checked, a floor plan is created for each new level too.
    /// </summary>
    private static List<string> CreateLevels(
        ICommandContext context,
        Document document,
        LevelTablePlan plan,
        bool createPlanViews,
        List<string> errors)
    {
        var created = new List<string>();
        // With nothing to add, no levels are collected and no view type is looked up.
        if (plan.Additions.Count == 0)
        {
            return created;
        }

        // The list is taken before any creation, so new levels never act as neighbours for each
        // other, only existing levels do.
        List<Level> existing = Levels(document).ToList();
        // The first floor-plan view type found is used. If there is none, no plan views are
        // created, even with the option ticked.
        ViewFamilyType? floorPlanType = new FilteredElementCollector(document)
            .OfClass(typeof(ViewFamilyType))
            .Cast<ViewFamilyType>()
            .FirstOrDefault(type => type.ViewFamily == ViewFamily.FloorPlan);
        foreach (LevelAddition addition in plan.Additions)
        {
            try
            {
                // The table holds millimetres, and Revit expects feet.
                double elevation = UnitConversion.MmToFeet(addition.ElevationMm);
                Level level = Level.Create(document, elevation);
                level.Name = addition.Name;

                // The nearest existing level by absolute distance gives the type. For example, a
                // new level at 3000 mm next to levels at 0 and 3200 mm takes the type of the 3200
                // mm level. On a tie, MinBy keeps the first match, which is the higher level
                // because the list is sorted high to low.
                Level? neighbour = existing.MinBy(other => Math.Abs(other.Elevation - elevation));
                // The neighbour is null when the project had no levels, and then the default type
                // from Level.Create is kept.
                if (neighbour is not null && neighbour.GetTypeId() != level.GetTypeId())
                {
                    level.ChangeTypeId(neighbour.GetTypeId());
                }

                string planNote = string.Empty;
                if (createPlanViews && floorPlanType is not null)
                {
                    _ = ViewPlan.Create(document, floorPlanType.Id, level.Id);
                    planNote = L(context, " + kat planı", " + floor plan");
                }

                created.Add(L(context,
                    $"{addition.Name} ({LevelTable.Metre(addition.ElevationMm)}) eklendi" + planNote,
                    $"{addition.Name} ({LevelTable.Metre(addition.ElevationMm)}) added" + planNote));
            }
            catch (ApplicationException problem)
            {
                // A Revit failure is recorded under the addition's name, and the loop moves on to
                // the next addition.
                errors.Add($"{addition.Name}: {problem.Message}");
            }
        }

        return created;
    }

    /// <summary>
    /// Writes every row's elevation until a pass changes nothing or the cap is hit; a level that already
    /// reads its row's value (by <see cref="LevelTable.SameLength"/>) is skipped. Returns the number of
    /// passes that wrote something.
    /// </summary>
    private static int WriteElevations(
        Document document,
        LevelTable table,
        Dictionary<string, Level> levelsByKey,
        List<string> errors)
    {
        // Moving one level can move others, so passes repeat until a pass finds every level
        // already at its row's value, up to MaxWritePasses.
        for (int pass = 1; pass <= MaxWritePasses; pass++)
        {
            bool any = false;
            // Rows with an empty key have no level yet; CreateLevels handles those additions.
            foreach (LevelRow row in table.Rows.Where(r => r.Key.Length > 0))
            {
                if (!levelsByKey.TryGetValue(row.Key, out Level? level) || !level.IsValidObject)
                {
                    continue;
                }

                // Levels already at their value within SameLength's tolerance are not written,
                // which is what lets a pass end with nothing to do.
                if (LevelTable.SameLength(UnitConversion.FeetToMm(level.Elevation), row.ElevationMm))
                {
                    continue;
                }

                try
                {
                    level.Elevation = UnitConversion.MmToFeet(row.ElevationMm);
                    any = true;
                }
                catch (ApplicationException problem)
                {
                    // A write that keeps failing is reported only once, from the first pass.
                    if (pass == 1)
                    {
                        errors.Add($"{row.Name}: {problem.Message}");
                    }
                }
            }

            // The result counts passes that wrote something. For example, if pass 1 writes and
            // pass 2 finds nothing left, the method returns 1; if no level needed writing, it
            // returns 0.
            if (!any)
            {
                return pass - 1;
            }

            // Regenerating lets constraint-driven moves settle, so the next pass compares against
            // the elevations the model really holds.
            document.Regenerate();
        }

        // The cap was reached and every pass still wrote something; FindDeviations reports
        // whatever did not settle.
        return MaxWritePasses;
    }

    /// <summary>
    /// Renames in two passes through a temporary name, so that two levels can swap their names.
    /// </summary>
    private static void WriteNames(
        ICommandContext context,
        LevelTablePlan plan,
        Dictionary<string, Level> levelsByKey,
        List<string> errors)
    {
        // Only levels that took their temporary name go on to the second pass.
        var pending = new List<(Level Level, LevelChange Change)>();
        foreach (LevelChange change in plan.Changes.Where(c => c.NameChanged))
        {
            if (!levelsByKey.TryGetValue(change.Key, out Level? level))
            {
                errors.Add(L(context,
                    $"{change.OldName}: seviye projede bulunamadı.",
                    $"{change.OldName}: level no longer exists in the project."));
                continue;
            }

            try
            {
                // The temporary name contains the element id, so it is different for every level.
                // For example, to swap A and B, both first take temporary names, then A takes B's
                // old name and B takes A's.
                level.Name = "GalveTec_" + change.Key;
                pending.Add((level, change));
            }
            catch (ApplicationException problem)
            {
                errors.Add($"{change.OldName}: {problem.Message}");
            }
        }

        // This runs only after every renamed level has dropped its old name, so a name freed by
        // another level is available.
        foreach ((Level level, LevelChange change) in pending)
        {
            try
            {
                level.Name = change.NewName;
            }
            catch (ApplicationException problem)
            {
                // If the final name is refused, the old name is put back so the level does not
                // keep the temporary one.
                level.Name = change.OldName;
                errors.Add($"{change.OldName}: {problem.Message}");
            }
        }
    }

    /// <summary>
    /// Rows whose level, read back from the document after the last write, is not where its row says.
    /// </summary>
    private static List<string> FindDeviations(
        ICommandContext context,
        LevelTable table,
        Dictionary<string, Level> levelsByKey)
    {
        var deviations = new List<string>();
        // Each row is checked against the elevation the document reports now, after the write
        // passes, constraint restoration and regeneration.
        foreach (LevelRow row in table.Rows.Where(r => r.Key.Length > 0))
        {
            if (!levelsByKey.TryGetValue(row.Key, out Level? level) || !level.IsValidObject)
            {
                continue;
            }

            double actual = UnitConversion.FeetToMm(level.Elevation);
            // The same tolerance as the write passes decides whether a level counts as settled.
            if (!LevelTable.SameLength(actual, row.ElevationMm))
            {
                deviations.Add(L(context,
                    $"{row.Name}: tabloda {LevelTable.Metre(row.ElevationMm)}, modelde {LevelTable.Metre(actual)}",
                    $"{row.Name}: table {LevelTable.Metre(row.ElevationMm)}, model {LevelTable.Metre(actual)}"));
            }
        }

        return deviations;
    }

    /// <summary>
    /// Gives "old → new" for the name when it changed, followed by the old and new elevation when
    /// the level moved.
    /// </summary>
    private static string Describe(LevelChange change)
    {
        string name = change.NameChanged ? $"{change.OldName} → {change.NewName}" : change.OldName;
        return change.ElevationChanged
            ? $"{name}: {LevelTable.Metre(change.OldElevationMm)} → {LevelTable.Metre(change.NewElevationMm)}"
            : name;
    }

    /// <summary>
    /// Only level instances are collected, sorted from highest to lowest, and the query runs anew
    /// on each enumeration.
    /// </summary>
    private static IEnumerable<Level> Levels(Document document)
        => new FilteredElementCollector(document)
            .OfCategory(BuiltInCategory.OST_Levels)
            .WhereElementIsNotElementType()
            .Cast<Level>()
            .OrderByDescending(level => level.Elevation);

    /// <summary>
    /// Elements on this level. A count that cannot be read yields 0.
    /// </summary>
    private static int CountElementsOn(Document document, Level level)
    {
        try
        {
            // Counts the non-type elements that ElementLevelFilter ties to this level.
            return new FilteredElementCollector(document)
                .WherePasses(new ElementLevelFilter(level.Id))
                .WhereElementIsNotElementType()
                .GetElementCount();
        }
        catch (ApplicationException)
        {
            // A count Revit refuses to give is shown as zero rather than blocking the table from
            // opening.
            return 0;
        }
    }

    /// <summary>
    /// Any language other than Turkish gets the English text.
    /// </summary>
    private static string L(ICommandContext context, string tr, string en)
        => context.Language == AppLanguage.Turkish ? tr : en;
}
