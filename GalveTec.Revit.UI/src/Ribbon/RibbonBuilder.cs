/*
 * Builds the Revit ribbon from a command list: it drops hidden commands, walks the tabs in
 * RibbonLayout, creates each tab and its panels with an optional logo pulldown, and adds buttons
 * chunk by chunk as RibbonArrangement groups them. It returns the ids of commands that got no
 * place. The titles of the tabs it created are kept in a static list, so label hiding and logo
 * patching touch only those tabs. WatchBrandLogo then queues dispatcher work that searches the WPF
 * visual tree for the logo image and swaps in a wider bitmap, retrying on a timer. BuildRibbon
 * must run first, because WatchBrandLogo needs the tab titles and the wide bitmap it loads.
 */
using System.Windows.Media.Imaging;
using Autodesk.Revit.UI;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Icons;
using GalveTec.Contracts.Localization;
using GalveTec.Revit.UI.Icons;
using ComponentManager = Autodesk.Windows.ComponentManager;
using RibbonControl = Autodesk.Windows.RibbonControl;

namespace GalveTec.Revit.UI.Ribbon;

/// <summary>
/// Verilen komut listesini Revit ribbon'una işler. Yerleştirilemeyen komutların
/// kimliklerini geri döndürür.
/// </summary>
public static class RibbonBuilder
{
    /// <summary>
    /// Internal name of the logo pulldown; FindBrandButton and HideStackedButtonLabels match it as
    /// a suffix of the Autodesk.Windows button id, not by equality.
    /// </summary>
    private const string BrandButtonName = "galvetec.brand";
    /// <summary>
    /// Set on each AddBrandPanel run and compared by reference in FindBrandVisual, so the logo
    /// image can be recognised in the visual tree.
    /// </summary>
    private static BitmapImage? _brandLarge;
    /// <summary>
    /// Replacement bitmap for the logo; while it is null, WatchBrandLogo does nothing, and
    /// TryPatchBrand compares against it by reference to skip an image that is already swapped.
    /// </summary>
    private static BitmapImage? _brandWide;
    /// <summary>
    /// Stored by WatchBrandLogo because the dispatcher and timer callbacks take no parameters but
    /// still need to log.
    /// </summary>
    private static Action<string>? _brandLog;
    /// <summary>
    /// Makes the "logo image not found" diagnosis appear at most once per process.
    /// </summary>
    private static bool _brandDiagnosed;
    /// <summary>
    /// Remaining tries; each ScheduleBrandPatch resets it and each failed TryPatchBrand decrements
    /// it.
    /// </summary>
    private static int _brandAttempts;
    /// <summary>
    /// Target logo size in device-independent units; EnlargeBrandImage also uses these as
    /// thresholds when loosening ancestor size limits.
    /// </summary>
    private const double BrandWideWidth = 64;
    private const double BrandWideHeight = 40;

