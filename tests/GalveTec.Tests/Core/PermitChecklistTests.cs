/*
 * Tests the permit checklist flow. PermitChecklist is built from a template, and
 * PermitDialogMapper turns it into dialog rows, marks rows as requested, applies the edits back
 * and produces a summary. PermitChecklistEvaluator works out validity, signature state and
 * readiness for each item against a given day, and the JSON round trip moves legacy single-file
 * fields onto a file list. Apply must run before Evaluate so that the evaluation sees the row
 * edits.
 */
using GalveTec.Contracts.Localization;
using GalveTec.Contracts.PermitDocuments;
using GalveTec.Core.PermitDocuments;

namespace GalveTec.Tests;

public sealed class PermitChecklistTests
{
    /// <summary>
    /// A fixed day keeps the expiry results independent of the clock.
    /// </summary>
    private static readonly DateOnly Today = new(2026, 3, 1);

    [Fact]
    public void DialogRows_ApplyBackOnlyTouchedRows_AndEvaluateReadiness()
    {
        var checklist = PermitChecklist.FromTemplate(PermitTemplates.Yalova);
        var rows = PermitDialogMapper.BuildRows(checklist, AppLanguage.English);
        PermitRow Row(string id) => rows.Single(r => r.ItemId == id);
        Row("owner.zoning_status").StatusIndex = (int)DocumentStatus.Received;
        Row("owner.zoning_status").IssueDate = new DateTime(2026, 1, 10);
        Row("owner.deed_copy").StatusIndex = (int)DocumentStatus.Submitted;
        Row("owner.power_of_attorney").NotApplicable = true;

        // MarkRequested reports 2 rows. Apply then writes back only the rows that were touched, so
        // the checklist holds 3 edited plus 2 requested entries, 5 in all.
        var requested = PermitDialogMapper.MarkRequested(rows, "accountant");
        PermitDialogMapper.Apply(rows, checklist, DateTime.UtcNow);
        var evaluation = PermitChecklistEvaluator.Evaluate(checklist, Today);

        Assert.Equal(2, requested);
        Assert.Equal(5, checklist.Entries.Count);
        // The zoning status expires one year after its issue date.
        Assert.Equal(new DateOnly(2027, 1, 10), evaluation.Groups[1].Items.Single(i => i.Item.Id == "owner.zoning_status").ExpiresOn);
        // The required count leaves out the one row marked not applicable.
        Assert.Equal((2, PermitTemplates.Yalova.AllItems.Count() - 1), (evaluation.ReadyCount, evaluation.RequiredCount));
        Assert.StartsWith($"2 / {evaluation.RequiredCount} documents ready", PermitDialogMapper.Recompute(rows, checklist, Today, AppLanguage.English));
        // The folder name starts from the group's position, so the second group gets "02_".
        Assert.Equal("02_MalSahibiEvraklari", PermitChecklistEvaluator.FolderName(PermitTemplates.Yalova, PermitTemplates.Yalova.Groups[1]));
    }

    [Theory]
    [InlineData("expired", ValidityState.Expired, SignatureState.NotRequired, false)]
    [InlineData("expiry-day", ValidityState.ExpiringSoon, SignatureState.NotRequired, true)]
    [InlineData("no-date", ValidityState.Unknown, SignatureState.NotRequired, false)]
    [InlineData("requested", ValidityState.Valid, SignatureState.NotRequired, false)]
    [InlineData("unsigned", ValidityState.Valid, SignatureState.Unsigned, false)]
    [InlineData("one-signer-missing", ValidityState.Valid, SignatureState.Partial, false)]
    [InlineData("invalid-seal", ValidityState.Valid, SignatureState.Invalid, false)]
    [InlineData("signed", ValidityState.Valid, SignatureState.Signed, true)]
    public void Evaluate_ItemIsReadyOnlyWhenReceivedInDateAndSigned(string fault, ValidityState validity, SignatureState signature, bool ready)
    {
        var signed = fault is "unsigned" or "one-signer-missing" or "invalid-seal" or "signed";
        // The item is valid for 12 months, and a signature is required only in the four signing
        // cases.
        var item = new PermitItemTemplate("g.i", "İmar Durumu", ValidityMonths: 12, RequiresSignature: signed);
        var checklist = PermitChecklist.FromTemplate(new PermitTemplate("t", "t", [new PermitGroupTemplate("g", "G", [item])]));
        var entry = checklist.Entry("g.i");
        entry.Status = fault == "requested" ? DocumentStatus.Requested : DocumentStatus.Received;
        // "expired" was issued more than 12 months before Today, while "expiry-day" was issued
        // exactly 12 months before: it reads as ExpiringSoon yet still counts as ready.
        entry.IssueDate = fault switch { "expired" => new(2025, 2, 28), "expiry-day" => new(2025, 3, 1), "no-date" => null, _ => new(2026, 1, 1) };
        if (fault is "one-signer-missing" or "signed")
            entry.RequiredSigners = ["Mimar", "Mühendis"];
        // Signer names are matched ignoring case ("mimar" against "Mimar"). A signature whose flag
        // is false makes the state Invalid, and with one of two signers present the state is
        // Partial.
        if (fault != "unsigned")
            entry.Signatures = fault switch
            {
                "one-signer-missing" => [new("mimar", DateTime.UtcNow, true)],
                "invalid-seal" => [new("Mimar", DateTime.UtcNow, false)],
                "signed" => [new("mimar", DateTime.UtcNow, true), new("mühendis", DateTime.UtcNow, true)],
                _ => [],
            };

        var evaluated = Assert.Single(PermitChecklistEvaluator.Evaluate(checklist, Today).Groups[0].Items);

        Assert.Equal((validity, signature, ready), (evaluated.Validity, evaluated.Signature, evaluated.IsReady));
    }

    [Fact]
    public void FromJson_MovesLegacyPathAndDateOntoFiles_AndRefreshesDrawingFlags()
    {
        // Every item's drawing flag is cleared before saving, and the entry is filled through the
        // legacy FilePath, FileSha256 and IssueDate fields.
        var saved = PermitChecklist.FromTemplate(PermitTemplates.Yalova with
        {
            Groups = PermitTemplates.Yalova.Groups.Select(g => g with { Items = g.Items.Select(i => i with { IsDrawing = false }).ToList() }).ToList(),
        });
        var entry = saved.Entry("owner.zoning_status");
        entry.FilePath = "02_MalSahibiEvraklari/imar.pdf";
        entry.FileSha256 = "abc";
        entry.IssueDate = new DateOnly(2025, 6, 1);

        var loaded = PermitChecklist.FromJson(saved.ToJson());

        var moved = Assert.Single(loaded.Entries);
        // On loading, the legacy fields become one LinkedFile and are cleared; the drawing flags
        // again match PermitTemplates.Yalova, and an unknown item id throws ArgumentException.
        Assert.Equal(new LinkedFile("02_MalSahibiEvraklari/imar.pdf", "abc", new DateOnly(2025, 6, 1)), Assert.Single(moved.Files));
        Assert.Equal((null, null, (DateOnly?)null), (moved.FilePath, moved.FileSha256, moved.IssueDate));
        Assert.Equal(PermitTemplates.Yalova.AllItems.Count(i => i.IsDrawing), loaded.Template.AllItems.Count(i => i.IsDrawing));
        Assert.Throws<ArgumentException>(() => loaded.Entry("yok.boyle"));
    }
}
