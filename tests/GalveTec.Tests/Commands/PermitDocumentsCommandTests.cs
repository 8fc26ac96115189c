/*
 * Runs the permit documents command with a scripted checklist dialog installed on the shared
 * runtime hook. The dialog edits the first row of the model it is shown, recomputes, and returns
 * the chosen confirm flag. The tests check that a confirmed edit is saved into the project and
 * survives a reload. They also check that a cancelled dialog leaves the document unmodified, and
 * that a read-only file or a missing dialog each fail with their own message.
 */
using GalveTec.Contracts.PermitDocuments;
using GalveTec.Core.PermitDocuments;
using GalveTec.Revit.Adapter.Commands;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Tests.Commands;

/// <summary>
/// Same collection as the other tests that set static runtime hooks, so none of them overlap.
/// </summary>
[Collection(RuntimeCollection.Name)]
public sealed class PermitDocumentsCommandTests
{
    /// <summary>The checklist dialog as the add-in hands it in (GalveTecRuntime.PermitDialog): marks the first row received.</summary>
    private sealed class ReceivingDialog(bool confirm) : IPermitChecklistDialog
    {
        public PermitDialogModel? Shown { get; private set; }

        public bool ShowFor(PermitDialogModel model, nint ownerWindow)
        {
            Shown = model;
            // Sets the status and note as a user would, then calls Recompute with the rows so the
            // model's derived state reflects the edit before the command reads it.
            model.Rows[0].StatusIndex = (int)DocumentStatus.Received;
            model.Rows[0].Note = "aslı geldi";
            model.Recompute(model.Rows);
            // The constructor flag decides whether the command sees a confirmation or a cancel.
            return confirm;
        }
    }

    [Fact]
    public void SavesTheEditedChecklistInTheProject_AndOpensTheDocumentsFolderBesideIt()
    {
        var revit = CommandHarness.Open("PermitDocuments");
        var dialog = new ReceivingDialog(confirm: true);
        GalveTecRuntime.PermitDialog = dialog;

        var run = revit.Run(new PermitDocumentsCommand());

        // The documents folder sits beside the project file under a fixed name and is created by
        // the run.
        var folder = Path.Combine(revit.Folder, "Ruhsat Evraklari");
        Assert.Equal(folder, dialog.Shown!.Files!.BaseFolder);
        Assert.True(run.Result.Success);
        // Only the message shape is pinned; the ready counts may be any numbers.
        Assert.Matches(@"^Checklist saved to the project: \d+ / \d+ ready\.$", run.Result.Message.En);
        Assert.True(Directory.Exists(folder));
        // Reload reopens the saved project, so finding the entry proves it was persisted; only the
        // edited row becomes an entry.
        var entry = Assert.Single(PermitChecklistStorage.Load(revit.Reload())!.Entries);
        Assert.Equal((dialog.Shown.Rows[0].ItemId, DocumentStatus.Received, "aslı geldi"), (entry.ItemId, entry.Status, entry.Note));
    }

    [Fact]
    public void DialogCancelled_WritesNothing()
    {
        var revit = CommandHarness.Open("PermitDocuments");
        GalveTecRuntime.PermitDialog = new ReceivingDialog(confirm: false);

        var run = revit.Run(new PermitDocumentsCommand());

        Assert.True(run.Result.IsCancelled);
        Assert.Null(PermitChecklistStorage.Load(revit.Document));
        // IsModified staying false shows the cancelled run changed nothing in the document.
        Assert.False(revit.Document.IsModified);
    }

    [Theory]
    [InlineData("ReadOnly", true, "The document checklist is kept only in an editable project file.")]
    [InlineData("PermitDocuments", false, "The Permit Documents window could not start in this session.")]
    public void ReadOnlyDocumentOrMissingDialog_Fails(string model, bool withDialog, string expected)
    {
        var revit = CommandHarness.Open(model);
        // A null dialog gives the "could not start" case; the read-only model fails even with a
        // dialog present.
        GalveTecRuntime.PermitDialog = withDialog ? new ReceivingDialog(confirm: true) : null;

        var run = revit.Run(new PermitDocumentsCommand());

        Assert.Equal((false, expected), (run.Result.Success, run.Result.Message.En));
    }
}