    // Yalnızca kendi kurduğumuz sekmelere dokunulur.
    private static IReadOnlyList<string> GalveTecTabs { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Returns the ids of visible commands that were not placed, either because their tab or panel
    /// is not in the layout or because adding their chunk or menu item threw; planned placeholders
    /// are never in the result.
    /// </summary>
    public static IReadOnlyList<string> BuildRibbon(
        UIControlledApplication application,
        IReadOnlyList<IGalveTecCommand> commands,
        AppLanguage language,
        Type? plannedButtonType = null,
        Action<string>? log = null)
    {
        // Hidden commands are removed before anything else, so they are neither placed nor
        // reported as unplaced.
        commands = commands.Where(c => !RibbonLayout.Hidden.Contains(c.Id)).ToList();

        // Collects ids of successfully added commands across all tabs with ordinal comparison; the
        // return value is the complement of this set.
        var placed = new HashSet<string>(StringComparer.Ordinal);
        // The theme is read once, so every icon in this build uses the same palette.
        var palette = CurrentPalette();

        var titles = new List<string>();
        foreach (var tab in RibbonLayout.Tabs)
        {
            // Commands listed here belong to the logo menu and are excluded from the regular
            // panels below.
            var brandIds = new HashSet<string>(tab.Brand?.CommandIds ?? Array.Empty<string>(),
                                               StringComparer.Ordinal);
            // For each panel definition, this picks the commands whose tab and panel keys match
            // and sorts them by ordinal Id for a stable order. A panel with no commands survives
            // only in preview mode, when a planned button type is given and the definition has
            // planned items.
            var panels = tab.Panels
                .Select(definition => (Definition: definition, Items: commands
                    .Where(c => c.TabKey == tab.Key && c.PanelKey == definition.Key && !brandIds.Contains(c.Id))
                    .OrderBy(c => c.Id, StringComparer.Ordinal).ToList()))
                .Where(p => p.Items.Count > 0 || (plannedButtonType is not null && HasPlanned(p.Definition)))
                .ToList();

            // Markalı sekmede logo menüsü yalnız kendi komutlarıyla dolar; bkz.
            // RibbonLayout.Brand. O komutların kendi panelinde ayrı yeri kalmaz —
            // iki kez çizilmesin diye panel döngüsü onları atlar.
            var brand = tab.Brand is not null
                && commands.Any(c => brandIds.Contains(c.Id));

            // A tab with neither a panel nor a logo command is not created at all.
            if (panels.Count == 0 && !brand)
            {
                continue;
            }

            var tabTitle = tab.Title.Get(language);

            // When TryCreateTab fails, the tab is left out of titles, so later label hiding and
            // logo watching ignore it.
            if (!TryCreateTab(application, tabTitle))
            {
                continue;
            }
            titles.Add(tabTitle);

            // The logo panel is created before the regular panels of the tab; AddBrandPanel still
            // returns nothing when it resolves no slots.
            if (tab.Brand is { } brandDefinition)
            {
                placed.UnionWith(AddBrandPanel(application, tabTitle, brandDefinition,
                    commands, language, palette, plannedButtonType, log));
            }

            foreach (var (panelDefinition, panelItems) in panels)
            {
                var panelTitle = panelDefinition.Title.Get(language);
                // An existing panel with the same title is reused, so definitions sharing a title
                // end up in one panel.
                RibbonPanel panel = application.GetRibbonPanels(tabTitle)
                                        .FirstOrDefault(p => p.Name == panelTitle)
                                    ?? application.CreateRibbonPanel(tabTitle, panelTitle);

                // The last argument tells Arrange whether planned placeholder slots may be
                // included.
                foreach (var chunk in RibbonArrangement.Arrange(panelDefinition, panelItems, plannedButtonType is not null))
                {
                    try
                    {
                        // A failing chunk costs only its own slots; its commands are not added to
                        // placed and come back in the return value.
                        AddChunk(panel, chunk, language, palette, plannedButtonType);
                    }
                    catch (Exception e)
                    {
                        log?.Invoke($"Ribbon öbeği eklenemedi ({string.Join(", ", chunk.Select(s => s.Key))}): {e.Message}");
                        continue;
                    }
                    // Planned slots carry no command and are never counted as placed.
                    foreach (var slot in chunk.Where(s => s.Command is not null))
                    {
                        placed.Add(slot.Command!.Id);
                    }
                }
            }
        }

        // This replaces the previous list rather than appending, so a second build forgets tabs
        // from the first.
        GalveTecTabs = titles;
        // Called without a logger, so a failure here is silent.
        HideStackedButtonLabels();

        return commands.Where(c => !placed.Contains(c.Id)).Select(c => c.Id).ToList();
    }

    /// <summary>
    /// Returns only the ids of commands actually added to the logo menu; planned items and failed
    /// slots are left out.
    /// </summary>
    private static IReadOnlyList<string> AddBrandPanel(
        UIControlledApplication application,
        string tabTitle,
        RibbonBrand brand,
        IReadOnlyList<IGalveTecCommand> commands,
        AppLanguage language,
        IconPalette palette,
        Type? plannedButtonType,
        Action<string>? log)
    {
        // The last argument lets planned placeholders fill the menu when a planned button type
        // exists.
        var slots = RibbonArrangement.ResolveMenu(brand.Items, commands, plannedButtonType is not null);
        if (slots.Count == 0)
        {
            // Hiç komutu olmayan bir sekmede sırf logo için boş bir
            // panel açılmaz.
            return Array.Empty<string>();
        }

        try
        {
            var title = brand.PanelTitle.Get(language);
            // The same lookup-then-create pattern as the regular panels, so an existing panel with
            // this title is reused.
            var panel = application.GetRibbonPanels(tabTitle).FirstOrDefault(p => p.Name == title);
            if (panel is null)
            {
                panel = application.CreateRibbonPanel(tabTitle, title);
            }

            // The localized panel title also becomes the button text; HideStackedButtonLabels
            // later blanks that text.
            var data = new PulldownButtonData(BrandButtonName, title)
            {
                ToolTip = brand.ToolTip.Get(language)
            };
            // Embedded resources are looked up by name built from ImageName plus a suffix; a
            // missing one yields null, and a null wide image later disables the logo patching.
            _brandLarge = LoadBrandImage(brand.ImageName + ".png");
            _brandWide = LoadBrandImage(brand.ImageName + "_wide.png");
            data.LargeImage = _brandLarge;
            // The 16-pixel image is not kept in a field because nothing later compares against it.
            data.Image = LoadBrandImage(brand.ImageName + "_16.png");
            var button = (PulldownButton)panel.AddItem(data);

            var menuPlaced = new List<string>();
            // Each slot has its own try block, so one failing menu item does not stop the rest.
            foreach (var slot in slots)
            {
                try
                {
                    // Planned slots use the planned button type, which must be non-null whenever
                    // ResolveMenu returned a planned slot.
                    button.AddPushButton(slot.Command is { } cmd
                        ? BuildButton(cmd, language, palette)
                        : BuildPlannedButton(slot.Planned!, language, palette, plannedButtonType!));
                    if (slot.Command is not null)
                    {
                        menuPlaced.Add(slot.Command.Id);
                    }
                }
                catch (Exception e)
                {
                    log?.Invoke($"Logo menüsüne eklenemedi ({slot.Key}): {e.Message}");
                }
            }

            // Returned ids may be fewer than the slots when items failed or were planned.
            return menuPlaced;
        }
        catch (Exception e)
        {
            // Logo paneli kurulamazsa sekme en azından diğer panelleriyle dursun.
            log?.Invoke($"Logo paneli eklenemedi: {e.Message}");
            // Any failure before the loop, such as panel creation or the AddItem cast, reports no
            // commands, so they are listed as unplaced.
            return Array.Empty<string>();
        }
    }

    /// <summary>
    /// Kendi sekmelerimiz etkinleştikçe logonun geniş hâlini yeniden takmak için
    /// sekmeleri izler ve ilk denemeyi zamanlar.
    /// </summary>
    public static void WatchBrandLogo(Action<string>? log = null)
    {
        // The log is stored before the early returns, so later dispatcher callbacks use the latest
        // logger even when no watching starts.
        try
        {
            _brandLog = log;
            if (_brandWide is null)
            {
                return;
            }
            var ribbon = ComponentManager.Ribbon;
            if (ribbon is null)
            {
                return;
            }

            var titles = new HashSet<string>(GalveTecTabs, StringComparer.Ordinal);
            // Each tab created by this class gets a handler that starts a fresh round of six tries
            // whenever the tab becomes active, because the logo visual may only exist once its tab
            // is shown.
            foreach (var tab in ribbon.Tabs.Where(t => titles.Contains(t.Title ?? string.Empty)))
            {
                tab.PropertyChanged += (_, args) =>
                {
                    if (args.PropertyName == "IsActive" && tab.IsActive)
                    {
                        ScheduleBrandPatch(6);
                    }
                };
            }
            // One round starts right away as well, in case one of these tabs is already active.
            ScheduleBrandPatch(6);
        }
        catch (Exception e)
        {
            log?.Invoke($"Logo izlenemedi, 32'lik hâliyle kalıyor: {e.Message}");
        }
    }

    /// <summary>
    /// Resets the try count and queues TryPatchBrand at ApplicationIdle priority, so it runs after
    /// pending layout and render work; with no ribbon, nothing is queued.
    /// </summary>
    private static void ScheduleBrandPatch(int attempts)
    {
        _brandAttempts = attempts;
        ComponentManager.Ribbon?.Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(TryPatchBrand));
    }

