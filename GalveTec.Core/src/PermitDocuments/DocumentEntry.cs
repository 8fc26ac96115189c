using System.Text.Json.Serialization;
using GalveTec.Core.ProjectInfo;

namespace GalveTec.Core.PermitDocuments;

/// <summary>One permit document.</summary>
public sealed class DocumentEntry
{
    public string ItemId { get; set; } = "";

    /// <summary>
    /// This status is held separately from NotApplicable and from the file list; nothing in this
    /// class keeps them in step.
    /// </summary>
    public DocumentStatus Status { get; set; }

    /// <summary>True when this document is not needed for this project at all; the entry is kept rather than deleted.</summary>
    public bool NotApplicable { get; set; }

    /// <summary>Everything ever linked, oldest first; the last is current. Empty before the first link.</summary>
    public List<LinkedFile> Files { get; set; } = new();

    /// <summary>What the linked file says its date is. Where a date was read from the file and written here, the file's own
    /// entry carries <see cref="LinkedFile.IssueDate"/> as well, and the copy on the entry is how the matrix and the
    /// checklist see it without reading the whole file list.</summary>
    public DateOnly? IssueDate { get; set; }

    public string? Note { get; set; }

    public decimal? Fee { get; set; }

    /// <summary>The current file's path on disk; left out of the saved project when not set.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? FilePath { get; set; }

    /// <summary>The fingerprint of the file at <see cref="FilePath"/> where it was read; left out of the saved project when
    /// not set.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? FileSha256 { get; set; }

    /// <summary>What the rule reads as this document's date: the current file's own date, or the entry's where nothing is
    /// linked yet.</summary>
    [JsonIgnore]
    public DateOnly? EffectiveIssueDate =>
        Files.Count > 0 ? Files[^1].IssueDate : IssueDate;

    [JsonIgnore]
    public LinkedFile? CurrentFile => Files.Count > 0 ? Files[^1] : null;

    /// <summary>
    /// Signer names are plain strings, so they are matched against SignatureRecord.Signer by text.
    /// </summary>
    public List<string> RequiredSigners { get; set; } = new();

    public List<SignatureRecord> Signatures { get; set; } = new();
}

/// <summary>What a signature keeps after its file has moved or gone: the bytes behind it no longer exist, and without the
/// name and date the register reads as never having been signed.</summary>
public sealed record SignatureRecord(string Signer, DateTime SignedAtUtc, bool IsValid);
