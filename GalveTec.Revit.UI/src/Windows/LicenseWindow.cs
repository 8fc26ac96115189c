/*
 * Shows a modal WPF window with the license state and runs the account actions: device pairing,
 * renewal, disconnecting, saving a key by hand and checking for updates. The constructor builds
 * the layout once and keeps the controls in fields. Refresh then repaints the status text from the
 * manager and enables Disconnect and Renew according to the tokens the manager holds. Each action
 * calls the manager, the renewal service or the account client, reports through the single message
 * line and ends with a repaint. The async actions disable the busy buttons while they run. A
 * pairing attempt is tracked by one shared cancellation source, which the pairing panel's Cancel
 * button, a new connect or closing the window can trigger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using GalveTec.Contracts.Localization;
using GalveTec.Core.Licensing;
using GalveTec.Core.Updates;
using LicenseManager = GalveTec.Core.Licensing.LicenseManager;

namespace GalveTec.Revit.UI.Windows;

/// <summary>
/// The license window. Shows the license state and the account actions:
/// connecting an account (device pairing), renewing, disconnecting, checking for updates.
/// </summary>
/// <remarks>
/// Everything the window prints goes through <see cref="T(string,string)"/>: the Turkish
/// surface follows the language the user decided on, and a window he did not start in Turkish
/// never shows Turkish text.
/// </remarks>
public sealed class LicenseWindow : Window
{
    private static readonly Brush ActiveBrush = new SolidColorBrush(Color.FromRgb(30, 123, 52));
    private static readonly Brush InactiveBrush = new SolidColorBrush(Color.FromRgb(176, 42, 30));
    private readonly LicenseManager _manager;
    private readonly LicenseRenewal _renewal;
    private readonly AppLanguage _language;
    /// <summary>
    /// Cancellation source of the running pairing, or null when none runs; ConnectAsync replaces
    /// it, and the Cancel button and the Closing handler cancel whatever is current.
    /// </summary>
    private CancellationTokenSource _pairing;
    private readonly TextBlock _status;
    private readonly TextBlock _description;
    private readonly TextBlock _account;
    private readonly TextBlock _message;
    private readonly TextBlock _code;
    private readonly Border _pairingPanel;
    private readonly TextBox _keyBox;
    /// <summary>
    /// Filled by BusyButton; Busy flips all of them together so no second action starts while one
    /// is awaiting.
    /// </summary>
    private readonly List<Button> _busyButtons = new();
    /// <summary>
    /// Assigned by the layout helpers the constructor calls, so they can't be readonly; Refresh
    /// uses _disconnect and _renew, so Buttons() must have run before the first Refresh.
    /// </summary>
    private Button _connect;
    private Button _disconnect;
    private Button _renew;
    private Button _openBrowser;
    /// <summary>
    /// Stays empty until a pairing starts; OpenUrl rejects an empty string, so "Open the page
    /// again" does nothing before then.
    /// </summary>
    private string _verificationUrl = "";

    private LicenseWindow(LicenseManager manager, LicenseRenewal renewal, AppLanguage language)
    {
        _manager = manager;
        _renewal = renewal;
        _language = language;

        Title = T("GalveTec Lisans", "GalveTec License");
        Width = 560;
        // Width is fixed and height follows the content, so showing or collapsing the pairing
        // panel or opening the key expander resizes the window.
        SizeToContent = SizeToContent.Height;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        BrandIcon.Apply(this);

        _status = new TextBlock { FontSize = 16, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
        _description = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) };
        _account = new TextBlock { TextWrapping = TextWrapping.Wrap };
        _message = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 10, 0, 0) };
        _code = new TextBlock { FontSize = 26, FontWeight = FontWeights.Bold, FontFamily = new FontFamily("Consolas") };
        // Collapsed until ConnectAsync receives a code, and collapsed again whenever that method
        // ends.
        _pairingPanel = new Border { Visibility = Visibility.Collapsed };
        _keyBox = new TextBox { Height = 70, TextWrapping = TextWrapping.Wrap, AcceptsReturn = true, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };

        var stack = new StackPanel { Margin = new Thickness(18) };
        stack.Children.Add(_status);
        stack.Children.Add(_description);
        stack.Children.Add(new Separator { Margin = new Thickness(0, 12, 0, 12) });
        stack.Children.Add(_account);
        stack.Children.Add(MachineRow());
        stack.Children.Add(PairingPanel());
        stack.Children.Add(KeyExpander());
        stack.Children.Add(_message);
        stack.Children.Add(Buttons());
        Content = stack;

        // Stops a running pairing loop (through OperationCanceledException in ConnectAsync)
        // instead of letting it poll after the window is gone.
        Closing += (_, _) => _pairing?.Cancel();
        // First paint passes no wasActive, so it never writes the message line.
        Refresh();
    }

    /// <summary>
    /// Opens the license window as a modal over the given Revit window.
    /// <paramref name="notice"/> is the sentence shown on opening; when it carries its
    /// translations the window renders it in <paramref name="language"/>.
    /// </summary>
    public static void ShowFor(LicenseManager manager, LicenseRenewal renewal, AppLanguage language,
                               IntPtr ownerWindow, LocalizedText notice = null)
    {
        var window = new LicenseWindow(manager, renewal, language);
        // Written before the window is shown; the first Refresh leaves the message line alone, so
        // the notice stays until an action replaces it.
        if (notice != null)
            window.Say(window.T(notice));
        // Makes the native window handle the owner, so the dialog stays above it and ShowDialog
        // blocks it.
        new WindowInteropHelper(window).Owner = ownerWindow;
        window.ShowDialog();
    }

    /// <summary>
    /// Turkish only for AppLanguage.Turkish; every other language value gets the English string.
    /// </summary>
    private string T(string tr, string en) => _language == AppLanguage.Turkish ? tr : en;
    private string T(LocalizedText text) => text.Get(_language);

    // -- layout ---------------------------------------------------------------------------------

    private UIElement MachineRow()
    {
        var row = new DockPanel { Margin = new Thickness(0, 6, 0, 0) };
        var copy = new Button { Content = T("Kopyala", "Copy"), Padding = new Thickness(10, 2, 10, 2) };
        copy.Click += (_, _) =>
        {
            // Clipboard access can throw, for example when another process holds the clipboard;
            // the catch reports it instead of letting the click fail.
            try { Clipboard.SetText(_manager.Machine); Say(T("Bilgisayar kimliği panoya kopyalandı.", "Computer ID copied to the clipboard.")); }
            catch (Exception) { Say(T("Pano kullanılamıyor.", "The clipboard is not available.")); }
        };
        DockPanel.SetDock(copy, Dock.Right);
        row.Children.Add(copy);
        row.Children.Add(new TextBlock
        {
            Text = T("Bilgisayar kimliği: ", "Computer ID: ")
                 + (_manager.Machine.Length > 0 ? _manager.Machine : T("okunamadı", "unavailable")),
            VerticalAlignment = VerticalAlignment.Center,
        });
        return row;
    }

    private UIElement PairingPanel()
    {
        var stack = new StackPanel();
        stack.Children.Add(new TextBlock
        {
            Text = T("Tarayıcıda açılan portal.example sayfasında hesabınızla giriş yapıp bu kodu onaylayın:",
                     "Sign in on the portal.example page opened in your browser and approve this code:"),
            TextWrapping = TextWrapping.Wrap,
        });
        stack.Children.Add(_code);
        var row = new StackPanel { Orientation = Orientation.Horizontal };
        _openBrowser = SmallButton(T("Sayfayı yeniden aç", "Open the page again"));
        // Reads the field at click time, so it always opens the URL of the latest pairing.
        _openBrowser.Click += (_, _) => OpenUrl(_verificationUrl);
        var cancel = SmallButton(T("Vazgeç", "Cancel"));
        // Cancelling makes the awaited delay or poll in ConnectAsync throw, which its catch
        // reports.
        cancel.Click += (_, _) => _pairing?.Cancel();
        row.Children.Add(_openBrowser);
        row.Children.Add(cancel);
        stack.Children.Add(row);
        _pairingPanel.Child = stack;
        _pairingPanel.Margin = new Thickness(0, 12, 0, 0);
        _pairingPanel.Padding = new Thickness(12);
        _pairingPanel.BorderThickness = new Thickness(1);
        _pairingPanel.BorderBrush = Brushes.LightGray;
        return _pairingPanel;
    }

    private UIElement KeyExpander()
    {
        var body = new StackPanel { Margin = new Thickness(0, 6, 0, 0) };
        body.Children.Add(_keyBox);
        var save = SmallButton(T("Anahtarı kaydet", "Save key"));
        save.HorizontalAlignment = HorizontalAlignment.Right;
        save.Click += (_, _) =>
        {
            // Captured before saving so Refresh can tell whether this key turned an inactive
            // license active.
            var wasActive = _manager.Status().IsActive;
            var result = _manager.SaveKey(_keyBox.Text);
            Say(result.IsValid ? T("Anahtar kaydedildi.", "Key saved.") : T(result.Message));
            // An invalid key stays in the box so it can be corrected.
            if (result.IsValid) _keyBox.Clear();
            // When the license has just become active, Refresh's activation sentence replaces "Key
            // saved."
            Refresh(wasActive);
        };
        body.Children.Add(save);

        var expander = new Expander
        {
            Header = T("Anahtarı elle gir (destekten aldığınız anahtar)", "Enter key manually (key received from support)"),
            Content = body,
            Margin = new Thickness(0, 12, 0, 0),
        };
        return expander;
    }

    private UIElement Buttons()
    {
        var row = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 16, 0, 0) };

        _connect = BusyButton(T("Hesabımla Bağlan", "Connect with My Account"));
        _connect.FontWeight = FontWeights.SemiBold;
        _connect.Click += async (_, _) => await ConnectAsync();

        _renew = BusyButton(T("Lisansı Yenile", "Renew License"));
        _renew.Click += async (_, _) => await RenewAsync();

        _disconnect = BusyButton(T("Bağlantıyı Kes", "Disconnect"));
        _disconnect.Click += (_, _) => Disconnect();

        var updates = BusyButton(T("Güncellemeleri Denetle", "Check for Updates"));
        updates.Click += async (_, _) => await CheckUpdatesAsync();

        var close = SmallButton(T("Kapat", "Close"));
        // Esc or this button closes the dialog; it is not a busy button, so it stays usable while
        // an action runs.
        close.IsCancel = true;

        foreach (var child in new Button[] { _connect, _renew, _disconnect, updates, close })
            row.Children.Add(child);
        return row;
    }

    /// <summary>
    /// Shared style for every button here; BusyButton additionally registers the button for Busy.
    /// </summary>
    private static Button SmallButton(string text) => new()
    {
        Content = text,
        MinWidth = 90,
        Padding = new Thickness(12, 4, 12, 4),
        Margin = new Thickness(8, 6, 0, 0),
    };

    private Button BusyButton(string text)
    {
        var button = SmallButton(text);
        _busyButtons.Add(button);
        return button;
    }

    // -- state ----------------------------------------------------------------------------------

    private void Busy(bool busy)
    {
        // After enabling everything, the Refresh call reapplies the state rules, so Disconnect and
        // Renew return to what the license state allows rather than simply to enabled.
        foreach (var button in _busyButtons) button.IsEnabled = !busy;
        if (!busy) Refresh();
    }

    private void Say(string text) => _message.Text = text;

    /// <summary>
    /// <paramref name="wasActive"/> is null on the first paint. A state change is only worth
    /// saying — every other repaint also happens for reasons nobody asked for, and declaring
    /// an activation each time would read as a lie.
    /// </summary>
    private void Refresh(bool? wasActive = null)
    {
        var summary = _manager.Status();
        _status.Text = T(summary.ShortStatus);
        _status.Foreground = summary.IsActive ? ActiveBrush : InactiveBrush;
        _description.Text = T(summary.Description);
        _account.Text = _manager.Account.Length > 0
            ? T("Bağlı hesap: ", "Connected account: ") + _manager.Account
            : T("Bu bilgisayar bir hesaba bağlı değil.", "This computer is not connected to an account.");
        // A manually saved key alone allows Disconnect but not Renew, because renewal needs the
        // renewal token.
        var connected = _manager.RenewalToken.Length > 0 || _manager.Key.Length > 0;
        _disconnect.IsEnabled = connected;
        _renew.IsEnabled = _manager.RenewalToken.Length > 0;
        // Only an explicit false counts: Refresh(false) with an active summary announces, while
        // Refresh() or Refresh(true) never does.
        if (wasActive == false && summary.IsActive)
            Say(T("Lisans etkin. Türkçe arayüz Revit'i yeniden başlattığınızda açılır.",
                  "The license is active. The Turkish interface opens when you restart Revit."));
    }

    // -- actions --------------------------------------------------------------------------------

    private async Task ConnectAsync()
    {
        var wasActive = _manager.Status().IsActive;
        // Cancels an earlier attempt before the field is replaced, so only one polling loop stays
        // live.
        _pairing?.Cancel();
        // The local keeps this attempt's source for disposal at method end, while the field is
        // what the Cancel button and Closing reach.
        using var cancel = _pairing = new CancellationTokenSource();
        try
        {
            Busy(true);
            using var client = new AccountClient();
            Say(T("portal.example'a bağlanılıyor…", "Connecting to portal.example…"));
            var start = await client.StartPairingAsync(ProductInfo.Version, cancel.Token);
            // A null Start means pairing could not begin; its message is shown and finally still
            // hides the panel and re-enables the buttons.
            if (start.Start == null) { Say(T(start.Message)); return; }
            var pairing = start.Start;

            _verificationUrl = pairing.VerificationUrl;
            _code.Text = pairing.Code;
            _pairingPanel.Visibility = Visibility.Visible;
            OpenUrl(_verificationUrl);
            Say(T("Onay bekleniyor…", "Waiting for approval…"));

            // For example, ValiditySeconds 600 with PollSeconds 5 allows at most about 120 polls
            // before the expiry message.
            var deadline = DateTime.UtcNow.AddSeconds(pairing.ValiditySeconds);
            while (DateTime.UtcNow < deadline)
            {
                // Waits before each poll, so the first poll comes one interval after the page
                // opens; the token ends the wait at once on cancel.
                await Task.Delay(TimeSpan.FromSeconds(pairing.PollSeconds), cancel.Token);
                var result = await client.PollAsync(pairing.Code, cancel.Token);
                switch (result.State)
                {
                    case PairingState.Approved:
                        // Stores key, renewal token and account; if saving fails, its message is
                        // shown and the attempt still ends here.
                        var saved = _manager.ConnectAccount(result.LicenseKey, result.RenewalToken, result.Account);
                        Say(saved.IsValid ? T("Hesap bağlandı.", "Account connected.") : T(saved.Message));
                        _pairingPanel.Visibility = Visibility.Collapsed;
                        Refresh(wasActive);
                        return;
                    case PairingState.Pending:
                    case PairingState.Error:
                        // Pending and an error (such as an unreadable answer) both mean: keep waiting until the deadline.
                        break;
                    // Any state other than Approved, Pending or Error ends the attempt, with the
                    // server's message when one came back.
                    default:
                        Say(result.Message != null ? T(result.Message) : T("Bağlantı kurulamadı.", "The connection failed."));
                        return;
                }
            }
            // Reached only when the deadline passes without approval.
            Say(T("Kodun süresi doldu. Hesabımla Bağlan ile yeniden deneyin.",
                  "The code expired. Try again with Connect with My Account."));
        }
        catch (OperationCanceledException)
        {
            // Reached through the pairing Cancel button, window closing, or a newer connect
            // cancelling this one.
            Say(T("Bağlantı iptal edildi.", "Connection cancelled."));
        }
        finally
        {
            _pairingPanel.Visibility = Visibility.Collapsed;
            // Clears the field only if it still holds this call's source; a source created by a
            // later attempt is left alone.
            if (ReferenceEquals(_pairing, cancel)) _pairing = null;
            Busy(false);
            // Busy(false) has already repainted with no wasActive; this second pass can announce a
            // fresh activation, and that announcement replaces the last message.
            Refresh(wasActive);
        }
    }

    private async Task RenewAsync()
    {
        var wasActive = _manager.Status().IsActive;
        Busy(true);
        try
        {
            Say(T("Lisans yenileniyor…", "Renewing the license…"));
            // force: this button's promise is to reach the server. A fresh cached
            // verdict would answer "already active" and the click would do nothing.
            var result = await _renewal.RunAsync(ProductInfo.Version, force: true);
            Say(T(result.Message));   // already a LocalizedText
        }
        finally
        {
            Busy(false);
            // Repaints with wasActive so a renewal that activated the license replaces the result
            // message with the activation notice.
            Refresh(wasActive);
        }
    }

    private void Disconnect()
    {
        // Declining the confirmation leaves the license untouched and the message line unchanged.
        if (!GalveTecDialog.Ask(this, Title,
            T("Bu bilgisayarın lisans bağlantısı silinsin mi? Türkçe arayüz ve GalveTec komutları kapanır; aynı hesapla yeniden bağlanabilirsiniz. Deneme süresi baştan başlamaz.",
              "Remove this computer's license connection? The Turkish interface and GalveTec commands are disabled; you can reconnect with the same account. The trial does not restart."),
            T("Bağlantıyı kes", "Disconnect"), T("Vazgeç", "Cancel"), destructive: true)) return;
        // A false result means the license file could not be written; the repaint passes no
        // wasActive, so no activation text can follow.
        Say(_manager.DeleteKey()
            ? T("Bağlantı silindi. Revit bir sonraki açılışta İngilizce açılır.", "Connection removed. Revit opens in English next time.")
            : T("Lisans dosyası yazılamadı.", "The license file could not be written."));
        Refresh();
    }

    private async Task CheckUpdatesAsync()
    {
        Busy(true);
        try
        {
            Say(T("Güncellemeler denetleniyor…", "Checking for updates…"));
            var result = await UpdateCheck.CheckAsync(ProductInfo.Version);
            Say(T(result.Message));
            // The second dialog appears only when a new version exists and Info is present; its
            // notes are appended untranslated after a blank line.
            if (result.NewVersionAvailable && result.Info is { } info
                && GalveTecDialog.Ask(this, Title, T(result.Message) + (info.Notes.Length > 0 ? "\n\n" + info.Notes : ""),
                    T("İndirme sayfasını aç", "Open download page"), T("Sonra", "Later")))
                OpenUrl(info.SafeDownloadUrl);
        }
        finally
        {
            // The license state is unchanged here, so a plain Busy(false) repaint is enough.
            Busy(false);
        }
    }

    private void OpenUrl(string url)
    {
        // Only absolute http or https addresses are launched; an empty string, a relative path or
        // any other scheme returns silently.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp))
            return;
        try
        {
            // UseShellExecute hands the address to the shell, which opens the default browser;
            // without it the URL would be treated as a program path.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        }
        catch (Exception)
        {
            // Shows the normalized address so it can be copied into a browser by hand.
            Say(T("Tarayıcı açılamadı. Adresi elle açın: ", "The browser could not be opened. Open the address manually: ") + uri.AbsoluteUri);
        }
    }
}
