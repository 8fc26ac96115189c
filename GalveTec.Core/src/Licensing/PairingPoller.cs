using GalveTec.Contracts.Localization;

namespace GalveTec.Core.Licensing;

/// <summary>Cihaz eşleme oturumunun bilgisi — kod gösterilecek, kullanıcı nereye gideceğini bilecek.</summary>
/// <param name="Code">Kullanıcının arayüzde gireceği kod.</param>
/// <param name="VerificationUrl">Kullanıcının kodu gireceği adres.</param>
/// <param name="PollSeconds">Durumun sorulacağı aralık.</param>
/// <param name="ValiditySeconds">Bu süre aşılırsa açık eşleme oturumu artık geçerli değildir.</param>
public sealed record PairingStart(string Code, string VerificationUrl, int PollSeconds, int ValiditySeconds);

/// <summary>Eşleme başlatılamadıysa UI'da gösterilecek cümleyi de taşır.</summary>
public sealed record PairingStartResult(PairingStart? Start, LocalizedText? Message);

/// <summary>Cihaz eşleme döngüsünün sonucu.</summary>
/// <param name="State">Eşleme durumu.</param>
/// <param name="LicenseKey">Lisans anahtarı; yoksa boş.</param>
/// <param name="RenewalToken">Yenileme belirteci; yoksa boş.</param>
/// <param name="Account">Hesap etiketi; yoksa boş.</param>
/// <param name="Message">Duruma karşılık gelen cümle; yoksa boş.</param>
public sealed record PairingResult(
    PairingState State,
    string LicenseKey = "",
    string RenewalToken = "",
    string Account = "",
    LocalizedText? Message = null);

/// <summary>Hesap üzerinden anahtar yenileme denemesinin sonucu.</summary>
/// <param name="Message">Varsa başarısızlığın nedeni.</param>
/// <param name="Revoked">Anahtarın hesaptan kaldırıldığını bildirir. <c>Succeeded</c>'in tersi değildir.</param>
public sealed record AccountRenewalResult(
    string Key = "",
    string Token = "",
    LocalizedText? Message = null,
    bool Revoked = false)
{
    /// <summary>Anahtar ve belirteç ikisi de boş değilse <see langword="true"/>.</summary>
    public bool Succeeded => Key.Length > 0 && Token.Length > 0;
}
