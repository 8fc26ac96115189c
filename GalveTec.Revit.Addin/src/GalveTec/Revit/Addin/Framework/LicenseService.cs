using System.IO;
using System.Threading.Tasks;
using System.Windows.Threading;
using Autodesk.Revit.UI;
using GalveTec.Contracts.Localization;
using GalveTec.Contracts.Services;
using GalveTec.Core.Licensing;
using GalveTec.Core.Interface;
using GalveTec.Core.Updates;
using GalveTec.DilPaketi;
using GalveTec.Revit.UI.Windows;

namespace GalveTec.Revit.Addin.Framework;

/// <summary>
/// Lisansın oturum içindeki durumunu yönetir: açılışta ve periyodik olarak
/// yeniler, güncellemeleri denetler ve Revit'in bir sonraki açılışta okuyacağı
/// dil ayarını lisans durumuna göre eşler.
/// </summary>
internal sealed class LicenseService : ILicenseStatus
{
    private static readonly TimeSpan RenewalInterval = TimeSpan.FromMinutes(30);

    private readonly LicenseManager _manager = new();
    private readonly LicenseRenewal _renewal;
    private readonly IAppLogger _logger;
    private readonly AppLanguage _language;
    private readonly bool _turkishSession;
    private readonly bool _enforced;
    private Dispatcher? _dispatcher;
    private DispatcherTimer? _timer;
    private bool _lastActive;

