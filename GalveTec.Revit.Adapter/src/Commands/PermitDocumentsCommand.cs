/*
 * Opens a permit-document checklist dialog for the current editable project and, on confirmation,
 * stores the edited checklist back in the project. It loads the stored checklist, or starts one
 * from a template, and resolves an optional documents folder next to the model file. It then turns
 * the checklist into dialog rows and wires file and report callbacks that the dialog invokes while
 * it is open. Those callbacks share the captured `checklist`, `rows`, `baseFolder` and `today`.
 * Only after the dialog returns true are the rows applied, folders ensured and the checklist saved
 * inside a single transaction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using GalveTec.Core.PermitDocuments;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Contracts.PermitDocuments;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Revit.Adapter.Commands;

/// <summary>
/// "Evrak Takip" — ruhsat başvurusu evrak listesi.
///
/// Kayıtlı liste yoksa Yalova şablonundan yeni bir liste açılır. Evraklar projenin yanındaki
/// "Ruhsat Evraklari" alt klasörüne bağlanır; eksik evrak raporu metin olarak derlenip aynı klasöre yazılabilir.
/// `Cancel` projeye hiçbir şey yazmaz.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class PermitDocumentsCommand : GalveTecExternalCommand
{
    public override string Id => "galvetec.permit-documents";
    public override LocalizedText DisplayName => new("Evrak Takip", "Permit Documents");
    public override LocalizedText Description => new(
        "Ruhsat başvurusu evrak listesini açar: hangi evrak geldi, hangisi eksik, hangisinin süresi doluyor.",
        "Opens the building permit document checklist: what has arrived, what is missing, what is about to expire.");
    public override string TabKey => "galvetec.mimari";
    public override string PanelKey => "mimari.proje";
    public override string IconKey => "permit_documents";

    public override CommandAvailability Availability => new(true, false, ViewKind.Any, false, false);

    /// <summary>
    /// Evrak klasörü: projenin yanındaki "Ruhsat Evraklari" alt klasörü.
    /// Proje kaydedilmemişse, bulut modeliyse ya da yol çözülemiyorsa null.
    /// </summary>
    private static string? DocumentsFolder(Document document)
    {
        // Any exception while resolving the path yields null, so a bad path only disables file
        // actions instead of failing the command.
        try
        {
            var path = document.PathName;
            // For workshared models the central model path replaces the local PathName, so
            // attachments land beside the shared model.
            if (document.IsWorkshared)
            {
                // PathName senkronda geçici yerel kopyayı gösterir; ekleri orasına bağlamak ekibe görünmez.
                var central = document.GetWorksharingCentralModelPath();
                if (central is not null)
                {
                    if (central.CloudPath)
                        return null;  // bulut modeli: evrak bağlanacak paylaşımlı klasör yolu yok.
                    // If the user-visible central path comes back blank, the local PathName is
                    // kept.
                    var visible = ModelPathUtils.ConvertModelPathToUserVisiblePath(central);
                    if (!string.IsNullOrWhiteSpace(visible))
                        path = visible;
                }
            }

            // Unsaved documents have a blank PathName, and relative paths are rejected too; both
            // cases return null.
            if (string.IsNullOrWhiteSpace(path) || !Path.IsPathFullyQualified(path))
                return null;
            // Only the parent directory must exist; the subfolder itself may not exist yet. For
            // example, C:\Projects\A.rvt resolves to C:\Projects\Ruhsat Evraklari.
            var directory = Path.GetDirectoryName(path);
            return directory is not null && Directory.Exists(directory)
                ? Path.Combine(directory, "Ruhsat Evraklari")
                : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    public override ExecutionResult Execute(ICommandContext context, object settings)
    {
        // The cast throws InvalidCastException if the context is not a Revit command context.
        var galveTecContext = (IRevitCommandContext)context;
        var document = galveTecContext.Document;
        var language = context.Language;

        // Rejected up front because the final save writes into the document, which family or
        // read-only files cannot take.
        if (document.IsFamilyDocument || document.IsReadOnly)
            return ExecutionResult.Fail(new LocalizedText(
                "Evrak listesi yalnızca düzenlenebilir bir proje dosyasında tutulur.",
                "The document checklist is kept only in an editable project file."));

        IPermitChecklistDialog? dialog = GalveTecRuntime.PermitDialog;
        if (dialog is null)
            return ExecutionResult.Fail(new LocalizedText(
                "Evrak Takip penceresi bu oturumda başlatılamadı.",
                "The Permit Documents window could not start in this session."));

        // Projede kayıtlı liste; yoksa Yalova şablonundan yeni liste.
        PermitChecklist checklist = PermitChecklistStorage.Load(document) ?? PermitChecklist.FromTemplate(PermitTemplates.Yalova);
        // A null folder disables both file linking and report saving further down.
        string? baseFolder = DocumentsFolder(document);
        // `rows` is the one mutable list the dialog edits; Draft, MarkRequested and Apply all read
        // this same instance.
        IReadOnlyList<PermitRow> rows = PermitDialogMapper.BuildRows(checklist, language, baseFolder);
        // Today's date is fixed once, so recompute, reports and the final evaluation all use the
        // same date even if the dialog stays open past midnight.
        DateOnly today = DateOnly.FromDateTime(DateTime.Today);
        // With no documents folder the file actions stay null, and the dialog shows
        // FilesDisabledReason instead.
        PermitFileActions? actions = baseFolder is null ? null : new PermitFileActions(
            BaseFolder: baseFolder,
            AttachLabel: PermitDialogMapper.AttachLabel.Get(language),
            DetachLabel: PermitDialogMapper.DetachLabel.Get(language),
            Attach: (row, sources) =>
            {
                // Hata olsa bile o ana kadar bağlanan dosyalar satıra eklenir.
                var linked = new List<LinkedFile>();
                // If the third of three sources throws, the first two are still added to the row
                // by the finally block before the exception propagates.
                try
                {
                    foreach (string source in sources)
                        linked.Add(PermitFileLinker.Attach(checklist.Template, row.ItemId, source, baseFolder));
                }
                finally
                {
                    PermitDialogMapper.AddFiles(row, linked, language);
                }
            },
            Detach: (row, file) => PermitDialogMapper.RemoveFile(row, file, language),
            EnsureFolders: () => PermitFileLinker.EnsureFolders(checklist.Template, baseFolder),
            PrintableFiles: row => PermitDialogMapper.PrintableFiles(row, baseFolder));

        // "Tüm eksikler" + şablonun grupları.
        var reportTargets = new List<PermitReportTarget>
        {
            new(null, new LocalizedText("Tüm eksikler", "All outstanding").Get(language))
        };
        // Each template group becomes a report target keyed by its id; the leading target with a
        // null id stands for all groups.
        reportTargets.AddRange(checklist.Template.Groups.Select(
            g => new PermitReportTarget(g.Id, g.Title)));

        // BuildText drafts from the current rows without applying them, so a report reflects edits
        // not yet saved.
        PermitReportActions? reportActions = new(
            Targets: reportTargets,
            BuildText: groupId => PermitOutstandingReport.Build(PermitDialogMapper.Draft(rows, checklist), groupId, today, language),
            Save: baseFolder is null ? null : (groupId, text) =>
            {
                // Created here because the subfolder may not exist yet while the dialog is open.
                Directory.CreateDirectory(baseFolder);
                string path = Path.Combine(baseFolder, PermitOutstandingReport.FileName(checklist, groupId, today));
                // A report with the same file name overwrites the earlier file and is written as
                // UTF-8.
                File.WriteAllText(path, text, Encoding.UTF8);
                return path;
            },
            MarkRequested: groupId => PermitDialogMapper.MarkRequested(rows, groupId));

        var model = new PermitDialogModel(
            Title: DisplayName.Get(language) + " — " + checklist.Template.Name,
            StatusLabels: PermitDialogMapper.StatusLabels(language),
            Rows: rows,
            Recompute: current => PermitDialogMapper.Recompute(current, checklist, today, language),
            Files: actions,
            FilesDisabledReason: actions is null
                ? new LocalizedText("Dosya bağlamak için önce projeyi diske kaydedin; evrak klasörü proje dosyasının yanında açılır.",
                                    "Save the project to disk first to attach files; the documents folder is created next to it.").Get(language)
                : null,
            Report: reportActions);

        // Cancelling returns before Apply and before the transaction, so the stored checklist in
        // the project is left unchanged.
        if (!dialog.ShowFor(model, galveTecContext.UiApplication.MainWindowHandle))
            return ExecutionResult.Cancelled;

        // Row edits are copied into `checklist` only here, stamped with the current UTC time.
        PermitDialogMapper.Apply(rows, checklist, DateTime.UtcNow);
        // Evaluated after Apply, so the ready and required counts in the result message include
        // the dialog's edits.
        ChecklistEvaluation evaluation = PermitChecklistEvaluator.Evaluate(checklist, today, 30);

        if (baseFolder is not null)
        {
            // A folder creation failure is only logged; the checklist is still saved afterwards.
            try { PermitFileLinker.EnsureFolders(checklist.Template, baseFolder); }
            catch (Exception folderException)
            {
                context.LogError("Evrak klasörleri oluşturulamadı: " + baseFolder, folderException);
            }
        }

        // The save runs in one transaction named after the localized display name, and its Ok
        // result carries the evaluation counts.
        return TransactionRunner.RunSingle(document, DisplayName.Get(language), () =>
        {
            PermitChecklistStorage.Save(document, checklist);
            return ExecutionResult.Ok(new LocalizedText(
                $"Evrak listesi projeye kaydedildi: {evaluation.ReadyCount} / {evaluation.RequiredCount} hazır.",
                $"Checklist saved to the project: {evaluation.ReadyCount} / {evaluation.RequiredCount} ready."));
        });
    }
}
