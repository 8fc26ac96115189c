namespace GalveTec.Core.PermitDocuments;

/// <summary>
/// A file linked to a checklist item: its path relative to the job folder, its SHA-256 and its issue date.
/// </summary>
public sealed record LinkedFile(
    string RelativePath,
    string Sha256,
    DateOnly? IssueDate = null);