    /// <summary>
    /// One try at finding and widening the logo; on failure it reschedules itself until the count
    /// runs out.
    /// </summary>
    private static void TryPatchBrand()
    {
        try
        {
            var ribbon = ComponentManager.Ribbon;
            if (ribbon is null)
            {
                return;
            }
            // A missing logo button ends the round with no retry, since retrying cannot create it.
            var button = FindBrandButton(ribbon);
            if (button is null)
            {
                return;
            }

            var (container, image) = FindBrandVisual(ribbon, button);
            if (image is not null)
            {
                // The reference check makes repeated rounds harmless: an image already showing the
                // wide bitmap is left alone.
                if (!ReferenceEquals(image.Source, _brandWide))
                {
                    EnlargeBrandImage(image, container!);
                }
                return;
            }

            // The try count limits the retries. With 6, entries see 6, 5, 4, 3, 2, 1: six tries
            // about 500 ms apart, then the retries stop.
            if (--_brandAttempts > 0)
            {
                // A new single-shot timer per retry; the tick stops it before calling back, so it
                // fires once.
                var timer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.ApplicationIdle)
                {
                    Interval = TimeSpan.FromMilliseconds(500)
                };
                timer.Tick += (_, _) =>
                {
                    timer.Stop();
                    TryPatchBrand();
                };
                timer.Start();
                return;
            }

            // Tanı yalnızca kendi sekmelerimizden biri açıkken ve bir kez yazılır.
            var activeTab = ribbon.ActiveTab;
            // A failure diagnosed while another ribbon tab is active would mean nothing, so it is
            // not logged then.
            var ourTabActive = activeTab is not null
                && GalveTecTabs.Contains(activeTab.Title ?? string.Empty);
            if (!_brandDiagnosed && ourTabActive)
            {
                _brandDiagnosed = true;
                // The flag is set before logging, so even a throwing Describe is not retried as a
                // diagnosis.
                _brandLog?.Invoke($"Logo görüntü öğesi bulunamadı, 32'lik hâliyle kalıyor. {Describe(ribbon, button, container)}");
            }
        }
        catch (Exception e)
        {
            _brandLog?.Invoke($"Logo büyütülemedi, 32'lik hâliyle kalıyor: {e.Message}");
        }
    }

    /// <summary>
    /// Searches only top-level panel items of this class's tabs, so a logo placed inside a row or
    /// another container would not be found.
    /// </summary>
    private static Autodesk.Windows.RibbonButton? FindBrandButton(RibbonControl ribbon)
    {
        var titles = new HashSet<string>(GalveTecTabs, StringComparer.Ordinal);
        return ribbon.Tabs
            .Where(t => titles.Contains(t.Title ?? string.Empty))
            .SelectMany(t => t.Panels)
            .SelectMany(p => p.Source.Items)
            .OfType<Autodesk.Windows.RibbonButton>()
            .FirstOrDefault(b => b.Id?.EndsWith(BrandButtonName, StringComparison.Ordinal) == true);
    }

    /// <summary>
    /// Görsel ağaçta veri bağlamı logo düğmesi olan öğeyi ve logonun görüntü öğesini arar.
    /// Görüntü doğrudan bulunamazsa düğme öğesinin içindeki en büyük görüntü alınır.
    /// </summary>
    private static (System.Windows.FrameworkElement? Container, System.Windows.Controls.Image? Image)
        FindBrandVisual(System.Windows.DependencyObject root, Autodesk.Windows.RibbonButton button)
    {
        // An iterative depth-first walk with an explicit stack avoids deep recursion on the large
        // ribbon tree.
        System.Windows.FrameworkElement? container = null;
        System.Windows.Controls.Image? image = null;

        var stack = new Stack<System.Windows.DependencyObject>();
        stack.Push(root);
        // The budget caps the walk at 50000 visited nodes so a huge tree cannot stall the UI
        // thread.
        var budget = 50000;
        while (stack.Count > 0 && budget-- > 0)
        {
            var element = stack.Pop();
            // The first element whose data context is the button object itself is taken as the
            // button's visual.
            if (element is System.Windows.FrameworkElement fe
                && container is null
                && ReferenceEquals(fe.DataContext, button))
            {
                container = fe;
            }
            // An image counts when its source is the same object as any known logo bitmap; a later
            // match overwrites an earlier one until both are found.
            if (element is System.Windows.Controls.Image img
                && img.Source is { } source
                && (ReferenceEquals(source, button.LargeImage)
                    || ReferenceEquals(source, _brandLarge)
                    || ReferenceEquals(source, _brandWide)))
            {
                image = img;
            }
            // Stops as soon as both are known, so the rest of the tree is not visited.
            if (image is not null && container is not null)
            {
                break;
            }
            var count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(element);
            for (var i = 0; i < count; i++)
            {
                stack.Push(System.Windows.Media.VisualTreeHelper.GetChild(element, i));
            }
        }

        // Fallback when the ribbon shows a copied bitmap: the largest rendered image under the
        // button wins, for example 32x32 (area 1024) over 16x16 (256).
        if (image is null && container is not null)
        {
            image = Descendants(container)
                .OfType<System.Windows.Controls.Image>()
                .Where(i => i.Source is not null)
                .OrderByDescending(i => i.ActualWidth * i.ActualHeight)
                .FirstOrDefault();
        }
        return (container, image);
    }

    /// <summary>
    /// A lazy pre-order walk with no depth or node limit, unlike the budgeted search above.
    /// </summary>
    private static IEnumerable<System.Windows.DependencyObject> Descendants(System.Windows.DependencyObject root)
    {
        var count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(root);
        for (var i = 0; i < count; i++)
        {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(root, i);
            yield return child;
            foreach (var d in Descendants(child))
            {
                yield return d;
            }
        }
    }

    /// <summary>
    /// Görsele geniş logoyu takar ve düğme öğesine kadar üst öğelerin boyut
    /// sınırlarını kaldırır.
    /// </summary>
    private static void EnlargeBrandImage(System.Windows.Controls.Image image, System.Windows.FrameworkElement container)
    {
        // Fill stretches the bitmap to exactly 64x40 whatever its own aspect ratio.
        image.Source = _brandWide;
        image.Stretch = System.Windows.Media.Stretch.Fill;
        image.Width = BrandWideWidth;
        image.Height = BrandWideHeight;
        image.MaxWidth = double.PositiveInfinity;
        image.MaxHeight = double.PositiveInfinity;
        image.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;

        var ancestry = new List<string>();
        var node = System.Windows.Media.VisualTreeHelper.GetParent(image);
        // Walks up at most ten ancestors and stops at the button's container, so only the logo's
        // own chain is changed.
        for (var i = 0; i < 10 && node is not null; node = System.Windows.Media.VisualTreeHelper.GetParent(node), i++)
        {
            if (node is System.Windows.FrameworkElement element)
            {
                // Sizes are recorded before any change, so the log shows the original values.
                ancestry.Add($"{element.GetType().Name}({Size(element.Width)}x{Size(element.Height)})");
                // A fixed size below the target is reset to NaN (auto): a parent with Width 32
                // cannot hold a 64-wide image, so it is freed to size to its content.
                if (!double.IsNaN(element.Width) && element.Width < BrandWideWidth)
                {
                    element.Width = double.NaN;
                }
                if (element.MaxWidth < BrandWideWidth)
                {
                    element.MaxWidth = double.PositiveInfinity;
                }
                if (!double.IsNaN(element.Height) && element.Height < BrandWideHeight)
                {
                    element.Height = double.NaN;
                }
                if (element.MaxHeight < BrandWideHeight)
                {
                    element.MaxHeight = double.PositiveInfinity;
                }
                // Clipping is turned off so any overflow past the parent stays visible.
                element.ClipToBounds = false;
                if (ReferenceEquals(element, container))
                {
                    break;
                }
            }
        }
        // A remeasure is queued at Render priority so the loosened sizes take effect on the next
        // layout.
        image.Dispatcher.BeginInvoke(new Action(image.InvalidateMeasure),
            System.Windows.Threading.DispatcherPriority.Render);
        _brandLog?.Invoke($"Logo 64x32 olarak takıldı; üst öğeler: {string.Join(" < ", ancestry)}");
    }

    /// <summary>
    /// NaN means auto in WPF sizing; other values print rounded to whole units.
    /// </summary>
    private static string Size(double value) => double.IsNaN(value) ? "auto" : value.ToString("0");

    /// <summary>
    /// Builds the one-time diagnostic text about the logo button and what the visual tree holds
    /// around it.
    /// </summary>
    private static string Describe(RibbonControl ribbon, Autodesk.Windows.RibbonButton button, System.Windows.FrameworkElement? container)
    {
        var text = new System.Text.StringBuilder();
        text.Append($"Düğme id={button.Id}, LargeImage={button.LargeImage?.GetType().Name ?? "yok"}")
            .Append($" (bizimkiyle aynı nesne: {ReferenceEquals(button.LargeImage, _brandLarge)}). ");
        if (container is null)
        {
            // With no container found, it counts over the whole ribbon how many elements are bound
            // to any ribbon item, as a hint about how the tree is bound.
            var withDataContext = Descendants(ribbon).OfType<System.Windows.FrameworkElement>()
                .Count(e => e.DataContext is Autodesk.Windows.RibbonItem);
            text.Append($"Veri bağlamı bu düğme olan öğe yok; veri bağlamı RibbonItem olan öğe sayısı: {withDataContext}.");
            return text.ToString();
        }
        text.Append($"Düğme öğesi: {container.GetType().FullName}. Alt ağaç: ");
        // Only the first 40 descendants are listed, to keep the log line bounded.
        foreach (var element in Descendants(container).OfType<System.Windows.FrameworkElement>().Take(40))
        {
            text.Append(element.GetType().Name)
                .Append('[').Append(element.ActualWidth.ToString("0")).Append('x')
                .Append(element.ActualHeight.ToString("0"));
            if (element is System.Windows.Controls.Image img)
            {
                text.Append(" kaynak=").Append(img.Source?.GetType().Name ?? "yok");
            }
            text.Append("] ");
        }
        return text.ToString();
    }

    /// <summary>
    /// Returns null when the embedded resource does not exist.
    /// </summary>
    private static BitmapImage? LoadBrandImage(string fileName)
    {
        using var stream = typeof(RibbonBuilder).Assembly
            .GetManifestResourceStream("GalveTec.Brand." + fileName);
        if (stream is null)
        {
            return null;
        }
        var image = new BitmapImage();
        image.BeginInit();
        // OnLoad reads the whole stream during EndInit, so disposing the stream when the method
        // returns does not affect the image.
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = stream;
        image.EndInit();
        // Freezing makes the bitmap immutable and usable from any thread.
        image.Freeze();
        return image;
    }

    /// <summary>
    /// Kendi sekmelerimizdeki üst üste dizilmiş küçük düğmelerin yazılarını gizler
    /// ve logo düğmesinin yazısını boşaltır.
    /// </summary>
    public static void HideStackedButtonLabels(Action<string>? log = null)
    {
        try
        {
            var ribbon = ComponentManager.Ribbon;
            // Does nothing before a build has recorded tab titles.
            if (ribbon is null || GalveTecTabs.Count == 0)
            {
                return;
            }

            var titles = new HashSet<string>(GalveTecTabs, StringComparer.Ordinal);
            foreach (var tab in ribbon.Tabs.Where(t => titles.Contains(t.Title ?? string.Empty)))
            {
                foreach (var panel in tab.Panels)
                {
                    // Buttons inside row panels are the stacked small buttons; hiding their text
                    // leaves icon-only rows.
                    foreach (var row in panel.Source.Items.OfType<Autodesk.Windows.RibbonRowPanel>())
                    {
                        foreach (var button in row.Items.OfType<Autodesk.Windows.RibbonButton>())
                        {
                            button.ShowText = false;
                        }
                    }

                    // The logo button's text is blanked, but its panel title stays.
                    foreach (var button in panel.Source.Items.OfType<Autodesk.Windows.RibbonButton>()
                        .Where(b => b.Id?.EndsWith(BrandButtonName, StringComparison.Ordinal) == true))
                    {
                        button.Text = string.Empty;
                    }
                }
            }
        }
        catch (Exception e)
        {
            log?.Invoke($"Küçük buton yazıları gizlenemedi: {e.Message}");
        }
    }

    /// <summary>
    /// True when any group of the panel definition holds at least one planned item.
    /// </summary>
    private static bool HasPlanned(RibbonPanelDefinition definition)
        => definition.Groups.Any(g => g.Items.OfType<PlannedItem>().Any());

    /// <summary>
    /// Bir öbeği panele açılır menü, bölünmüş düğme, tek düğme ya da
    /// üst üste dizilmiş düğmeler olarak ekler.
    /// </summary>
    private static void AddChunk(
        RibbonPanel panel,
        IReadOnlyList<RibbonSlot> chunk,
        AppLanguage language,
        IconPalette palette,
        Type? plannedButtonType)
    {
        // Button data is built for every slot before deciding the shape; planned slots require a
        // non-null planned button type.
        var buttons = chunk
            .Select(slot => slot.Command is { } cmd
                ? BuildButton(cmd, language, palette)
                : BuildPlannedButton(slot.Planned!, language, palette, plannedButtonType!))
            .ToList();

        if (chunk is PulldownChunk pulldown)
        {
            var title = pulldown.Menu.Title.Get(language);
            // The internal name comes from the menu's icon key, and the title doubles as the
            // tooltip; icons are set only when that key is known.
            var data = new PulldownButtonData("galvetec.pulldown." + pulldown.Menu.IconKey, title) { ToolTip = title };
            if (GalveTecIcons.Find(pulldown.Menu.IconKey) is { } iconDef)
            {
                data.LargeImage = IconRenderer.Render(iconDef, 32, palette);
                data.Image = IconRenderer.Render(iconDef, 16, palette);
            }
            var pulldownButton = (PulldownButton)panel.AddItem(data);
            foreach (var b in buttons)
            {
                pulldownButton.AddPushButton(b);
            }
            return;
        }

        // A split chunk with a single button falls through and becomes a plain button.
        if (chunk is SplitChunk && buttons.Count > 1)
        {
            var split = (SplitButton)panel.AddItem(
                new SplitButtonData("galvetec.split." + chunk[0].Key, buttons[0].Text));
            // Turning synchronization off keeps the first button on the face of the split button
            // instead of the last one used.
            split.IsSynchronizedWithCurrentItem = false;
            foreach (var b in buttons)
            {
                split.AddPushButton(b);
            }
            return;
        }

        // One button is added plainly, two are stacked as a pair, and otherwise the first three
        // are stacked.
        switch (buttons.Count)
        {
            case 1:
                panel.AddItem(buttons[0]);
                break;
            case 2:
                panel.AddStackedItems(buttons[0], buttons[1]);
                break;
            default:
                panel.AddStackedItems(buttons[0], buttons[1], buttons[2]);
                break;
        }
    }

    /// <summary>
    /// Henüz hazır olmayan bir komut için yerleşim ve ikon önizlemesi sunan düğme kurar.
    /// </summary>
    private static PushButtonData BuildPlannedButton(
        PlannedItem planned,
        AppLanguage language,
        IconPalette palette,
        Type buttonType)
    {
        var title = planned.Title.Get(language);
        // Clicking the button runs the given type from its assembly; the internal name is built
        // from the icon key.
        var data = new PushButtonData("galvetec.planned." + planned.IconKey, title,
                                      buttonType.Assembly.Location, buttonType.FullName)
        {
            ToolTip = language == AppLanguage.Turkish
                ? title + " — henüz hazır değil. Yerleşim ve ikon önizlemesi (geliştirme derlemesi)."
                : title + " — not implemented yet. Layout and icon preview (development build)."
        };
        if (GalveTecIcons.Find(planned.IconKey) is { } iconDef)
        {
            data.LargeImage = IconRenderer.Render(iconDef, 32, palette);
            data.Image = IconRenderer.Render(iconDef, 16, palette);
        }
        return data;
    }

    private static PushButtonData BuildButton(IGalveTecCommand command, AppLanguage language, IconPalette palette)
    {
        var type = command.GetType();
        // The command's runtime type and its assembly location become the external command, and
        // the command Id doubles as the button's internal name.
        var data = new PushButtonData(
            command.Id,
            command.DisplayName.Get(language),
            type.Assembly.Location,
            type.FullName!)
        {
            ToolTip = command.Description.Get(language)
        };

        if (GalveTecIcons.Find(command.IconKey) is { } iconDef)
        {
            data.LargeImage = IconRenderer.Render(iconDef, 32, palette);
            data.Image = IconRenderer.Render(iconDef, 16, palette);
        }
        return data;
    }

    /// <summary>
    /// Returns whether the tab can be used; an ArgumentException counts as success, so an already
    /// existing tab with that title is reused.
    /// </summary>
    private static bool TryCreateTab(UIControlledApplication application, string tabTitle)
    {
        try
        {
            application.CreateRibbonTab(tabTitle);
            return true;
        }
        catch (Autodesk.Revit.Exceptions.ArgumentException)
        {
            return true;
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException)
        {
            // An ApplicationException means the tab could not be created, and BuildRibbon skips
            // it.
            return false;
        }
    }

    /// <summary>
    /// Only the Light theme selects the light palette; any other theme, or any error while reading
    /// the theme, falls back to Dark.
    /// </summary>
    private static IconPalette CurrentPalette()
    {
        try
        {
            return UIThemeManager.CurrentTheme == UITheme.Light
                ? IconRenderer.Light
                : IconRenderer.Dark;
        }
        catch
        {
            return IconRenderer.Dark;
        }
    }
}
