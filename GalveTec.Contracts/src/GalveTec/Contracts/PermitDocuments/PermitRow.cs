using System;
using System.Collections.Generic;

namespace GalveTec.Contracts.PermitDocuments
{
    /// <summary>One attached file of a permit row: its path relative to the base folder, its hash,
    /// its shown label and its issue date.</summary>
    public sealed record PermitRowFile(
        string RelativePath,
        string Sha256,
        string Label,
        bool HasProblem,
        DateTime? IssueDate);

    /// <summary>One editable grid row of the permit document dialog.</summary>
    public sealed class PermitRow
    {
        public string ItemId { get; set; } = string.Empty;
        public string GroupId { get; set; } = string.Empty;
        public string GroupTitle { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Requirement { get; set; } = string.Empty;
        public int StatusIndex { get; set; }
        public bool HasExpiry { get; set; }
        public bool RequiresSignature { get; set; }
        public bool Signed { get; set; }
        public DateTime? IssueDate { get; set; }
        public string Note { get; set; } = string.Empty;
        public int Copies { get; set; } = 1;
        public bool NotApplicable { get; set; }
        public bool IsDrawing { get; set; }
        public IReadOnlyList<PermitRowFile> Files { get; set; } = Array.Empty<PermitRowFile>();
        public string FileLabel { get; set; } = string.Empty;

        /// <summary>True when at least one file is attached.</summary>
        public bool HasFile => Files.Count > 0;

        // Set by the live evaluation.
        public bool IsReady { get; set; }
        public bool IsExpired { get; set; }
        public string StateText { get; set; } = string.Empty;
    }

    /// <summary>Shows the permit checklist dialog; true when the user confirmed.</summary>
    public interface IPermitChecklistDialog
    {
        bool ShowFor(PermitDialogModel model, nint ownerWindow);
    }
}
