/*
 * Rebuilds the title-block family of every sheet that carries a stored roll record, while leaving
 * its viewports alone. First it builds and saves one new family file per roll, using the current
 * fields, the cover and title-block templates and a run timestamp. Then, in its own transaction,
 * it loads each family and replaces the sheet's title blocks with one instance placed at the
 * origin. It rewrites the sheet's roll record and removes orphaned roll families. Any failure in
 * that transaction rolls back everything and is reported as a failure with no changes made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Core.RollSheet;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Revit.Adapter.Commands;

/// <summary>
/// Paftalama → rulo antetlerini güncelle: rebuilds the title-block family of every roll sheet from
/// the roll stored on it (RollSheetStorage), with today's office profile, project information and
/// templates; the sheets and their viewports stay as they are.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class RollSheetUpdateCommand : GalveTecExternalCommand
{
    public override string Id => "galvetec.roll-sheet-update";

    public override LocalizedText DisplayName => new("Rulo Antetini Güncelle", "Update Roll Title Blocks");

    public override LocalizedText Description => new(
        "Rulo paftaların kapak ve antetlerini güncel ofis künyesi, proje bilgisi ve şablonlarla yeniden kurar; görünümlere dokunmaz.",
        "Rebuilds the cover and title blocks of the roll sheets from the current office profile, project information and templates; views stay in place.");

    public override string TabKey => "galvetec.mimari";

    public override string PanelKey => "mimari.paftalama";

    public override string IconKey => "title_block_update";

    /// <summary>
    /// The families are built before the command's own transaction starts, as in Otomatik Paftala.
    /// </summary>
    public override CommandAvailability Availability => new(RequiresActiveDocument: true, ModifiesDocument: false);

    public override ExecutionResult Execute(ICommandContext context, object? settings)
    {
        var revit = (IRevitCommandContext)context;
        var document = revit.Document!;
        // Only sheets with a stored roll record are updated, so sheets without one are never
        // touched.
        var stored = RollSheetStorage.FindAll(document);
        if (stored.Count == 0)
            return ExecutionResult.Fail(new LocalizedText(
                "Projede GalveTec rulo paftası yok. Önce Paftalama → Otomatik Paftala ile kurun.",
                "There is no GalveTec roll sheet in this project. Build one first with Sheets → Auto Sheet."));

        // Views are looked up by roll key, and a key with no matching view gives null for that
        // page.
        var views = RollViewCatalog.Collect(document, context).ViewsByKey;
        var fields = RollSheetFields.Gather(context, document);
        var coverTemplate = RollSheetFamilyBuilder.LoadTemplate("cover.json");
        var titleTemplate = RollSheetFamilyBuilder.LoadTemplate("titleblock.json");
        // The timestamp has one-second resolution, so families built in a later run get names
        // different from those of earlier runs.
        var stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
        // Every family is built and saved before the transaction opens, so a failure here leaves
        // the document untouched.
        var rebuilt = stored.Select(entry =>
        {
            var roll = entry.Stored.Roll;
            // Only drawing pages get per-page fields, keyed by page number, and the cover page
            // data comes from fields.Cover instead.
            var pages = roll.Pages.Where(p => p.Kind == RollPageKind.Drawings).ToDictionary(p => p.Number,
                page => RollSheetFields.PageFields(page, key => views.TryGetValue(key, out var view) ? view : null, fields.PageBase));
            // For roll 3 the name is the roll prefix, then the stamp, then "-3".
            var name = $"{RollViewCatalog.RollFamilyPrefix}{stamp}-{roll.Number}";
            var path = RollSheetFamilyBuilder.Build(revit.UiApplication.Application, name, roll, entry.Stored.RollWidthMm,
                coverTemplate, titleTemplate, pages, fields.Cover, fields.LogoPath, fields.FloorRows);
            // The old record is carried along so its roll and width can be saved again, and its
            // family name can be shown in the report.
            return (entry.Sheet, entry.Stored, Name: name, Path: path);
        }).ToList();

        var changed = new List<string>();
        // The transaction is opened here because the runner does not wrap this command, whose
        // Availability declares ModifiesDocument false.
        using var transaction = new Transaction(document, DisplayName.Get(context.Language));
        try
        {
            transaction.Start();
            foreach (var (sheet, old, name, path) in rebuilt)
            {
                // A failed load throws, which rolls back every sheet changed so far.
                if (!document.LoadFamily(path, out var family))
                    throw new InvalidOperationException($"Rulo ailesi yüklenemedi: {path}");
                // Only the first symbol of the loaded family is used, and Revit needs it active
                // before it can be placed.
                var symbol = (FamilySymbol)document.GetElement(family.GetFamilySymbolIds().First());
                if (!symbol.IsActive)
                    symbol.Activate();
                // Only the title block is replaced; the viewports keep their places.
                document.Delete(new FilteredElementCollector(document, sheet.Id).OfCategory(BuiltInCategory.OST_TitleBlocks)
                    .WhereElementIsNotElementType().ToElementIds());
                // The new title block goes at the sheet origin.
                document.Create.NewFamilyInstance(XYZ.Zero, symbol, sheet);
                // The record now names the new family but keeps the same roll and width, so a
                // later update finds and rebuilds it the same way.
                RollSheetStorage.Save(sheet, name, old.Roll, old.RollWidthMm);
                changed.Add($"{sheet.SheetNumber} {sheet.Name}: {old.FamilyName} → {name}");
            }

            // This runs inside the same transaction, so its deletions are undone along with the
            // rest if the commit fails.
            RollSheetCommand.DeleteOrphanRollFamilies(document, context);
            // An error that Revit cannot resolve rolls the commit back without an exception.
            if (transaction.Commit() != TransactionStatus.Committed)
                throw new InvalidOperationException("Revit işlemi geri aldı.");
        }
        catch (Exception ex)
        {
            // A commit that did not succeed has already ended the transaction, so rollback is
            // attempted only while it is still open.
            if (transaction.HasStarted() && !transaction.HasEnded())
                transaction.RollBack();
            context.LogError("Rulo antetleri güncellenemedi.", ex);
            return ExecutionResult.Fail(new LocalizedText(
                $"Rulo antetleri güncellenemedi: {ex.Message} Hiçbir değişiklik yapılmadı.",
                $"Roll title blocks could not be updated: {ex.Message} No changes were made."));
        }

        // Notes gathered with the fields follow the message after a blank line, and an empty
        // string is used when there are none.
        var notes = fields.Notes.Count > 0 ? "\n\n" + string.Join("\n", fields.Notes) : string.Empty;
        return ExecutionResult.Ok(new LocalizedText(
                $"{changed.Count} rulo paftanın anteti yeniden kuruldu.{notes}",
                $"Title blocks of {changed.Count} roll sheet(s) rebuilt.{notes}"),
            changed);
    }
}
