using System;
using System.Collections.Generic;

namespace GalveTec.Contracts.PermitDocuments
{
    /// <summary>
    /// Action group for the per-row attachment file column. Files live
    /// under <see cref="BaseFolder"/>. A null <see cref="PermitDialogModel.Files"/>
    /// means the dialog has no file column.
    /// </summary>
    public sealed record PermitFileActions(
        string BaseFolder,
        string AttachLabel,
        string DetachLabel,
        Action<PermitRow, IReadOnlyList<string>> Attach,
        Action<PermitRow, PermitRowFile> Detach,
        Action EnsureFolders,
        Func<PermitRow, IReadOnlyList<string>> PrintableFiles);

    /// <summary>
    /// One section of the report-request panel (e.g. "Material Report" /
    /// "Welding Report") and the group id its request rows are
    /// filed under.
    /// </summary>
    public sealed record PermitReportTarget(string GroupId, string Title);

    /// <summary>
    /// Report panel behaviour for permit dialogs that share the Report
    /// Request UX. A null <see cref="PermitDialogModel.Report"/> means the
    /// dialog has no report panel.
    /// </summary>
    public sealed record PermitReportActions(
        IReadOnlyList<PermitReportTarget> Targets,
        // Builds the request text for the given group.
        Func<string, string> BuildText,
        // (dailyFolder, text) -> saved file path.
        Func<string, string, string> Save,
        // (filePath) -> rows marked requested.
        Func<string, int> MarkRequested);

    /// <summary>
    /// Everything a permit dialog needs: its title, status labels, rows,
    /// a recompute callback, and the optional file and report actions.
    /// <see cref="FilesDisabledReason"/> carries a message shown when the
    /// file column cannot be used.
    /// </summary>
    public sealed record PermitDialogModel(
        string Title,
        IReadOnlyList<string> StatusLabels,
        IReadOnlyList<PermitRow> Rows,
        Func<IReadOnlyList<PermitRow>, string> Recompute,
        PermitFileActions Files = null,
        string FilesDisabledReason = null,
        PermitReportActions Report = null);
}
