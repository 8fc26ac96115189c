/*
 * Renews the stored key from the account server using the saved renewal token. The answer is
 * applied only if the connection in the license file has not changed since the request started. An
 * in-process flag allows one run at a time, and a file lock keeps other sessions out. Unless
 * forced, a run goes ahead only on the first check after construction or when renewal is due, and
 * never within fifteen minutes of the previous attempt.
 */
using GalveTec.Contracts.Localization;
namespace GalveTec.Core.Licensing;

/// <summary>
/// Bağlı hesabın yenileme jetonuyla lisans anahtarını sunucudan yeniler; sunucu iptal
/// ederse bu bilgisayardaki hesap girdisini siler.
/// </summary>
public sealed class LicenseRenewal
{
    private static readonly TimeSpan RetryDelay = TimeSpan.FromMinutes(15);
    /// <summary>
    /// 0 when idle and 1 while running. It is switched with Interlocked so concurrent calls return
    /// at once.
    /// </summary>
    private int _running;
    private readonly TimeProvider _clock;
    private LicenseManager _license;
    private long? _lastAttempt;
    /// <summary>
    /// Stays true until a renewal is applied, so the first automatic run contacts the server even
    /// when renewal is not otherwise due.
    /// </summary>
    private bool _startupCheckPending;

    public LicenseRenewal(LicenseManager manager) { _license = manager; _clock = TimeProvider.System; _startupCheckPending = true; }
    public LicenseRenewal(LicenseManager manager, TimeProvider clock) : this(manager) { _clock = clock; }

    public async Task<LicenseRenewalResult> RunAsync(string version, bool force = false, AccountClient? client = null, DateOnly? today = null, CancellationToken cancel = default)
    {
        if (Interlocked.CompareExchange(ref _running, 1, 0) != 0)
            return new(false, false, new LocalizedText("Lisans yenilemesi sürüyor; tamamlanmasını bekleyin.", "License renewal is in progress; wait for it to finish."));
        AccountClient? ownClient = null;
        try
        {
            using var fileLock = LicenseFileLock.Try(_license.FilePath, "yenileme");
            if (fileLock is null) return new(false, false, new LocalizedText("Başka bir Revit oturumu lisansı yeniliyor.", "Another Revit session is renewing the license."));
            _license.Reload();
            var day = today ?? LicenseCalendar.Today;
            if (_license.RenewalToken.Length == 0)
                return new(false, false, new LocalizedText("Önce Hesabımla Bağlan ile hesabınızı bu bilgisayara bağlayın.", "First connect your account to this computer with Connect with My Account."));
            // Example: not forced, startup check done, renewed today and active gives a skip. The
            // retry delay also holds back a pending startup check.
            if (!force && (!(_startupCheckPending || _license.IsRenewalDue(day)) || (_lastAttempt is { } tried && _clock.GetElapsedTime(tried) < RetryDelay)))
                return new(false, false, new LocalizedText("Otomatik lisans denetimi tamamlandı veya yeniden deneme zamanı gelmedi.", "The automatic license check is done or it is not yet time to retry."));
            // Recorded before the request, so failed or cancelled attempts also start the delay.
            _lastAttempt = _clock.GetTimestamp();
            var token = _license.RenewalToken;
            var stamp = _license.ConnectionStamp;
            var renewalClient = client ?? new AccountClient();
            // Only a client created here is disposed.
            ownClient = client is null ? renewalClient : null;
            var result = await renewalClient.RenewAsync(token, version, cancel);
            _license.Reload();
            // A connection change during the await means this reply belongs to an older
            // connection.
            if (_license.ConnectionStamp != stamp) return new(true, false, new LocalizedText("Hesap bağlantısı değişti; önceki yenileme yanıtı uygulanmadı.", "The account connection changed; the earlier renewal response was not applied."));
            if (result.Revoked) return new(true, false, _license.RevokeIfSame(stamp) ? result.Message : new LocalizedText("İptal kaydı yazılamadı veya hesap değişti; bağlantıyı denetleyin.", "The revocation could not be saved or the account changed; check the connection."));
            if (!result.Succeeded) return new(true, false, result.Message);
            var key = _license.RenewIfSame(stamp, result.Key, day, result.Token);
            if (key.IsValid) _startupCheckPending = false;
            if (!key.IsValid) return new(true, false, key.Message);
            // The day is pinned, but the moment still comes from the real clock.
            var status = _license.Status(day).ShortStatus;
            return new(true, true, new LocalizedText("Lisans yenilendi: " + status.Tr, "License renewed: " + status.En));
        }
        finally
        {
            ownClient?.Dispose();
            // The in-process flag is reset even when the request throws.
            Interlocked.Exchange(ref _running, 0);
        }
    }
}
