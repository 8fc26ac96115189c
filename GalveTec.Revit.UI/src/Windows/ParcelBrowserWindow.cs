/*
 * Hosts a parcel-query website in an embedded WebView2 browser inside a modal dialog and turns the
 * user's map clicks into parcel selections for the caller. Download builds a new window, shows it
 * with ShowDialog, and, once it closes, returns whatever _result, _failure and _savedFiles hold.
 * After the window loads, InitializeAsync wires the browser events and the injected scripts.
 * OnResponseReceived then parses each successful click response into a ParcelPlan and toggles it
 * in _selected, and Refresh keeps the toolbar in step. The dialog ends either through Take or when
 * a site download completes, and both paths ask ConfirmReplace before storing results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using GalveTec.Contracts.Localization;
using GalveTec.Contracts.Services;
using GalveTec.Core.Parcel;

namespace GalveTec.Revit.UI.Windows;

/// <summary>
/// Parsel Sorgu: TKGM sitesi gömülü tarayıcıda açılır. Kullanıcı haritada parsele tıklayarak
/// seçer; sitenin /api/parsel/{lat}/{lon} cevabı yakalanıp ayrıştırılır. Birden çok parsel
/// seçilirse onayla tevhit edilir. Sitenin indirmeleri indirme klasörüne yönlendirilir.
/// </summary>
public sealed class ParcelBrowserWindow : Window, IParcelBrowser
{
    private const string StartUrl = "https://parselsorgu.tkgm.gov.tr/";

    // Sitenin reklam penceresini (#custom-popup içinde reklam görseli) belge oluşturulurken
    // eklenen bir stille gizler.
    private const string CloseAdScript = @"(() => {
  const css = '#custom-popup:has(img[src*=""reklam"" i]) { display: none !important; }';
  const add = () => {
    if (document.getElementById('galvetec-reklam')) return;
    const style = document.createElement('style');
    style.id = 'galvetec-reklam';
    style.textContent = css;
    (document.head || document.documentElement).appendChild(style);
  };
  if (document.readyState === 'loading')
    document.addEventListener('DOMContentLoaded', add);
  else
    add();
})();";

    // Leaflet yüklendiğinde oluşturulan haritayı window.__evdarioMap'e bağlar; seçim
    // temizlenirken bu harita kullanılır.
    private const string CaptureMapScript = @"(() => {
  let current;
  const hook = (lib) => {
    try {
      if (lib && lib.Map && !lib.__evdarioHooked) {
        lib.__evdarioHooked = true;
        lib.Map.addInitHook(function () { window.__evdarioMap = this; });
      }
    } catch (e) { }
  };
  Object.defineProperty(window, 'L', {
    configurable: true,
    get() { return current; },
    set(value) { current = value; hook(value); },
  });
})();";

    // Açık diyalogları kapatır, haritadaki vurgu katmanlarını temizler ve yapılanları
    // JSON olarak döndürür.
    private const string ClearMapScript = @"(() => {
  const report = { dialogs: 0, groups: 0, removed: 0, map: !!window.__evdarioMap };
  document.querySelectorAll('.modal.in').forEach(modal => {
    if (modal.querySelector('#terms-ok')) return;
    const close = modal.querySelector('[data-dismiss=""modal""], .close, .fa-close, .fa-times');
    if (close) { (close.closest('button, a') || close).click(); report.dialogs++; }
  });
  const m = window.__evdarioMap;
  if (!m) return JSON.stringify(report);
  m.closePopup();
  const layers = [];
  m.eachLayer(l => layers.push(l));
  const isBase = l => typeof L !== 'undefined' && l instanceof L.GridLayer;
  layers.filter(l => !isBase(l) && typeof l.clearLayers === 'function')
        .forEach(l => { l.clearLayers(); report.groups++; });
  layers.filter(l => !isBase(l) && typeof l.clearLayers !== 'function' && m.hasLayer(l))
        .forEach(l => { m.removeLayer(l); report.removed++; });
  return JSON.stringify(report);
})()";

    private readonly WebView2 _webView = new();
    private readonly TextBlock _summary = new() { VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis, Margin = new Thickness(12, 0, 12, 0) };
    private readonly Button _take = new() { IsEnabled = false, MinWidth = 190, Padding = new Thickness(16, 6, 16, 6), Margin = new Thickness(0, 8, 12, 8), FontWeight = FontWeights.SemiBold };
    private readonly Button _clear = new() { Visibility = Visibility.Collapsed, Padding = new Thickness(10, 6, 10, 6), Margin = new Thickness(0, 8, 8, 8) };
    private readonly Button _options = new() { Content = "⚙", Width = 34, Padding = new Thickness(0, 4, 0, 4), Margin = new Thickness(0, 8, 8, 8) };
    /// <summary>
    /// Selected parcels in click order. Each entry keeps the raw GeoJSON, which is what gets
    /// returned and saved, next to its parsed plan, which is used for labels, area totals, matching
    /// and merging.
    /// </summary>
    private readonly List<(string GeoJson, ParcelPlan Plan)> _selected = [];
    private object? _settings;
    private ParcelStart? _start;
    /// <summary>
    /// True only when a start coordinate was given. It is cleared by the first response for that
    /// coordinate or by clearing the selection, so the site's opening response is not treated as a
    /// click.
    /// </summary>
    private bool _awaitingStartResponse;
    private readonly TextBlock _status = new() { Margin = new Thickness(12, 8, 12, 8), TextWrapping = TextWrapping.Wrap };
    private string _downloadDirectory = "";
    private AppLanguage _language;
    // Çizimde zaten bulunan parsel sınırı sayısı; sıfırdan büyükse değiştirme onaylatılır.
    private int _existingParcelLines;
    /// <summary>
    /// These three fields are read by Download after ShowDialog returns. If the window closes
    /// without a take or a completed download, the result lists stay empty.
    /// </summary>
    private IReadOnlyList<string> _result = [];
    private IReadOnlyList<string> _savedFiles = [];
    private string? _failure;

    public ParcelBrowserWindow()
    {
        Width = 1200;
        Height = 860;
        MinWidth = 800;
        MinHeight = 600;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        BrandIcon.Apply(this);
        var toolbar = new DockPanel { Background = SystemColors.ControlBrush };
        DockPanel.SetDock(_take, Dock.Right);
        DockPanel.SetDock(_clear, Dock.Right);
        DockPanel.SetDock(_options, Dock.Right);
        toolbar.Children.Add(_take);
        toolbar.Children.Add(_clear);
        toolbar.Children.Add(_options);
        toolbar.Children.Add(_summary);
        var root = new DockPanel();
        DockPanel.SetDock(toolbar, Dock.Top);
        DockPanel.SetDock(_status, Dock.Bottom);
        root.Children.Add(toolbar);
        root.Children.Add(_status);
        root.Children.Add(_webView);
        Content = root;
        // The handler is async because clearing runs a script in the browser. The selection itself
        // is emptied before that script runs.
        _clear.Click += async (_, _) => await ClearSelectionAsync();
        _options.Click += (_, _) =>
        {
            if (_settings is not null)
                SettingsWindow.ShowFor(_settings, new LocalizedText("Ada/Parsel ayarları", "Block/Parcel options"), _language,
                    new System.Windows.Interop.WindowInteropHelper(this).Handle);
        };
        _take.Click += (_, _) => Take();
    }

    public ParcelDownload Download(string downloadDirectory, nint ownerWindow, AppLanguage language, object? settings,
        ParcelStart? start = null, int existingParcelLines = 0)
    {
        // Creates a separate window rather than using this instance. The initializer sets the
        // private fields before the Loaded event can fire, so InitializeAsync sees the download
        // folder, the start coordinate and the language.
        var window = new ParcelBrowserWindow { _downloadDirectory = downloadDirectory, _language = language, _settings = settings, _start = start, _awaitingStartResponse = start is not null, _existingParcelLines = existingParcelLines };
        window.Title = language == AppLanguage.Turkish ? "Parsel Sorgu — TKGM" : "Parcel Query — TKGM";
        window._clear.Content = language == AppLanguage.Turkish ? "Seçimi temizle" : "Clear selection";
        window._options.ToolTip = language == AppLanguage.Turkish ? "Ada/Parsel ayarları" : "Block/Parcel options";
        // Runs before the window is shown so the summary text and the take button label already
        // appear in the chosen language.
        window.Refresh();
        window.SetStatus("Tarayıcı başlatılıyor…", "Starting the browser…");
        // The owner arrives as a native handle, so it is attached through the interop helper. The
        // CenterOwner placement set in the constructor depends on this owner.
        new System.Windows.Interop.WindowInteropHelper(window).Owner = ownerWindow;
        window.Loaded += async (_, _) => await window.InitializeAsync();
        // ShowDialog blocks until Close, so the next line reads the fields that the event handlers
        // filled in while the dialog was open.
        window.ShowDialog();
        return new ParcelDownload(window._result, window._failure, window._savedFiles);
    }

    // Tarayıcı verisi kullanıcının AppData klasörü altında tutulur.
    private static string UserDataFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GalveTec", "WebView2");

    private async Task InitializeAsync()
    {
        try
        {
            // The folder is created first because site downloads, SaveRecord and WriteProbe all
            // write into it. If creation fails, the catch below reports it.
            Directory.CreateDirectory(_downloadDirectory);
            // A fixed user data folder keeps the browser profile, such as cookies and cache, from
            // one session to the next.
            var environment = await CoreWebView2Environment.CreateAsync(userDataFolder: UserDataFolder);
            await _webView.EnsureCoreWebView2Async(environment);
            var core = _webView.CoreWebView2;
            core.DownloadStarting += OnDownloadStarting;
            core.WebResourceResponseReceived += OnResponseReceived;
            // New-window requests are opened in the same view, so their responses and downloads
            // still pass through the handlers registered on this core.
            core.NewWindowRequested += (_, e) => { e.Handled = true; core.Navigate(e.Uri); };
            // Both scripts are registered before Navigate so they also run on the first page.
            // CaptureMapScript must run before the page assigns window.L, so that its property
            // setter can hook Leaflet's map creation.
            await core.AddScriptToExecuteOnDocumentCreatedAsync(CloseAdScript);
            await core.AddScriptToExecuteOnDocumentCreatedAsync(CaptureMapScript);
            core.Navigate(_start is null ? StartUrl : ParcelQueryLink.ForCoordinate(_start.Latitude, _start.Longitude));
            if (_start is not null)
                SetStatus($"Harita projedeki parselde ({_start.Label}) açılıyor. Almak için parsele tıklayın; birden çok parsel seçebilirsiniz (tevhit için).",
                          $"The map is opening at the project's parcel ({_start.Label}). Click a parcel to take it; you can select several (to merge them).");
            else
                SetStatus("Haritada parsele tıklayın; birden çok parsel seçebilirsiniz (tevhit için). Aynı parsele yeniden tıklamak seçimden çıkarır.",
                          "Click a parcel on the map; you can select several (to merge them). Clicking a selected parcel again removes it.");
        }
        catch (Exception ex)
        {
            // The exception text is stored before SetStatus is called. That order makes the status
            // appear in red, and it also makes Download report the failure.
            _failure = ex.ToString();
            SetStatus("Gömülü tarayıcı başlatılamadı: " + ex.Message, "The embedded browser could not start: " + ex.Message);
        }
    }

    /// <summary>
    /// Matches request URIs that end in /api/parsel/&lt;lat&gt;/&lt;lon&gt;, where each number may
    /// be signed or decimal and a trailing slash is allowed. For example,
    /// ".../api/parsel/39.92/32.85/" matches, but a URI with a query string after the numbers does
    /// not.
    /// </summary>
    private static readonly Regex ClickResponseUriPattern =
        new(@"/api/parsel/-?\d+(?:\.\d+)?/-?\d+(?:\.\d+)?/?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    private static Regex ClickResponseUri() => ClickResponseUriPattern;

    /// <summary>
    /// This is an async void event handler, so the whole body sits in a try block. Any error is
    /// written to the probe file instead of escaping the handler.
    /// </summary>
    private async void OnResponseReceived(object? sender, CoreWebView2WebResourceResponseReceivedEventArgs e)
    {
        try
        {
            // Responses that are not 200, and any request not matching the click pattern, are
            // ignored. Tiles and other page traffic pass through untouched.
            if (e.Response is null || e.Response.StatusCode != 200) return;
            if (!ClickResponseUri().IsMatch(e.Request.Uri)) return;
            using var stream = await e.Response.GetContentAsync();
            using var reader = new StreamReader(stream, Encoding.UTF8);
            var geoJson = await reader.ReadToEndAsync();
            var result = ParcelGeoJsonReader.Read(geoJson);
            // For an unparseable response, the summary is refreshed, the raw body and the parser's
            // error are saved for inspection, and the user is pointed to the site's own GeoJSON
            // download. That download is handled by OnDownloadStarting.
            if (!result.IsValid) { Refresh(); WriteProbe(e.Request.Uri, geoJson, $"{result.Error} — {result.Detail}"); SetStatus("Tıklama cevabı ayrıştırılamadı; menüden Geo Json → İndir ile devam edebilirsiniz.", "The click response could not be parsed; use Geo Json → Download from the menu."); return; }
            var plan = result.Plan!;

            // Projedeki parselle açılışta sitenin bu koordinat için verdiği ilk cevap
            // seçime eklenmez; yalnız durum yazılır.
            if (_awaitingStartResponse && IsStartResponse(e.Request.Uri))
            {
                // Once cleared, a later click at the same coordinate is handled like any other
                // click.
                _awaitingStartResponse = false;
                SetStatus($"Harita projedeki parselde: {Label(plan)}. Almak için parsele tıklayın.",
                    $"The map is at the project's parcel: {Label(plan)}. Click a parcel to take it.");
                return;
            }

            // Aynı parsele tekrar tıklamak o parseli seçimden çıkarır: ada/parsel numarasıyla
            // eşleşme aranır; numara boşsa mesafe (1 m) ile karşılaştırılır.
            var existing = _selected.FindIndex(s => SamePlace(s.Plan, plan));
            // A repeat click removes the parcel instead of adding a duplicate, so the list never
            // holds two entries for the same place.
            if (existing >= 0)
            {
                _selected.RemoveAt(existing);
                Refresh();
                SetStatus($"{Label(plan)} seçimden çıkarıldı.", $"{Label(plan)} removed from the selection.");
                return;
            }

            // New parcels are appended. The first entry also supplies the location text shown in
            // Refresh.
            _selected.Add((geoJson, plan));
            Refresh();
        }
        catch (Exception ex)
        {
            WriteProbe(e.Request.Uri, "", ex.ToString());
        }
    }

    // Sitenin indirmeleri indirme klasörüne zaman damgalı adla yönlendirilir; indirme
    // tamamlanınca içeriği sonuç olarak alınır ve pencere kapanır.
    private void OnDownloadStarting(object? sender, CoreWebView2DownloadStartingEventArgs e)
    {
        var operation = e.DownloadOperation;
        var name = Path.GetFileName(e.ResultFilePath);
        // The local-time prefix (yyyyMMdd-HHmmss) is added to the site's own file name, so
        // repeated downloads of the same name made in different seconds do not overwrite each
        // other.
        var target = Path.Combine(_downloadDirectory, $"{DateTime.Now:yyyyMMdd-HHmmss}-{name}");
        e.ResultFilePath = target;
        // Marking the event handled suppresses WebView2's default download UI.
        e.Handled = true;
        SetStatus("İndiriliyor: " + name, "Downloading: " + name);
        operation.StateChanged += (_, _) =>
        {
            if (operation.State == CoreWebView2DownloadState.Completed)
            {
                // On completion, the whole file is read as text and becomes the only result. If
                // the user declines the replacement, the window still closes with an empty result,
                // and the downloaded file is not listed in _savedFiles.
                if (ConfirmReplace())
                {
                    _result = [File.ReadAllText(target)];
                    _savedFiles = [target];
                }
                Close();
            }
            else if (operation.State == CoreWebView2DownloadState.Interrupted)
                SetStatus($"İndirme kesildi ({operation.InterruptReason}). Yeniden deneyebilirsiniz.",
                          $"Download interrupted ({operation.InterruptReason}). You can try again.");
        };
    }

    // Çizimde parsel sınırı varsa eskilerin silinip yeni seçimin alınması onaylatılır.
    private bool ConfirmReplace()
    {
        // Zero means there is nothing to replace, so no question is asked.
        if (_existingParcelLines == 0) return true;
        var turkish = _language == AppLanguage.Turkish;
        return GalveTecDialog.Ask(this, turkish ? "Mevcut parseller" : "Existing parcels",
            turkish
                ? $"Mevcut çizimde {_existingParcelLines} parsel sınırı var.{Environment.NewLine}{Environment.NewLine}Eskiler (ve parsel künyesi) silinip yeni seçim projeye alınsın mı?{Environment.NewLine}İptal ederseniz işlem iptal olur, proje değişmez."
                : $"The drawing already has {_existingParcelLines} property line(s).{Environment.NewLine}{Environment.NewLine}Delete them (and the parcel caption) and import the new selection?{Environment.NewLine}Cancel stops the import; the project is left unchanged.",
            turkish ? "Sil ve yenisini al" : "Delete and import", turkish ? "İptal" : "Cancel", destructive: true);
    }

    private void Take()
    {
        // The button is disabled on an empty selection, but this guard keeps the method harmless
        // if it is called anyway.
        if (_selected.Count == 0) return;

        // A single parcel skips merging. "tiklama" is the source tag written into the saved file
        // name.
        if (_selected.Count == 1) { Finish(_selected, "tiklama"); return; }

        if (!AskToMerge()) return;                                  // iptalde seçim temizlendi; yeniden seçilsin

        // The plans are merged in selection order. The merge result is used here only for
        // validation and the preview; Finish still returns each selected parcel's own GeoJSON.
        var merge = ParcelMerger.Merge(_selected.Select(s => s.Plan).ToList());
        if (!merge.IsValid)
        {
            GalveTecDialog.Tell(this, _language == AppLanguage.Turkish ? "Tevhit yapılamadı" : "Merge failed",
                MergeProblemText(merge), _language == AppLanguage.Turkish ? "Tamam" : "OK");
            SetStatus("Tevhit yapılamadı; seçim duruyor. Kopuk parsele yeniden tıklayıp çıkarabilir ya da aradaki parseli ekleyebilirsiniz.",
                      "Not merged; the selection is kept. Click the detached parcel again to drop it, or add the parcel in between.");
            return;                                                  // seçim kalsın: kopuk parseli düzeltebilsin
        }

        // Birleşmiş hâl onaya sunulur; onaylanmazsa seçim korunur.
        // The preview receives both the merged outline and the original plans so they can be
        // compared.
        if (!ParcelMergePreviewWindow.Confirm(merge, _selected.Select(s => s.Plan).ToList(), this, _language))
        {
            SetStatus("Tevhit onaylanmadı; seçim duruyor.", "The merge was not confirmed; the selection is kept.");
            return;
        }

        // "tevhit" tags the saved files of a confirmed merge.
        Finish(_selected, "tevhit");
    }

    // Birden çok parsel seçildiyse tevhit sorulur; "İptal" seçimi temizleyip kullanıcıyı
    // haritaya bırakır.
    private bool AskToMerge()
    {
        // Lists every selected label, using "?" for parcels without a block/parcel id, so the user
        // can see exactly what would be merged.
        var ids = string.Join(", ", _selected.Select(s => Label(s.Plan)));
        var turkish = _language == AppLanguage.Turkish;
        var text = turkish
            ? $"Birden fazla parsel seçtiniz ({_selected.Count}): {ids}.{Environment.NewLine}{Environment.NewLine}Bunları birleştirip (tevhit) devam etmek için \"Tevhit et\" deyin; birleşmiş hâli onayınıza sunulacak.{Environment.NewLine}İptal ederseniz seçim temizlenir ve haritaya dönersiniz."
            : $"You selected more than one parcel ({_selected.Count}): {ids}.{Environment.NewLine}{Environment.NewLine}Choose \"Merge\" to merge them; the merged result will be shown for approval.{Environment.NewLine}Cancel clears the selection and returns you to the map.";
        if (GalveTecDialog.Ask(this, turkish ? "Tevhit" : "Merge", text, turkish ? "Tevhit et" : "Merge", turkish ? "İptal" : "Cancel"))
            return true;

        // On cancel, the list and the toolbar are reset. The map itself is not touched here.
        _selected.Clear();
        Refresh();
        SetStatus("Tevhit iptal edildi, seçim temizlendi. Haritadan yeniden seçebilirsiniz.",
                  "Merge cancelled and the selection cleared. You can pick again on the map.");
        return false;
    }

    // Seçimi boşaltır ve haritadaki vurguyu betikle temizlemeyi dener.
    private async Task ClearSelectionAsync()
    {
        _selected.Clear();
        // Clearing this flag means that a later response for the start coordinate is treated as a
        // normal click.
        _awaitingStartResponse = false;
        Refresh();
        var cleared = false;
        if (_webView.CoreWebView2 is { } core)
        {
            try
            {
                // ExecuteScriptAsync returns the script's value JSON-encoded. Because the script
                // returns a string, Deserialize<string> unwraps it to report text such as
                // {"dialogs":1,"groups":2,"removed":0,"map":true}.
                var text = JsonSerializer.Deserialize<string>(await core.ExecuteScriptAsync(ClearMapScript)) ?? "";
                // Success is judged only by whether the map object had been captured. The dialog
                // and layer counts are not used.
                cleared = text.Contains("\"map\":true", StringComparison.Ordinal);
            }
            catch (Exception)
            {
                // Betik çalışmazsa da seçim zaten boşaltılmıştır.
            }
        }
        SetStatus(cleared
                      ? "Seçim temizlendi. Yeni parsellere tıklayabilirsiniz."
                      : "Seçim temizlendi; haritadaki vurgu kalmış olabilir, yeni parsellere tıklayabilirsiniz.",
                  cleared
                      ? "Selection cleared. You can click new parcels."
                      : "Selection cleared; the map highlight may remain, you can click new parcels.");
    }

    private void Finish(IReadOnlyList<(string GeoJson, ParcelPlan Plan)> taken, string source)
    {
        // Declining the replacement closes the dialog with empty results and no failure, which
        // leaves the project unchanged.
        if (!ConfirmReplace()) { Close(); return; }

        _result = taken.Select(item => item.GeoJson).ToList();
        // Records that fail to save are dropped, so _savedFiles can be shorter than _result.
        _savedFiles = taken.Select(item => SaveRecord(item.GeoJson, item.Plan, source)).Where(file => file is not null).Select(file => file!).ToList();
        Close();
    }

    /// <summary>
    /// Maps each merge error to a message in the current language. DifferentZones shows the zone
    /// detail, NotAdjacent lists the gaps, and any other error gets a generic message.
    /// </summary>
    private string MergeProblemText(ParcelMergeResult merge) =>
        merge.Error switch
        {
            ParcelMergeError.DifferentZones => _language == AppLanguage.Turkish
                ? $"Parseller farklı koordinat dilimlerinde ({merge.Detail}); aynı çizime birlikte konamaz."
                : $"The parcels are in different coordinate zones ({merge.Detail}); they cannot share one drawing.",
            ParcelMergeError.NotAdjacent => _language == AppLanguage.Turkish
                ? $"Seçilen parseller birbirine bitişik değil. Tevhit yalnız ortak sınırı olan parsellerle yapılır.{Environment.NewLine}{Environment.NewLine}Aradaki boşluklar:{Environment.NewLine}{GapList(merge)}{Environment.NewLine}{Environment.NewLine}Kopuk parseli seçimden çıkarın ya da aradaki parseli de seçin."
                : $"The selected parcels are not adjacent. Only parcels that share a boundary can be merged.{Environment.NewLine}{Environment.NewLine}Gaps:{Environment.NewLine}{GapList(merge)}{Environment.NewLine}{Environment.NewLine}Drop the detached parcel from the selection, or select the parcel in between too.",
            ParcelMergeError.BoundariesDoNotMatch => _language == AppLanguage.Turkish
                ? "Parseller bitişik ama ortak sınırları tam örtüşmüyor; bozuk bir sınır çizmemek için tevhit yapılmadı."
                : "The parcels are adjacent but their shared boundaries do not line up; not merged to avoid a broken boundary.",
            _ => _language == AppLanguage.Turkish ? "Parseller birleştirilemedi." : "The parcels could not be merged.",
        };

    /// <summary>
    /// One indented bullet per gap, giving both sides and the distance in the current culture's
    /// number format with two decimals, for example "• 101/5 ↔ 101/7: 3.40 m".
    /// </summary>
    private static string GapList(ParcelMergeResult merge) =>
        string.Join(Environment.NewLine, merge.Gaps.Select(g => $"   • {g.First}  ↔  {g.Second}:  {g.DistanceM:N2} m"));

    // Alınan parselin GeoJSON'ı indirme klasörüne kaydedilir; yazılamazsa null döner.
    private string? SaveRecord(string geoJson, ParcelPlan plan, string source)
    {
        try
        {
            var attributes = plan.Attributes;
            var name = $"{DateTime.Now:yyyyMMdd-HHmmss}-tkgm-{source}-{attributes.Ada}-ada-{attributes.Parsel}-parsel.json";
            var path = Path.Combine(_downloadDirectory, name);
            File.WriteAllText(path, geoJson, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false));
            return path;
        }
        catch (IOException)
        {
            return null;
        }
    }

    // Ayrıştırılamayan son tıklama cevabı incelenmek üzere indirme klasörüne yazılır.
    private void WriteProbe(string uri, string body, string note)
    {
        // The file name is fixed, so each failed response overwrites the previous one and only the
        // latest is kept. The layout is a timestamp, the URI, the note, a blank line, and then the
        // body.
        try { File.WriteAllText(Path.Combine(_downloadDirectory, "son-tiklama-cevabi.txt"), $"{DateTime.Now:u}\n{uri}\n{note}\n\n{body}", new UTF8Encoding(encoderShouldEmitUTF8Identifier: false)); }
        catch (IOException) { }
    }

    private void SetStatus(string turkish, string english)
    {
        // Picks one of the two texts based on the language set when the window was created.
        _status.Text = _language == AppLanguage.Turkish ? turkish : english;
        // Only InitializeAsync sets _failure, so once the browser fails to start, every later
        // status is shown in red.
        _status.Foreground = _failure is null ? SystemColors.ControlTextBrush : Brushes.Firebrick;
    }

    private void Refresh()
    {
        // The empty state greys out the summary. The take and clear controls are updated together
        // below.
        if (_selected.Count == 0)
        {
            _summary.Text = _language == AppLanguage.Turkish ? "Seçili parsel yok — haritada bir parsele tıklayın." : "No parcel selected — click a parcel on the map.";
            _summary.Foreground = SystemColors.GrayTextBrush;
        }
        else
        {
            var ids = string.Join(", ", _selected.Select(s => Label(s.Plan)));
            // Uses the declared area when present and the projected area otherwise. For example, a
            // declared 450.00 plus a projected 312.50 gives a total of 762.50 m².
            var totalArea = _selected.Sum(s => s.Plan.Attributes.DeclaredAreaM2 ?? s.Plan.ProjectedAreaM2);
            // The location comes from the first selected parcel only.
            var place = Place(_selected[0].Plan);
            _summary.Text = _language == AppLanguage.Turkish
                ? $"{_selected.Count} parsel seçili: {ids} — toplam {totalArea:N2} m²" + (place.Length > 0 ? "   (" + place + ")" : "")
                : $"{_selected.Count} parcel(s) selected: {ids} — total {totalArea:N2} m²" + (place.Length > 0 ? "   (" + place + ")" : "");
            _summary.Foreground = SystemColors.ControlTextBrush;
        }

        _take.IsEnabled = _selected.Count > 0;
        _clear.Visibility = _selected.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        // The label switches to the merge wording once two or more parcels are selected, matching
        // the path Take will follow.
        _take.Content = _language == AppLanguage.Turkish
            ? (_selected.Count > 1 ? $"{_selected.Count} parseli tevhit et ve al" : "Bu parseli projeye al")
            : (_selected.Count > 1 ? $"Merge {_selected.Count} parcels and import" : "Import this parcel");
    }

    // Cevap, açılış koordinatı için yapılan sorgunun cevabı mı?
    private bool IsStartResponse(string uri)
    {
        // Without a start coordinate, no response can be the opening one.
        if (_start is null) return false;
        var match = System.Text.RegularExpressions.Regex.Match(uri, @"/api/parsel/(-?\d+(?:\.\d+)?)/(-?\d+(?:\.\d+)?)/?$");
        if (!match.Success) return false;
        // Invariant culture is required because the URI always uses a dot for decimals, whatever
        // the machine's locale.
        var lat = double.Parse(match.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
        var lon = double.Parse(match.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture);
        // The tolerance is 1e-5 degrees on each axis, roughly one metre of latitude. For example,
        // 39.920004 counts as equal to a start latitude of 39.92.
        return Math.Abs(lat - _start.Latitude) < 1e-5 && Math.Abs(lon - _start.Longitude) < 1e-5;
    }

    private static string Place(ParcelPlan plan)
    {
        var a = plan.Attributes;
        // Skips empty parts. When Mahalle is empty, the result is just "Il / Ilce"; when all three
        // are empty, it is an empty string, which Refresh then leaves off.
        return string.Join(" / ", new[] { a.Il, a.Ilce, a.Mahalle }.Where(part => part.Length > 0));
    }

    /// <summary>
    /// Returns "?" when a parcel has no block/parcel id.
    /// </summary>
    private static string Label(ParcelPlan plan) =>
        plan.Attributes.AdaParsel is { Length: > 0 } id ? id : "?";

    // İki parselde de ada/parsel varsa onlar karşılaştırılır; yoksa ölçüm konumu 1 m içinde mi bakılır.
    private static bool SamePlace(ParcelPlan a, ParcelPlan b)
    {
        var idA = a.Attributes.AdaParsel;
        var idB = b.Attributes.AdaParsel;
        // The id comparison is ordinal, so ids that differ only in case or spacing count as
        // different parcels.
        if (idA.Length > 0 && idB.Length > 0) return string.Equals(idA, idB, StringComparison.Ordinal);
        // Each axis is checked separately against 1 m. Two points 0.9 m apart both east and north,
        // about 1.27 m diagonally, still count as the same place.
        return Math.Abs(a.SurveyEastingM - b.SurveyEastingM) < 1 && Math.Abs(a.SurveyNorthingM - b.SurveyNorthingM) < 1;
    }
}
