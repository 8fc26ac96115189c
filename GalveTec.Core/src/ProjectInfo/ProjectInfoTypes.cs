namespace GalveTec.Core.ProjectInfo;

/// <summary>Gerçek (real) or tüzel (legal) person; Gercek is the default.</summary>
public enum PersonKind
{
    Gercek,
    Tuzel,
}

public enum IdNumberState
{
    Valid,
    Empty,
    NotDigits,
    WrongLength,
    ChecksumFailed,
}

public enum ShareProblem
{
    NameMissing,
    DenominatorInvalid,
    NumeratorInvalid,
    IdNumberInvalid,
    IdNumberDuplicated,
    TooLargeToAdd,
    TotalBelowWhole,
    TotalAboveWhole,
}

/// <summary>The construction contract between the land owner and the contractor.</summary>
public enum ContractKind
{
    None,
    FlatForLand,
    BuiltByOwner,
    BuildAndSell,
    RevenueShare,
}

public enum ContractProblem
{
    SharesMissing,
    ShareUnreadable,
    TotalNotWhole,
}

/// <summary>Yapı nizamı.</summary>
public enum BuildingOrder
{
    Unspecified,
    Ayrik,
    Bitisik,
    Blok,
    Ikiz,
}

public enum ZoningWarning
{
    ParcelAreaMissing,
    TaksOutOfRange,
    KaksNotPositive,
    KaksBelowTaks,
}
