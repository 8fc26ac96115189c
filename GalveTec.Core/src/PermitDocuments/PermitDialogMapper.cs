using GalveTec.Contracts.Localization;
using GalveTec.Contracts.PermitDocuments;

namespace GalveTec.Core.PermitDocuments;

/// <summary>
/// The business half of the permit document dialog: maps the checklist to the dialog's grid rows and back.
/// </summary>
public static class PermitDialogMapper
{
    /// <summary>The signer recorded for a seal applied manually in the dialog.</summary>
    public const string ManualSigner = "(elle işaretlendi)";

    private static DateOnly? ToDateOnly(DateTime? value) => value is { } d ? DateOnly.FromDateTime(d) : null;

    /// <summary>The statuses in the order of <see cref="DocumentStatus"/> / the dialog's combobox.</summary>
    private static readonly DocumentStatus[] Statuses = Enum.GetValues<DocumentStatus>();

    public static IReadOnlyList<string> StatusLabels(AppLanguage language) =>
        Statuses.Select(s => StatusLabel(s).Get(language)).ToList();

    public static PermitRowFile RowFile(LinkedFile file, LinkedFileState state, AppLanguage language,
        DateOnly? supersededOn = null)
    {
        // Only the file name is shown in the label; the full relative path stays the key for
        // matching and removal.
        var name = Path.GetFileName(file.RelativePath);
        var label = state switch
        {
            LinkedFileState.Missing => new LocalizedText($"⚠ Bulunamadı: {name}", $"⚠ Not found: {name}").Get(language),
            LinkedFileState.Changed => new LocalizedText($"⚠ Değişmiş: {name}", $"⚠ Changed: {name}").Get(language),
            _ => name,
        };
        // Turkish labels use dd.MM.yyyy and English labels use ISO yyyy-MM-dd, the same as every
        // date label in this class.
        if (file.IssueDate is { } issued)
            label += new LocalizedText($" — {issued:dd.MM.yyyy}", $" — {issued:yyyy-MM-dd}").Get(language);
        if (supersededOn is { } on)
            label += new LocalizedText($" (eski nüsha, {on:dd.MM.yyyy} tarihinde doldu)",
                $" (superseded, expired {on:yyyy-MM-dd})").Get(language);
        return new PermitRowFile(file.RelativePath, file.Sha256, label,
            HasProblem: state is LinkedFileState.Missing or LinkedFileState.Changed, file.IssueDate?.ToDateTime(TimeOnly.MinValue));
    }

    /// <summary>The row's cell summary: "⚠" prefix when any file has a problem.</summary>
    public static string FileLabel(IReadOnlyList<PermitRowFile> files, AppLanguage language) => files.Count switch
    {
        0 => AttachLabel.Get(language),
        1 => files[0].Label,
        _ => (files.Any(f => f.HasProblem) ? "⚠ " : string.Empty)
             + new LocalizedText($"{files.Count} dosya", $"{files.Count} files").Get(language),
    };

    /// <summary>Add the newest attached file(s) to the row's history: a repeated path refreshes its entry,
    /// never duplicates it.</summary>
    public static void AddFiles(PermitRow row, IEnumerable<LinkedFile> linked, AppLanguage language)
    {
        var files = StampCurrent(row);
        foreach (var file in linked)
        {
            var entry = RowFile(file, LinkedFileState.Ok, language);
            // Paths are compared case-insensitively, so "A.pdf" and "a.pdf" are one entry; the
            // replaced entry keeps its place and takes the new hash and date.
            var existing = files.FindIndex(f => string.Equals(f.RelativePath, file.RelativePath, StringComparison.OrdinalIgnoreCase));
            if (existing >= 0) files[existing] = entry;
            else files.Add(entry);
        }
        SetFiles(row, files, language);
    }

    public static void RemoveFile(PermitRow row, PermitRowFile file, AppLanguage language)
    {
        var files = StampCurrent(row);
        files.RemoveAll(f => string.Equals(f.RelativePath, file.RelativePath, StringComparison.OrdinalIgnoreCase));
        SetFiles(row, files, language);
    }

