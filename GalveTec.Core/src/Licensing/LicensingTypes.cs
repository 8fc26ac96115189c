namespace GalveTec.Core.Licensing;

/// <summary>Product packages; Unlicensed also stands for any unrecognised package name.</summary>
public enum Package
{
    Unlicensed,
    Trial,
    Turkish,
}

public enum LicenseState
{
    Unlicensed,
    Licensed,
    Invalid,
    OtherMachine,
    NotStarted,
    Expired,
    OfflinePermitExpired,
}

public enum PairingState
{
    Pending,
    Approved,
    Rejected,
    Expired,
    LicenseRequired,
    Error,
}
