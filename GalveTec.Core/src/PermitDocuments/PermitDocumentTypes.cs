namespace GalveTec.Core.PermitDocuments;

/// <summary>A document's progress; the declaration order is the dialog's combobox order.</summary>
public enum DocumentStatus
{
    Missing,
    Requested,
    Received,
    AtSignature,
    Submitted,
}

/// <summary>The form a document must be submitted in.</summary>
public enum DocumentForm
{
    Any,
    Original,
    Copy,
    Notarized,
}

/// <summary>An attached file against the disk: no path, not found, hash differs, or fine.</summary>
public enum LinkedFileState
{
    None,
    Missing,
    Changed,
    Ok,
}

public enum ValidityState
{
    NotApplicable,
    Unknown,
    Expired,
    ExpiringSoon,
    Valid,
}

public enum SignatureState
{
    NotRequired,
    Unsigned,
    Partial,
    Invalid,
    Signed,
}
