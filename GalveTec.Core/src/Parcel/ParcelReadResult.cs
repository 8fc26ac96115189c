namespace GalveTec.Core.Parcel;

/// <summary>
/// Parsel okumasının sonucu: başarılıysa plan, değilse hata türü ve ayrıntı.
/// </summary>
public sealed record ParcelReadResult(ParcelPlan? Plan, ParcelReadError Error, string? Detail)
{
    /// <summary>
    /// Both checks are needed: a result built directly with a plan but a non-None error still
    /// counts as invalid.
    /// </summary>
    public bool IsValid => Error == ParcelReadError.None && Plan is not null;

    /// <summary>
    /// Failures never carry a plan, so IsValid is false for every result made here.
    /// </summary>
    internal static ParcelReadResult Failed(ParcelReadError error, string? detail = null)
        => new(null, error, detail);
}