    public LicenseService(IAppLogger logger, AppLanguage language, bool turkishSession, bool enforced, string revitVersion)
    {
        // The Revit.ini path is built from the version string, for example "2024" gives "Autodesk
        // Revit 2024" under AppData.
        RevitIni = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "Revit", "Autodesk Revit " + revitVersion, "Revit.ini");
        _enforced = enforced;
        _renewal = new LicenseRenewal(_manager);
        _logger = logger;
        _language = language;
        _turkishSession = turkishSession;
        // The state is read again in Start; this first value only covers calls made before Start.
        _lastActive = IsActive;
    }

    /// <summary>
    /// Lisansın şu an geçerli olup olmadığı. Kilit devre dışıysa (geliştirme
    /// derlemesi) her zaman etkin sayılır.
    /// </summary>
    public bool IsActive => !_enforced || Status().IsActive;

    /// <summary>Kullanıcının AppData altındaki Revit.ini dosyası (Revit'in dil ayarını tutar).</summary>
    private string RevitIni { get; }

    public void ShowWindow(IntPtr owner) => ShowWindow(owner, null);

    // Arayüz dil tercihi değişince Revit dil ayarı yeniden eşlenir.
    public void InterfacePreferenceChanged() => SyncRevitLanguage(IsActive, newlyActivated: true);

    private void ShowWindow(IntPtr owner, LocalizedText? notice)
    {
        LicenseWindow.ShowFor(_manager, _renewal, _language, owner, notice);
        Changed();
    }

    public void Start(IntPtr mainWindow)
    {
        // The dispatcher is captured here, so Start must run on the UI thread; background work
        // posts back to it.
        _dispatcher = Dispatcher.CurrentDispatcher;
        var summary = Status();
        _lastActive = IsActive;
        _logger.Info($"Lisans: {summary.State} ({summary.ShortStatus.Tr}); makine {_manager.Machine}; Türkçe oturum: {_turkishSession}; kilit: {(_enforced ? "açık" : "kapalı (geliştirme)")}");

        // With the lock off, no renewal, update check, window or timer runs.
        if (!_enforced)
            return;

        // Revit'in bir sonraki açılıştaki dil ayarı lisans durumuna göre eşlenir.
        SyncRevitLanguage(summary.IsActive, newlyActivated: false);

        // Yenileme ve güncelleme denetimi ağ gerektirir; açılışı bekletmesin.
        _dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
        {
            // The tasks are not awaited; each one catches and logs its own exceptions.
            _ = RenewInBackgroundAsync();
            _ = CheckUpdatesInBackgroundAsync(mainWindow);
        });

        // The notice text depends on whether this session is in Turkish: in Turkish it warns that
        // Revit will open in English next time.
        if (!summary.IsActive)
        {
            ShowWindow(mainWindow, _turkishSession
                ? new LocalizedText("Türkçe arayüz ve GalveTec komutları lisans ister. Lisans etkinleşmezse Revit bir sonraki açılışta İngilizce açılır.", "The Turkish interface and GalveTec commands require a license. Unless it is activated, Revit opens in English next time.")
                : new LocalizedText("Türkçe arayüz ve GalveTec komutları lisans ister. Hesabınızla bağlanarak 90 günlük denemeyi başlatabilirsiniz.", "The Turkish interface and GalveTec commands require a license. Connect your account to start the 90-day trial."));
        }

        // Lisans durumu oturum boyunca değişebilir; periyodik olarak yenilenir.
        _timer = new DispatcherTimer(DispatcherPriority.Background) { Interval = RenewalInterval };
        // A new renewal starts every 30 minutes even if the last one is still running.
        _timer.Tick += (_, _) => _ = RenewInBackgroundAsync();
        _timer.Start();
    }

    public void Stop()
    {
        _timer?.Stop();
        // The language setting is synced on shutdown too, so the next start reflects the latest
        // license state.
        SyncRevitLanguage(IsActive, newlyActivated: false);
    }

    private LicenseSummary Status()
    {
        try
        {
            // If reading fails, an Invalid summary is returned instead, so callers treat an unreadable
            // license as inactive.
            return _manager.Status();
        }
        catch (Exception ex)
        {
            _logger.Error("Lisans durumu okunamadı.", ex);
            return new LicenseSummary(LicenseState.Invalid, Package.Unlicensed, "", "", null, null,
                new LocalizedText("Lisans durumu okunamadı.", "The license status could not be read."));
        }
    }

    private async Task RenewInBackgroundAsync()
    {
        try
        {
            var result = await _renewal.RunAsync(ProductInfo.Version);
            if (result.Checked)
            {
                _logger.Info("Lisans yenileme: " + (result.Succeeded ? "başarılı" : "başarısız") + " — " + result.Message.Tr);
            }

            // Durum değiştiyse Revit dil ayarını eşle.
            OnUiThread(Changed);
        }
        catch (Exception ex)
        {
            _logger.Warn("Lisans yenilemesi başarısız.", ex);
        }
    }

    /// <summary>
    /// Yeni sürüm varsa sürüm başına bir kez bildirir ve indirme sayfasını
    /// açmayı önerir.
    /// </summary>
    private async Task CheckUpdatesInBackgroundAsync(IntPtr mainWindow)
    {
        try
        {
            var settings = UpdateSettings.Load(logger: _logger);
            var result = await AutoUpdate.RunAsync(settings, ProductInfo.Version, DateTime.Now, logger: _logger);
            // No notice is shown unless the result asks for one and carries a version.
            if (!result.ShowNotice || result.NewVersion is not { } version)
                return;

            OnUiThread(() =>
            {
                // The version is marked as shown before asking, so closing the dialog still counts
                // as one notice.
                settings.MarkShown(version);
                var open = GalveTecDialog.Ask(mainWindow, "GalveTec",
                    _language == AppLanguage.Turkish
                        ? "GalveTec for Revit'in yeni sürümü yayımlandı: " + version + " (yüklü: " + ProductInfo.Version + ")."
                        : "A new version of GalveTec for Revit is available: " + version + " (installed: " + ProductInfo.Version + ").",
                    _language == AppLanguage.Turkish ? "İndirme sayfasını aç" : "Open download page",
                    _language == AppLanguage.Turkish ? "Sonra" : "Later");
                if (open)
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://vendor.example/indir") { UseShellExecute = true });
            });
        }
        catch (Exception ex)
        {
            _logger.Warn("Otomatik güncelleme denetimi başarısız.", ex);
        }
    }

    private void OnUiThread(Action action)
    {
        // Before Start there is no dispatcher yet, so the action runs right away on the calling
        // thread.
        if (_dispatcher == null || _dispatcher.CheckAccess())
            action();
        else
            _dispatcher.BeginInvoke(action);
    }

    // Lisans durumu değiştiyse günlüğe yazar ve Revit dil ayarını eşler.
    private void Changed()
    {
        var active = IsActive;
        if (active != _lastActive)
        {
            _logger.Info("Lisans durumu değişti: " + (active ? "etkin" : "etkin değil"));
        }

        // This is true only on the step from inactive to active; that flag can change the language
        // choice.
        var newlyActivated = active && !_lastActive;
        _lastActive = active;
        SyncRevitLanguage(active, newlyActivated);
    }

    /// <summary>
    /// Revit'in açılışta okuyacağı dil ayarını lisansa göre eşler. Hangi dilin
    /// seçileceğine DilSecimi.LisansaGoreDil karar verir; null dönerse ayara
    /// dokunulmaz. NLD seçilirse önce ENU dizin bölümü NLD'ye kopyalanır.
    /// </summary>
    private void SyncRevitLanguage(bool active, bool newlyActivated)
    {
        if (!_enforced)
            return; // geliştirme derlemesi: kilit devre dışı, dil tercihine ellenmez

        try
        {
            // With no Revit.ini yet, nothing is written; the file is only edited, never created.
            if (!File.Exists(RevitIni))
                return;

            var kayitli = DilSecimi.AyardanOku(RevitIni);
            var tercih = DilSecimi.LisansaGoreDil(
                active && InterfaceSettings.TurkishPreferred(), newlyActivated,
                PackReady(), kayitli);
            if (tercih == null)
                return;

            // The ENU directory section is copied first, so Revit still finds its paths once NLD
            // is the chosen language.
            if (tercih == "NLD")
                DilSecimi.DizinBolumunuKopyala(RevitIni, "ENU", "NLD");

            if (DilSecimi.AyariKur(RevitIni, tercih))
                _logger.Info($"Revit dil ayarı: {kayitli ?? "yok"} → {tercih} (lisans {(active ? "etkin" : "yok")}); bir sonraki açılışta geçerli.");
        }
        catch (Exception ex)
        {
            _logger.Warn("Revit dil ayarı yazılamadı: " + RevitIni, ex);
        }
    }

    private static bool PackReady()
    {
        var klasor = SurumDenetimi.CalisanRevitKlasoru();
        // Item1 is the pack state; only a matching pack counts as ready.
        return klasor != null && SurumDenetimi.Denetle(klasor).Item1 == PaketDurumu.Uyumlu;
    }

}