    /// <summary>The row's last file carries the row's date; older ones keep theirs.</summary>
    private static List<PermitRowFile> StampCurrent(PermitRow row)
    {
        var files = row.Files.ToList();
        // Before the file list changes, the row's date is copied onto the current last file, so an
        // edit made in the date cell is kept on that file once a newer file becomes the last one.
        if (files.Count > 0) files[^1] = files[^1] with { IssueDate = row.IssueDate };
        return files;
    }

    private static void SetFiles(PermitRow row, List<PermitRowFile> files, AppLanguage language)
    {
        row.Files = files;
        row.FileLabel = FileLabel(files, language);
        // After the change, the row date follows the new last file; with no files left, the row
        // keeps its previous date.
        if (files.Count > 0) row.IssueDate = files[^1].IssueDate;
    }

    /// <summary>Build the dialog grid from the checklist, in the template's order.</summary>
    public static IReadOnlyList<PermitRow> BuildRows(PermitChecklist checklist, AppLanguage language,
        string? baseFolder = null)
    {
        var rows = new List<PermitRow>();
        foreach (var group in checklist.Template.Groups)
        foreach (var item in group.Items)
        {
            var entry = checklist.Entries.FirstOrDefault(e => e.ItemId == item.Id);
            var all = entry?.Files ?? new List<LinkedFile>();
            // Every file except the last is an older copy. When the item expires, each older copy
            // is labelled with its issue date plus ValidityMonths, for example issued 2023-03-15
            // with 6 months gives "expired 2023-09-15".
            var files = all.Select((f, index) => RowFile(f,
                baseFolder is null ? LinkedFileState.Ok : PermitFileLinker.Check(f.RelativePath, f.Sha256, baseFolder),
                language, supersededOn: index < all.Count - 1 && item.ValidityMonths > 0 && f.IssueDate is { } issued
                    ? issued.AddMonths(item.ValidityMonths) : null)).ToList();
            rows.Add(new PermitRow
            {
                ItemId = item.Id,
                GroupId = group.Id,
                GroupTitle = group.Title,
                Title = item.Title,
                Requirement = Requirement(item, language),
                StatusIndex = Array.IndexOf(Statuses, entry?.Status ?? DocumentStatus.Missing),
                HasExpiry = item.ValidityMonths > 0,
                RequiresSignature = item.RequiresSignature,
                Signed = entry?.Signatures is { Count: > 0 } s && s.All(r => r.IsValid),
                IssueDate = entry?.EffectiveIssueDate?.ToDateTime(TimeOnly.MinValue),
                Note = entry?.Note ?? string.Empty,
                Copies = Math.Max(1, item.Copies),
                NotApplicable = entry?.NotApplicable ?? false,
                IsDrawing = item.IsDrawing,
                Files = files,
                FileLabel = FileLabel(files, language),
            });
        }
        return rows;
    }

    /// <summary>On-disk paths of the files the next submission would list: an entry with an expiry shows its
    /// newest file only; a missing file adds nothing.</summary>
    public static IReadOnlyList<string> PrintableFiles(PermitRow row, string baseFolder)
    {
        // When an item expires, only the newest file goes into the submission, because older
        // copies are superseded; other items list every attached file.
        IReadOnlyList<PermitRowFile> files = row.HasExpiry && row.Files.Count > 0 ? [row.Files[^1]] : row.Files;
        // Files missing on disk are dropped without an error, so the result may be shorter than
        // the row's file list.
        return files.Select(f => Path.Combine(baseFolder, f.RelativePath)).Where(File.Exists).ToList();
    }

    /// <summary>Write the grid back into the checklist. Rows the user never touched stay untouched: a
    /// Missing row with no signature, date, note, file or N/A gets no new entry.</summary>
    public static void Apply(IReadOnlyList<PermitRow> rows, PermitChecklist checklist, DateTime nowUtc)
    {
        foreach (var row in rows)
        {
            // The index is clamped, so an out-of-range combobox value becomes the first or last
            // status and cannot throw.
            var status = Statuses[Math.Clamp(row.StatusIndex, 0, Statuses.Length - 1)];
            var entry = checklist.Entries.FirstOrDefault(e => e.ItemId == row.ItemId);
            // A row counts as untouched only when every editable field is at its default; such a
            // row creates no entry, so opening and closing the dialog adds nothing to the
            // checklist. A row that already has an entry is always written back, even when it
            // looks untouched.
            var untouched = status == DocumentStatus.Missing && !row.NotApplicable && !row.Signed
                            && row.IssueDate is null && string.IsNullOrWhiteSpace(row.Note) && !row.HasFile;
            if (entry is null && untouched) continue;
            entry ??= checklist.Entry(row.ItemId);
            entry.Status = status;
            entry.NotApplicable = row.NotApplicable;
            entry.Note = string.IsNullOrWhiteSpace(row.Note) ? null : row.Note.Trim();
            var issueDate = ToDateOnly(row.IssueDate);
            // The grid's date belongs to the newest file; without files it is the entry's own date.
            entry.Files = row.Files.Select(f => new LinkedFile(f.RelativePath, f.Sha256, ToDateOnly(f.IssueDate))).ToList();
            if (entry.Files.Count > 0)
            {
                // The grid's date overwrites the newest file's date and the entry-level date is
                // cleared, so the date lives in one place only; StampCurrent and SetFiles keep the
                // row's IssueDate in step with the last file for the same reason.
                entry.Files[^1] = entry.Files[^1] with { IssueDate = issueDate };
                entry.IssueDate = null;
            }
            else entry.IssueDate = issueDate;
            // Unticking Signed removes every signature, including valid ones.
            if (!row.Signed) entry.Signatures.Clear();
            else if (entry.Signatures.Count == 0 || entry.Signatures.Any(s => !s.IsValid))
            {
                // Valid seals are kept; a missing or invalid seal under a ticked box is replaced by a manual one.
                entry.Signatures.Clear();
                // The manual seal is recorded as valid with the save time, so a ticked box counts
                // as signed in the evaluation.
                entry.Signatures.Add(new SignatureRecord(ManualSigner, nowUtc, true));
            }
        }
    }

    /// <summary>The in-memory copy the dialog's live evaluation runs on, carrying the grid's unsaved edits;
    /// untouched rows are dropped exactly as on save.</summary>
    public static PermitChecklist Draft(IReadOnlyList<PermitRow> rows, PermitChecklist checklist)
    {
        // A round trip through JSON gives an independent copy, so applying unsaved edits never
        // changes the checklist the dialog was opened with.
        var draft = PermitChecklist.FromJson(checklist.ToJson());
        // The current time only stamps manual seals on the throwaway draft, so it does not matter
        // that it differs from the eventual save time.
        Apply(rows, draft, DateTime.UtcNow);
        return draft;
    }

    /// <summary>The dialog's request step: every Missing row (or only those of one group, by group id) that is
    /// not N/A goes Missing → Requested. Returns the number of rows changed.</summary>
    public static int MarkRequested(IReadOnlyList<PermitRow> rows, string? groupId)
    {
        var missing = Array.IndexOf(Statuses, DocumentStatus.Missing);
        var requested = Array.IndexOf(Statuses, DocumentStatus.Requested);
        int count = 0;
        foreach (var row in rows)
            if ((groupId is null || row.GroupId == groupId) && !row.NotApplicable && row.StatusIndex == missing)
            {
                row.StatusIndex = requested;
                count++;
            }
        return count;
    }

    /// <summary>The live readiness line under the grid plus the per-row verdicts, all from the evaluator.</summary>
    public static string Recompute(IReadOnlyList<PermitRow> rows, PermitChecklist checklist,
        DateOnly today, AppLanguage language)
    {
        var evaluation = PermitChecklistEvaluator.Evaluate(Draft(rows, checklist), today);
        var itemsById = evaluation.Groups.SelectMany(g => g.Items).ToDictionary(i => i.Item.Id);
        foreach (var row in rows)
        {
            // Every row must have an item in the evaluation; a row whose ItemId is not in the
            // template throws KeyNotFoundException.
            var item = itemsById[row.ItemId];
            row.IsReady = item.IsReady;
            row.IsExpired = item.Validity == ValidityState.Expired;
            row.StateText = StateText(item).Get(language);
        }
        var warnings = evaluation.ExpiryWarnings.Count();
        return new LocalizedText($"{evaluation.ReadyCount} / {evaluation.RequiredCount} evrak hazır" +
                                 (warnings > 0 ? $"  ·  {warnings} süre uyarısı" : string.Empty),
                                 $"{evaluation.ReadyCount} / {evaluation.RequiredCount} documents ready" +
                                 (warnings > 0 ? $"  ·  {warnings} expiry warning(s)" : string.Empty)).Get(language);
    }

    private static LocalizedText StatusLabel(DocumentStatus status) => status switch
    {
        DocumentStatus.Requested => new LocalizedText("İstendi", "Requested"),
        DocumentStatus.Received => new LocalizedText("Geldi", "Received"),
        DocumentStatus.AtSignature => new LocalizedText("İmzada", "At signature"),
        DocumentStatus.Submitted => new LocalizedText("Teslim edildi", "Submitted"),
        _ => new LocalizedText("Yok", "Missing"),
    };

    /// <summary>The row's one-line state: the outstanding thing first.</summary>
    private static LocalizedText StateText(ItemEvaluation item)
    {
        if (item.NotApplicable) return new LocalizedText("Kapsam dışı", "Not applicable");
        if (item.Validity == ValidityState.Expired)
            return new LocalizedText($"Süresi doldu ({item.ExpiresOn:dd.MM.yyyy})", $"Expired ({item.ExpiresOn:yyyy-MM-dd})");
        if (item.Status is not (DocumentStatus.Received or DocumentStatus.Submitted))
            return StatusLabel(item.Status);
        if (item.Validity == ValidityState.Unknown)
            return new LocalizedText("Belge tarihi girilmeli", "Issue date needed");
        if (item.Signature is not (SignatureState.NotRequired or SignatureState.Signed))
            return item.Signature == SignatureState.Invalid
                ? new LocalizedText("İmza geçersiz", "Invalid signature")
                : new LocalizedText("İmza bekliyor", "Awaiting signature");
        return item.Validity == ValidityState.ExpiringSoon
            ? new LocalizedText($"Hazır ✓ — {item.ExpiresOn:dd.MM.yyyy} tarihinde doluyor", $"Ready ✓ — expires {item.ExpiresOn:yyyy-MM-dd}")
            : new LocalizedText("Hazır ✓", "Ready ✓");
    }

    /// <summary>Labels of the attach and detach buttons.</summary>
    public static LocalizedText AttachLabel { get; } = new("Dosya ekle…", "Attach file…");
    public static LocalizedText DetachLabel { get; } = new("Bağlantıyı kaldır", "Remove link");

    /// <summary>The Requirement column: what this document has to be to count as submitted — the
    /// template's form, copies and validity plus the item's own condition.</summary>
    internal static string Requirement(PermitItemTemplate item, AppLanguage language)
    {
        var parts = new List<LocalizedText>(4);
        switch (item.Form)
        {
            case DocumentForm.Original: parts.Add(new LocalizedText("Aslı", "Original")); break;
            case DocumentForm.Copy: parts.Add(new LocalizedText("Fotokopi", "Copy")); break;
            case DocumentForm.Notarized: parts.Add(new LocalizedText("Noter onaylı", "Notarized")); break;
        }
        // A single copy is the default and gets no text.
        if (item.Copies > 1) parts.Add(new LocalizedText($"{item.Copies} takım", $"{item.Copies} sets"));
        if (item.ValidityMonths > 0)
            parts.Add(new LocalizedText($"Son {item.ValidityMonths} ay", $"Last {item.ValidityMonths} months"));
        // The condition is free template text and is shown the same in both languages.
        if (item.Condition is { } condition) parts.Add(new LocalizedText(condition, condition));
        return string.Join(" · ", parts.Select(p => p.Get(language)));
    }
}
