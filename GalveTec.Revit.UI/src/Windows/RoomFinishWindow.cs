/*
 * A modal WPF dialog where the user reviews floor, wall and ceiling finishes worked out for rooms
 * from a text rule library. The user can also override finishes by hand, map finish materials to
 * plan hatches and colors, pick tag types per room name, and confirm with Apply. Every control
 * writes straight into the shared RoomFinishSettings object; most edits then call Refresh on the
 * RoomFinishTable built from it, and the table's Changed event runs OnTableChanged to rebuild
 * banners, usage counts and the footer summary. The Settings button swaps the rooms grid for a tab
 * control holding the General, Hatch and Tags pages. Grid cells start editing on one click, and
 * committed combo values are written back through Background-priority dispatcher posts, which
 * OnAccept drains before it validates colors and closes with a true result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using GalveTec.Core.RoomFinishes;
using GalveTec.Contracts.Localization;

namespace GalveTec.Revit.UI.Windows;

// Revit API yok. Mahalleri kurallardan doldur. Kural kütüphanesi düzenlenebilir ve
// tablodan elle değer verilebilir.
public sealed partial class RoomFinishWindow : Window
{
    /// <summary>
    /// Culture used by Key and by PatternRow.Material, so both uppercase material names with the
    /// same Turkish rules and produce equal keys; for example "seramik" becomes "SERAMİK" with a
    /// dotted capital I.
    /// </summary>
    private static readonly CultureInfo Turkish = CultureInfo.GetCultureInfo("tr-TR");
    /// <summary>
    /// Static brushes shared by every instance and by the converters below; Ink freezes each one,
    /// so none can be modified after creation.
    /// </summary>
    private static readonly Brush Fg = Ink("#233448");
    private static readonly Brush Muted = Ink("#607086");
    private static readonly Brush Teal = Ink("#087E8B");
    private static readonly Brush TealSoft = Ink("#E3F3F4");
    private static readonly Brush Warn = Ink("#9A5B00");
    private static readonly Brush WarnSoft = Ink("#FFF5E6");
    private static readonly Brush ErrorInk = Ink("#AF302B");
    private static readonly Brush Line = Ink("#DEE5EC");

    /// <summary>
    /// Edited in place by the controls in this window with no copy taken, so values set before a
    /// Cancel remain in the caller's object.
    /// </summary>
    private readonly RoomFinishSettings _settings;
    /// <summary>
    /// Derives rows, the assignment plan, the hatch plan and the choice lists from the settings;
    /// Refresh recalculates it, and its Changed event re-runs OnTableChanged.
    /// </summary>
    private readonly RoomFinishTable _table;
    private readonly AppLanguage _language;
    /// <summary>
    /// Editable wrappers around the FinishPattern objects; after any edit, add or remove,
    /// OnPatternsChanged copies their models back into _settings.Patterns in grid order.
    /// </summary>
    private readonly ObservableCollection<PatternRow> _patterns = new();

    // Ekran başına hiçbir zaman iki DataGrid görünmez.
    private readonly TabControl _tabs = new();
    /// <summary>
    /// Hosts the visible page, which is either _mainPage with the rooms grid or _tabs with the
    /// settings; ShowSettings swaps between them while the header and footer stay docked.
    /// </summary>
    private readonly ContentControl _page = new();
    private readonly Button _settingsButton = SecondaryButton("");
    /// <summary>
    /// Holds the "only selected" and "only empty" checkboxes; Footer creates them, but they appear
    /// inside the Scope card on the General tab.
    /// </summary>
    private readonly StackPanel _scopeOptions = new();
    private UIElement _mainPage;
    /// <summary>
    /// Kept as a field so OnTableChanged can put the pattern count in its header and OnAccept can
    /// select it when a color cannot be read.
    /// </summary>
    private readonly TabItem _materialsTab = new();

    private readonly DataGrid _rooms;
    private readonly DataGrid _materials;
    private readonly TextBlock _summary = new() { FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center };
    /// <summary>
    /// Validation line above the footer options; it stays collapsed until OnAccept finds a color it
    /// cannot read.
    /// </summary>
    private readonly TextBlock _error = new() { Foreground = ErrorInk, TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed, Margin = new Thickness(0, 0, 0, 8) };
    private readonly TextBlock _roomBannerText = new() { TextWrapping = TextWrapping.Wrap, Foreground = Warn };
    /// <summary>
    /// Warning strip above the rooms grid listing unmatched names and rule errors; Banner creates
    /// it collapsed.
    /// </summary>
    private readonly Border _roomBanner;
    private readonly TextBlock _materialBannerText = new() { TextWrapping = TextWrapping.Wrap, Foreground = Warn, VerticalAlignment = VerticalAlignment.Center };
    /// <summary>
    /// Warning strip on the hatch tab; MaterialsPage replaces its single child with a panel that
    /// holds the text and the add button.
    /// </summary>
    private readonly Border _materialBanner;
    private readonly Button _addUnmapped = SecondaryButton("");
    /// <summary>
    /// Lists the unreadable rule lines under the rules editor, and is empty when there are none.
    /// </summary>
    private readonly TextBlock _ruleErrors = new() { Foreground = ErrorInk, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };
    /// <summary>
    /// Shows how many names carry manual overrides; OnTableChanged rewrites it.
    /// </summary>
    private readonly TextBlock _overrideCount = new() { Foreground = Muted, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 10) };
    private readonly TextBox _rulesBox;
    /// <summary>
    /// Debounce timer: each keystroke restarts it, so the rules are parsed only 400 ms after typing
    /// stops.
    /// </summary>
    private readonly DispatcherTimer _rulesTimer;

    /// <summary>
    /// Builds every page once, connects the table's Changed event, then runs OnTableChanged so the
    /// banners and summary are filled before the window appears.
    /// </summary>
    private RoomFinishWindow(RoomFinishSettings settings, LocalizedText title, AppLanguage language)
    {
        _settings = settings;
        _language = language;
        // The table receives both the settings and settings.Project; Footer later reads the active
        // view and rooms from that project.
        _table = new RoomFinishTable(settings, settings.Project);
        // Each row calls OnPatternsChanged only when its material, hatch or color actually changes
        // value.
        foreach (var pattern in _settings.Patterns)
            _patterns.Add(new PatternRow(pattern, OnPatternsChanged));

        Title = title.Get(language);
        // Yüksekliği ekrana göre kısılır.
        Width = 1080;
        // Height is capped by the screen: with a 700-pixel work area the window opens 640 high
        // instead of 720, never below MinHeight.
        Height = Math.Min(720, SystemParameters.WorkArea.Height - 60);
        MinWidth = 820;
        MinHeight = 520;
        // CenterOwner works from the owner handle that ShowFor sets before calling ShowDialog.
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ShowInTaskbar = false;
        FontFamily = new FontFamily("Segoe UI");
        FontSize = 13;
        Background = Ink("#F3F5F8");
        Foreground = Fg;
        BrandIcon.Apply(this);

        _roomBanner = Banner(_roomBannerText);
        _materialBanner = Banner(_materialBannerText);
        _rooms = RoomsGrid();
        _materials = MaterialsGrid();
        _rulesBox = new TextBox
        {
            Text = _settings.Rules,
            AcceptsReturn = true,
            FontFamily = new FontFamily("Consolas"),
            FontSize = 13,
            Height = 240,
            TextWrapping = TextWrapping.NoWrap,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            Padding = new Thickness(6),
            BorderBrush = Line,
        };
        // Tick calls FlushRules, which stops the timer, so the timer fires at most once per pause
        // in typing.
        _rulesTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(400) };
        _rulesTimer.Tick += (_, _) => FlushRules();
        // Stopping and restarting resets the interval: two seconds of steady typing give a single
        // flush 400 ms after the last key.
        _rulesBox.TextChanged += (_, _) => { _rulesTimer.Stop(); _rulesTimer.Start(); };

        var page = new DockPanel { Background = Background };
        var header = Header();
        DockPanel.SetDock(header, Dock.Top);
        page.Children.Add(header);
        var footer = Footer();
        DockPanel.SetDock(footer, Dock.Bottom);
        page.Children.Add(footer);

        // The General page is built after Footer has put the scope checkboxes into _scopeOptions,
        // which that page places in its Scope card.
        _mainPage = RoomsPage();
        _materialsTab.Content = MaterialsPage();
        // Tab order is General, Hatch, Tags; OnTableChanged sets the Hatch tab header later with
        // the pattern count.
        _tabs.Items.Add(new TabItem
        {
            Header = T("Genel", "General"),
            Content = AdvancedPage(),
            Padding = new Thickness(14, 6, 14, 6),
        });
        _tabs.Items.Add(_materialsTab);
        _tabs.Items.Add(new TabItem
        {
            Header = T("Etiketler", "Tags"),
            Content = TagsPage(),
            Padding = new Thickness(14, 6, 14, 6),
        });
        _tabs.Background = Brushes.Transparent;
        _materialsTab.Padding = new Thickness(14, 6, 14, 6);

        // Only _page changes between the rooms grid and the tabs, so the footer and its Apply
        // button are always reachable.
        _page.Margin = new Thickness(26, 0, 26, 0);
        _page.Content = _mainPage;
        page.Children.Add(_page);
        Content = page;

        // Every Changed event raised by the table re-runs OnTableChanged; the direct call covers
        // the state the window opens with.
        _table.Changed += (_, _) => OnTableChanged();
        OnTableChanged();
    }

    /// <summary>
    /// Opens the window modally over a native window handle and returns true only when OnAccept set
    /// DialogResult; Cancel, Escape or closing the window return false.
    /// </summary>
    public static bool ShowFor(RoomFinishSettings settings, LocalizedText title, AppLanguage language, nint ownerWindow)
    {
        var window = new RoomFinishWindow(settings, title, language);
        // WindowInteropHelper lets a WPF window take a Win32 handle as its owner, which keeps the
        // dialog above that window and lets it center on it.
        new WindowInteropHelper(window).Owner = ownerWindow;
        return window.ShowDialog() == true;
    }

    /// <summary>
    /// The header holds only the Settings toggle docked right; LastChildFill false keeps the button
    /// from stretching across the row.
    /// </summary>
    private DockPanel Header()
    {
        var header = new DockPanel { Margin = new Thickness(26, 8, 26, 0), LastChildFill = false };
        _settingsButton.Content = T("Ayarlar", "Settings");
        // The argument is true while the rooms page is showing, so each click toggles between the
        // rooms grid and the settings tabs.
        _settingsButton.Click += (_, _) => ShowSettings(_page.Content != _tabs);
        DockPanel.SetDock(_settingsButton, Dock.Right);
        header.Children.Add(_settingsButton);
        return header;
    }

    /// <summary>
    /// Commits pending grid edits and rule text still waiting on the timer before switching, so an
    /// edit in progress is not lost with the page that hides.
    /// </summary>
    private void ShowSettings(bool show)
    {
        // The true argument also exits edit mode, which ends the cell editor before its row leaves
        // view.
        _rooms.CommitEdit(DataGridEditingUnit.Row, true);
        _materials.CommitEdit(DataGridEditingUnit.Row, true);
        FlushRules();
        _page.Content = show ? _tabs : _mainPage;
        _settingsButton.Content = show ? T("Mahallere dön", "Back to rooms") : T("Ayarlar", "Settings");
    }

    /// <summary>
    /// Builds the footer: error line, hatch option with the active view note, summary, and
    /// Cancel/Apply buttons; the scope checkboxes it creates go to _scopeOptions instead.
    /// </summary>
    private StackPanel Footer()
    {
        var project = _table.Project;
        var footer = new StackPanel { Margin = new Thickness(26, 10, 26, 18) };
        footer.Children.Add(_error);

        var options = new WrapPanel { Margin = new Thickness(0, 0, 0, 12) };
        // The box is checked for any mode other than Off; checking always stores Filled, so
        // another non-Off mode is replaced once the box is toggled.
        var hatchPlan = new CheckBox
        {
            Content = T("Planda tara", "Hatch in plan"),
            IsChecked = _settings.HatchMode != FinishHatchMode.Off,
            Margin = new Thickness(0, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        // Handlers are attached after IsChecked is set, so building the box neither writes the
        // setting nor triggers an update.
        hatchPlan.Checked += (_, _) =>
        {
            _settings.HatchMode = FinishHatchMode.Filled;
            // Only the summary is recalculated here; the table is not refreshed for a hatch mode
            // change.
            UpdateSummary();
        };
        hatchPlan.Unchecked += (_, _) =>
        {
            _settings.HatchMode = FinishHatchMode.Off;
            UpdateSummary();
        };
        options.Children.Add(hatchPlan);
        // Shows the active view name, or a warning that hatching is skipped because the active
        // view is not a floor plan.
        options.Children.Add(new TextBlock
        {
            Text = project.ActiveViewIsFloorPlan
                ? T($"({project.ActiveViewName})", $"({project.ActiveViewName})")
                : T("(etkin görünüm kat planı değil: şema güncellenir, görünüme uygulanmaz)",
                    "(active view is not a floor plan: hatching is skipped)"),
            Foreground = project.ActiveViewIsFloorPlan ? Muted : Warn,
            Margin = new Thickness(0, 0, 28, 0),
            VerticalAlignment = VerticalAlignment.Center,
        });
        // Counts rooms whose Key appears in SelectedKeys; for example, 4 rooms with 2 of their
        // keys selected give "(2 selected)".
        var selectedCount = project.Rooms.Count(room => project.SelectedKeys.Contains(room.Key));
        // Stays enabled when no room is selected but the option is already on, so the user can
        // still turn it off.
        var onlySelected = new CheckBox
        {
            Content = T($"Yalnız seçili mahaller ({selectedCount} seçili)",
                $"Only selected rooms ({selectedCount} selected)"),
            IsChecked = _settings.OnlySelected,
            IsEnabled = selectedCount > 0 || _settings.OnlySelected,
            Margin = new Thickness(0, 0, 28, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        // Scope flags change which rooms the table plans for, so each toggle refreshes it.
        onlySelected.Checked += (_, _) => { _settings.OnlySelected = true; _table.Refresh(); };
        onlySelected.Unchecked += (_, _) => { _settings.OnlySelected = false; _table.Refresh(); };
        _scopeOptions.Children.Add(onlySelected);
        var empty = new CheckBox
        {
            Content = T("Dolu kaplama alanlarına dokunma", "Leave filled finish fields alone"),
            IsChecked = _settings.OnlyEmpty,
            ToolTip = T("Yalnız boş alanlar doldurulur; mahalde zaten yazılı olan değer korunur.",
                "Only empty fields are filled; a value already written on the room is kept."),
            VerticalAlignment = VerticalAlignment.Center,
        };
        empty.Checked += (_, _) => { _settings.OnlyEmpty = true; _table.Refresh(); };
        empty.Unchecked += (_, _) => { _settings.OnlyEmpty = false; _table.Refresh(); };
        empty.Margin = new Thickness(0, 12, 0, 0);
        _scopeOptions.Children.Add(empty);
        footer.Children.Add(options);

        var actions = new DockPanel();
        var buttons = new StackPanel { Orientation = Orientation.Horizontal };
        // IsCancel makes both this button and Escape close the dialog with a false result without
        // running OnAccept.
        var cancel = new Button
        {
            Content = T("Vazgeç", "Cancel"),
            IsCancel = true,
            MinWidth = 100,
            Padding = new Thickness(16, 9, 16, 9),
            Background = Brushes.White,
            BorderBrush = Ink("#D5DDE5"),
        };
        // Apply is not a default button, so Enter does not trigger it; it closes the window only
        // through OnAccept.
        var apply = new Button
        {
            Content = T("Kaplamaları uygula", "Apply finishes"),
            MinWidth = 120,
            Padding = new Thickness(20, 9, 20, 9),
            Margin = new Thickness(10, 0, 0, 0),
            Background = Teal,
            Foreground = Brushes.White,
            BorderThickness = new Thickness(0),
            FontWeight = FontWeights.SemiBold,
        };
        apply.Click += (_, _) => OnAccept();
        buttons.Children.Add(cancel);
        buttons.Children.Add(apply);
        DockPanel.SetDock(buttons, Dock.Right);
        actions.Children.Add(buttons);
        // Added last, so it fills the width left of the buttons docked right.
        actions.Children.Add(_summary);
        footer.Children.Add(actions);
        return footer;
    }

    /// <summary>
    /// The room banner docks above the grid; the grid, added last, fills the rest of the page.
    /// </summary>
    private DockPanel RoomsPage()
    {
        var page = new DockPanel { Margin = new Thickness(0, 12, 0, 0) };
        DockPanel.SetDock(_roomBanner, Dock.Top);
        page.Children.Add(_roomBanner);
        page.Children.Add(_rooms);
        return page;
    }

    /// <summary>
    /// Builds the hatch tab: an explanation, a warning strip with an "Add to table" button, the
    /// materials grid, and an add/delete toolbar docked at the bottom.
    /// </summary>
    private DockPanel MaterialsPage()
    {
        var root = new DockPanel { Margin = new Thickness(0, 12, 0, 0) };
        var header = new TextBlock
        {
            Text = T("Tarama mahal adına değil malzemeye bağlıdır: seramik olan her mahal aynı taramayı alır. Renk boşsa açık gri çizilir; siyah beyaz baskıda en temiz sonuç budur.",
                "The hatch follows the material, not the room name: every ceramic room gets the same hatch. An empty color draws light gray; that prints cleanest in black and white."),
            Foreground = Muted,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 10),
        };
        DockPanel.SetDock(header, Dock.Top);
        root.Children.Add(header);

        // Detaches the text from the Border that Banner created; a WPF element can have only one
        // parent, so it must be released before it goes into the new DockPanel.
        _materialBanner.Child = null;
        _addUnmapped.Content = T("Tabloya ekle", "Add to table");
        _addUnmapped.Margin = new Thickness(12, 0, 0, 0);
        _addUnmapped.Click += (_, _) => AddUnmappedMaterials();
        var banner = new DockPanel();
        DockPanel.SetDock(_addUnmapped, Dock.Right);
        banner.Children.Add(_addUnmapped);
        banner.Children.Add(_materialBannerText);
        _materialBanner.Child = banner;
        DockPanel.SetDock(_materialBanner, Dock.Top);
        root.Children.Add(_materialBanner);

        var toolbar = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 10, 0, 0) };
        var add = SecondaryButton(T("Malzeme ekle", "Add material"));
        // New rows start with an empty material and the Dots hatch, and open straight into editing
        // the material cell.
        add.Click += (_, _) => AddMaterial("", FinishHatch.Dots, beginEdit: true);
        var remove = SecondaryButton(T("Seçili malzemeyi sil", "Delete selected material"));
        remove.Margin = new Thickness(8, 0, 0, 0);
        remove.Click += (_, _) => RemoveSelectedMaterial();
        toolbar.Children.Add(add);
        toolbar.Children.Add(remove);
        // The toolbar is docked before the grid is added, so the grid, as the last child, fills
        // the space between banner and toolbar.
        DockPanel.SetDock(toolbar, Dock.Bottom);
        root.Children.Add(toolbar);
        root.Children.Add(_materials);
        return root;
    }

    /// <summary>
    /// Builds the Tags tab: one row per table row, each with a combo box that picks a tag type.
    /// </summary>
    private DockPanel TagsPage()
    {
        var page = new DockPanel { Margin = new Thickness(0, 12, 0, 0) };
        var text = new TextBlock
        {
            Text = T("Yalnız aktif görünümdeki mevcut mahal etiketlerinin tipi değiştirilir. Etiket konumları ve kaplama değerleri korunur; yeni etiket oluşturulmaz. Tipin gösterdiği bilgiler aile tarafından belirlenir.",
                "Only existing room tags in the active view change type. Positions and finish values are preserved; no new tags are created. Visible fields are defined by the family."),
            TextWrapping = TextWrapping.Wrap,
            Foreground = Muted,
            Margin = new Thickness(0, 0, 0, 12),
        };
        DockPanel.SetDock(text, Dock.Top);
        page.Children.Add(text);

        // The first entry has an empty key, meaning keep the current tag; UpdateSummary counts
        // only choices whose TypeKey is not empty.
        var types = new List<RoomFinishTagType> { new("", T("Mevcut etiketi koru", "Keep existing tag")) };
        types.AddRange(_settings.TagTypes);
        var grid = MakeGrid();
        // TagChoices is created from the table rows present at this point, one choice per row
        // carrying its name, and the grid edits those objects directly.
        _settings.TagChoices = _table.Rows
            .Select(row => new RoomFinishTagChoice { RoomName = row.Name }).ToList();
        grid.ItemsSource = _settings.TagChoices;
        grid.Columns.Add(new DataGridTextColumn
        {
            Header = T("Mahal", "Room"),
            Binding = new Binding(nameof(RoomFinishTagChoice.RoomName)),
            IsReadOnly = true,
            Width = new DataGridLength(1, DataGridLengthUnitType.Star),
        });

        // Each cell gets its own ComboBox from this factory; it shows Label, stores Key, and
        // writes it into TypeKey through a two-way SelectedValue binding.
        var editor = new FrameworkElementFactory(typeof(ComboBox));
        editor.SetValue(ItemsControl.ItemsSourceProperty, types);
        editor.SetValue(ItemsControl.DisplayMemberPathProperty, nameof(RoomFinishTagType.Label));
        editor.SetValue(Selector.SelectedValuePathProperty, nameof(RoomFinishTagType.Key));
        editor.SetBinding(Selector.SelectedValueProperty, new Binding(nameof(RoomFinishTagChoice.TypeKey))
        {
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
        });
        editor.SetValue(MarginProperty, new Thickness(0, 3, 0, 3));
        // The summary update is posted at Background priority, so it runs after the binding has
        // written the new TypeKey.
        editor.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler((_, _) =>
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(UpdateSummary))));
        grid.Columns.Add(new DataGridTemplateColumn
        {
            Header = T("Etiket ailesi / tipi", "Tag family / type"),
            CellTemplate = new DataTemplate { VisualTree = editor },
            Width = new DataGridLength(2, DataGridLengthUnitType.Star),
        });
        page.Children.Add(grid);
        return page;
    }

    /// <summary>
    /// Builds the General tab inside a vertical scroll viewer: the scope card, the floor target
    /// selector, the collapsible rule library editor, and the manual override card.
    /// </summary>
    private ScrollViewer AdvancedPage()
    {
        var page = new StackPanel { Margin = new Thickness(0, 12, 0, 12) };
        page.Children.Add(Card(T("Uygulama kapsamı", "Scope"), null, _scopeOptions));

        var target = new ComboBox { Width = 320, HorizontalAlignment = HorizontalAlignment.Left };
        // One item per FloorFinishTarget value, labelled through EnumLabel, with the value kept in
        // Tag for the selection handler.
        foreach (var value in Enum.GetValues<FloorFinishTarget>())
            target.Items.Add(new ComboBoxItem { Content = EnumLabel(value), Tag = value });
        // Preselects the item whose Tag equals the current setting.
        target.SelectedItem = target.Items.OfType<ComboBoxItem>().First(item => Equals(item.Tag, _settings.FloorTarget));
        // Writes the chosen target straight into settings with no refresh, so the table keeps the
        // values read when the window opened, as the card text states.
        target.SelectionChanged += (_, _) =>
        {
            if (target.SelectedItem is ComboBoxItem { Tag: FloorFinishTarget value })
                _settings.FloorTarget = value;
        };
        page.Children.Add(Card(
            T("Döşeme değerinin yazılacağı Revit parametresi", "Revit parameter the floor value is written to"),
            T("Türk şablonlarında döşeme kaplaması çoğunlukla Base Finish alanındadır; plandaki tarama da aynı alana bağlanır. Değişiklik uygulamada geçerli olur; tablodaki sayılar pencere açılırken okunan değerlerle hesaplanır.",
                "In Turkish templates the floor finish usually lives in Base Finish; the plan hatch is bound to the same field. The change takes effect on apply; the counts in the table use the values read when the window opened."),
            target));

        var rules = new StackPanel();
        rules.Children.Add(_rulesBox);
        rules.Children.Add(_ruleErrors);
        var defaults = SecondaryButton(T("Varsayılan kurallara dön", "Restore default rules"));
        defaults.Margin = new Thickness(0, 10, 0, 0);
        defaults.HorizontalAlignment = HorizontalAlignment.Left;
        defaults.Click += (_, _) =>
        {
            // Replacing the text fires TextChanged, so the default rules reach the table through
            // the debounce timer just like typed edits.
            if (Ask(T("Kural kütüphanesi varsayılan listeyle değiştirilsin mi?",
                "Replace the rule library with the default list?")))
                _rulesBox.Text = "# Islak hacimler\nBANYO, E.BANYO, EBEVEYN BANYO, WC, TUVALET, LAVABO, DUŞ : SERAMİK | FAYANS | BOYA\nÇAMAŞIR, ÇAMAŞIRHANE : SERAMİK | FAYANS | BOYA\nMUTFAK : SERAMİK | BOYA | BOYA\n\n# Yaşam hacimleri\nSALON, OTURMA ODASI, YEMEK ODASI : PARKE | BOYA | BOYA\nE.Y.ODASI, EBEVEYN YATAK ODASI, YATAK ODASI, ÇOCUK ODASI, ÇALIŞMA ODASI, ODA : PARKE | BOYA | BOYA\n\n# Sirkülasyon\nMERDİVEN HOLÜ, MERDİVEN, SAHANLIK : SERAMİK | BOYA | BOYA\nANTRE, HOL, KORİDOR, VESTİYER, GİRİŞ : SERAMİK | BOYA | BOYA\n\n# Dış hacimler — boş alan: kural dokunmaz, etikette satır çıkmaz\nBALKON, FRANSIZ BALKON, TERAS : SERAMİK | |\n\n# Ortak ve teknik hacimler\nSU DEPOSU, KAZAN DAİRESİ, JENERATÖR, TESİSAT, SIĞINAK : ŞAP | SIVA | SIVA\nOTOPARK, GARAJ : ŞAP | SIVA | SIVA\nASANSÖR, ŞAFT, BACA : | |\n\n# Depolama\nKİLER, DEPO, ARDİYE : SERAMİK | BOYA | BOYA\n\n# Ticari\nDÜKKAN, MAĞAZA : SERAMİK | BOYA | BOYA";
        };
        rules.Children.Add(defaults);
        // The rule library sits in a collapsed Expander below the basic options.
        var library = new Expander
        {
            Header = T("Kural kütüphanesi · gelişmiş", "Rule library · advanced"),
            Margin = new Thickness(0, 8, 0, 8),
            Content = Card(
                T("Kural kütüphanesi", "Rule library"),
                T("Tablodaki bir ad elle verilmemişse buradan çözülür. Biçim: AD, AD : DÖŞEME | DUVAR | TAVAN. Boş alan dokunulmaz demektir. Önce tam ad, sonra içerir aranır; ilk tutan satır kazanır.",
                    "A name not set by hand in the table is resolved here. Format: NAME, NAME : FLOOR | WALL | CEILING. An empty field is left untouched. Exact names are tried first, then contains; the first matching line wins."),
                rules),
        };
        page.Children.Add(library);

        var overrides = new StackPanel();
        overrides.Children.Add(_overrideCount);
        var clear = SecondaryButton(T("Hepsini kurala döndür", "Return all to rules"));
        clear.HorizontalAlignment = HorizontalAlignment.Left;
        // Asks only when overrides exist; clearing them and refreshing sends every name back to
        // rule resolution.
        clear.Click += (_, _) =>
        {
            if (_settings.Overrides.Count > 0 && Ask(T(
                "Tablodan elle verilen bütün değerler silinsin ve adlar kurala dönsün mü?",
                "Delete every value set by hand and return the names to the rules?")))
            {
                _settings.Overrides.Clear();
                _table.Refresh();
            }
        };
        overrides.Children.Add(clear);
        page.Children.Add(Card(T("Elle verilen değerler", "Values set by hand"), null, overrides));

        return new ScrollViewer
        {
            Content = page,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
        };
    }

    /// <summary>
    /// Rooms grid over _table.Rows: name and count are read-only, while the three finish columns
    /// edit through combo boxes that OnRoomCellEditEnding writes back.
    /// </summary>
    private DataGrid RoomsGrid()
    {
        var grid = MakeGrid();
        grid.ItemsSource = _table.Rows;
        // Rows whose IsUnmatched is true get a warm background through a DataTrigger on the row
        // style.
        grid.RowStyle = new Style(typeof(DataGridRow))
        {
            Triggers =
            {
                new DataTrigger
                {
                    Binding = new Binding(nameof(RoomFinishRow.IsUnmatched)),
                    Value = true,
                    Setters = { new Setter(BackgroundProperty, Ink("#FFF7EA")) },
                },
            },
        };

        // An empty or non-string name is displayed as "(unnamed)".
        grid.Columns.Add(new DataGridTextColumn
        {
            Header = T("Mahal", "Room"),
            Binding = new Binding(nameof(RoomFinishRow.Name))
            {
                Mode = BindingMode.OneWay,
                Converter = new Conv(v => v is string s && s.Length > 0 ? s : T("(adsız)", "(unnamed)")),
            },
            IsReadOnly = true,
            Width = new DataGridLength(1.3, DataGridLengthUnitType.Star),
            ElementStyle = TextStyle(FontWeights.SemiBold, HorizontalAlignment.Left),
        });
        grid.Columns.Add(new DataGridTextColumn
        {
            Header = T("Adet", "Count"),
            Binding = new Binding(nameof(RoomFinishRow.Count)) { Mode = BindingMode.OneWay },
            IsReadOnly = true,
            Width = new DataGridLength(56),
            ElementStyle = TextStyle(FontWeights.Normal, HorizontalAlignment.Right),
        });
        // Only the floor column shows a hatch swatch; the star weights give floor 1.4 shares of
        // the width against 1 each for wall and ceiling.
        grid.Columns.Add(FinishColumn(T("Döşeme", "Floor"), FinishField.Floor, withSwatch: true, weight: 1.4));
        grid.Columns.Add(FinishColumn(T("Duvar", "Wall"), FinishField.Wall, withSwatch: false, weight: 1));
        grid.Columns.Add(FinishColumn(T("Tavan", "Ceiling"), FinishField.Ceiling, withSwatch: false, weight: 1));

        // The context-menu reset acts on the grid's CurrentItem, the row of the last current cell,
        // and does nothing if that is not a room row.
        var reset = new MenuItem { Header = T("Seçili mahali kurala döndür", "Reset selected room to rule") };
        reset.Click += (_, _) =>
        {
            if (grid.CurrentItem is RoomFinishRow row)
                _table.ResetToRule(row);
        };
        grid.ContextMenu = new ContextMenu { Items = { reset } };
        // On commit, this handler turns the editing combo's text into the row's field value.
        grid.CellEditEnding += OnRoomCellEditEnding;
        return grid;
    }

    /// <summary>
    /// Builds a read-only status pill. Its text, text color and background follow Source: rule,
    /// manual, or any other value shown as missing. The tooltip combines Source with RuleKeywords.
    /// </summary>
    private DataGridTemplateColumn StatusColumn()
    {
        var badge = new FrameworkElementFactory(typeof(TextBlock));
        badge.SetBinding(TextBlock.TextProperty, new Binding(nameof(RoomFinishRow.Source))
        {
            Converter = new Conv(v => v is FinishSource.Rule ? T("kural", "rule")
                : v is FinishSource.Override ? T("elle", "manual") : T("eksik", "missing")),
        });
        badge.SetBinding(TextBlock.ForegroundProperty, new Binding(nameof(RoomFinishRow.Source))
        {
            Converter = new Conv(v => v is FinishSource.Rule ? Muted
                : v is FinishSource.Override ? Teal : Warn),
        });
        badge.SetValue(TextBlock.FontWeightProperty, FontWeights.SemiBold);
        badge.SetValue(TextBlock.FontSizeProperty, 11.5);

        var pill = new FrameworkElementFactory(typeof(Border));
        pill.SetBinding(Border.BackgroundProperty, new Binding(nameof(RoomFinishRow.Source))
        {
            Converter = new Conv(v => v is FinishSource.Rule ? Ink("#EEF2F6")
                : v is FinishSource.Override ? TealSoft : WarnSoft),
        });
        pill.SetValue(Border.CornerRadiusProperty, new CornerRadius(9));
        pill.SetValue(Border.PaddingProperty, new Thickness(8, 1, 8, 2));
        pill.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Left);
        // The MultiBinding passes Source and RuleKeywords to SourceTip as values[0] and values[1].
        var keywords = new MultiBinding
        {
            Converter = new MultiConv(values => SourceTip(values[0], values[1])),
        };
        keywords.Bindings.Add(new Binding(nameof(RoomFinishRow.Source)));
        keywords.Bindings.Add(new Binding(nameof(RoomFinishRow.RuleKeywords)));
        pill.SetBinding(ToolTipProperty, keywords);
        pill.AppendChild(badge);

        return new DataGridTemplateColumn { Header = T("Durum", "Status"), CellTemplate = new DataTemplate { VisualTree = pill }, IsReadOnly = true, Width = new DataGridLength(76) };
    }

    /// <summary>
    /// Picks the tooltip text for a status pill: Override first, then Rule with a non-empty keyword
    /// list, Rule without keywords, and any other source as no match; for example Rule with
    /// ["BANYO", "WC"] gives "Rule: BANYO, WC".
    /// </summary>
    private string SourceTip(object source, object keywords)
    {
        return source switch
        {
            FinishSource.Override => T("Tablodan elle verildi; kuraldan önce gelir. Kurala döndürmek için satırın sonundaki düğme.",
                "Set by hand in the table; takes precedence over the rules. Use the button at the end of the row to return to the rule."),
            FinishSource.Rule when keywords is IReadOnlyList<string> { Count: > 0 } elements =>
                T("Kural: " + string.Join(", ", elements), "Rule: " + string.Join(", ", elements)),
            FinishSource.Rule => T("Kuraldan geliyor.", "Comes from a rule."),
            _ => T("Hiçbir kural bu ada uymuyor. Doldurmazsan bu mahallere dokunulmaz.",
                "No rule matches this name. If you leave it empty, these rooms are not touched."),
        };
    }

    /// <summary>
    /// Builds one finish column. The display template binds to the row property named after the
    /// field; the editing template is an editable combo box tagged with the field, which
    /// OnFinishComboLoaded fills and OnRoomCellEditEnding reads.
    /// </summary>
    private DataGridTemplateColumn FinishColumn(string header, FinishField field, bool withSwatch, double weight)
    {
        // The enum member name becomes the binding path, so each FinishField member must match a
        // RoomFinishRow property name for its column to show a value.
        var name = field.ToString();
        var display = new FrameworkElementFactory(typeof(StackPanel));
        display.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
        if (withSwatch)
        {
            var swatch = new FrameworkElementFactory(typeof(Image));
            // The swatch always follows FloorHatch, whatever field the column edits.
            swatch.SetBinding(Image.SourceProperty, new Binding(nameof(RoomFinishRow.FloorHatch))
            {
                Converter = new Conv(v => v is FinishHatch hatch ? HatchSwatch.For(hatch, 30, 16) : null),
            });
            // A null or non-hatch FloorHatch collapses the swatch, so the text moves to the left
            // edge.
            swatch.SetBinding(VisibilityProperty, new Binding(nameof(RoomFinishRow.FloorHatch))
            {
                Converter = new Conv(v => v is FinishHatch ? Visibility.Visible : Visibility.Collapsed),
            });
            swatch.SetValue(WidthProperty, 30d);
            swatch.SetValue(HeightProperty, 16d);
            swatch.SetValue(MarginProperty, new Thickness(0, 0, 8, 0));
            swatch.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            display.AppendChild(swatch);
        }
        var text = new FrameworkElementFactory(typeof(TextBlock));
        // An empty value reads "Keep existing", and the second binding greys it.
        text.SetBinding(TextBlock.TextProperty, new Binding(name)
        {
            Mode = BindingMode.OneWay,
            Converter = new Conv(v => v is string s && s.Length > 0 ? s : T("Değiştirme", "Keep existing")),
        });
        text.SetBinding(TextBlock.ForegroundProperty, new Binding(name)
        {
            Mode = BindingMode.OneWay,
            Converter = new Conv(v => v is string s && s.Length > 0 ? Fg : Muted),
        });
        text.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        display.AppendChild(text);
        // The arrow glyph marks the cell as a drop-down before the user clicks it.
        var arrow = new FrameworkElementFactory(typeof(TextBlock));
        arrow.SetValue(TextBlock.TextProperty, " ▾");
        arrow.SetValue(TextBlock.ForegroundProperty, Muted);
        arrow.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        display.AppendChild(arrow);

        var frame = new FrameworkElementFactory(typeof(Border));
        frame.SetValue(Border.BorderBrushProperty, Line);
        frame.SetValue(Border.BorderThicknessProperty, new Thickness(1));
        frame.SetValue(Border.CornerRadiusProperty, new CornerRadius(3));
        frame.SetValue(Border.PaddingProperty, new Thickness(7, 4, 7, 4));
        frame.SetValue(MarginProperty, new Thickness(0, 3, 0, 3));
        frame.AppendChild(display);

        var editor = new FrameworkElementFactory(typeof(ComboBox));
        editor.SetValue(ComboBox.IsEditableProperty, true);
        editor.SetValue(ItemsControl.IsTextSearchEnabledProperty, true);
        // The Tag carries the field, so the shared Loaded and edit-ending handlers know which
        // property this combo edits.
        editor.SetValue(TagProperty, field);
        editor.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        // Items and text are set on Loaded, when the combo already has its room row as
        // DataContext.
        editor.AddHandler(LoadedEvent, new RoutedEventHandler(OnFinishComboLoaded));

        return new DataGridTemplateColumn
        {
            Header = header,
            CellTemplate = new DataTemplate { VisualTree = frame },
            CellEditingTemplate = new DataTemplate { VisualTree = editor },
            Width = new DataGridLength(weight, DataGridLengthUnitType.Star),
        };
    }

    /// <summary>
    /// Builds a read-only column that shows Changes as "n rooms" in teal, or a muted dash when the
    /// value is zero or not an int.
    /// </summary>
    private DataGridTemplateColumn ChangesColumn()
    {
        var text = new FrameworkElementFactory(typeof(TextBlock));
        text.SetBinding(TextBlock.TextProperty, new Binding(nameof(RoomFinishRow.Changes))
        {
            Converter = new Conv(v => v is int n && n > 0 ? T($"{n} mahal", $"{n} rooms") : "—"),
        });
        text.SetBinding(TextBlock.ForegroundProperty, new Binding(nameof(RoomFinishRow.Changes))
        {
            Converter = new Conv(v => v is int n && n > 0 ? Teal : Muted),
        });
        text.SetValue(TextBlock.FontWeightProperty, FontWeights.SemiBold);
        return new DataGridTemplateColumn { Header = T("Değişecek", "Will change"), CellTemplate = new DataTemplate { VisualTree = text }, IsReadOnly = true, Width = new DataGridLength(92) };
    }

    /// <summary>
    /// Builds a column with a "Back to rule" link button that is visible only while IsManual is
    /// true; clicking it resets the row taken from the button's DataContext.
    /// </summary>
    private DataGridTemplateColumn ResetColumn()
    {
        var button = new FrameworkElementFactory(typeof(Button));
        button.SetValue(ContentProperty, T("Kurala döndür", "Back to rule"));
        button.SetValue(BackgroundProperty, Brushes.Transparent);
        button.SetValue(BorderThicknessProperty, new Thickness(0));
        button.SetValue(ForegroundProperty, Teal);
        button.SetValue(CursorProperty, Cursors.Hand);
        button.SetValue(PaddingProperty, new Thickness(4, 2, 4, 2));
        button.SetBinding(VisibilityProperty, new Binding(nameof(RoomFinishRow.IsManual))
        {
            Converter = new Conv(v => v is true ? Visibility.Visible : Visibility.Collapsed),
        });
        button.AddHandler(Button.ClickEvent, new RoutedEventHandler((sender, _) =>
        {
            if ((sender as FrameworkElement)?.DataContext is RoomFinishRow row)
                _table.ResetToRule(row);
        }));
        return new DataGridTemplateColumn { CellTemplate = new DataTemplate { VisualTree = button }, IsReadOnly = true, Width = new DataGridLength(110) };
    }

    /// <summary>
    /// Fills the finish editor when a cell enters edit mode. The localized "leave" entry comes
    /// first, followed by the table's choices for that field. The row's current value goes in as
    /// text, and then the list opens.
    /// </summary>
    private void OnFinishComboLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not ComboBox { Tag: FinishField field, DataContext: RoomFinishRow row } combo)
            return;

        var options = new List<string> { DontTouch };
        options.AddRange(_table.Choices(field));
        combo.ItemsSource = options;
        combo.Text = row.Get(field);
        // Removing before adding keeps a second Loaded on the same combo from attaching the
        // handler twice.
        combo.DropDownClosed -= OnComboDropDownClosed;
        combo.DropDownClosed += OnComboDropDownClosed;
        combo.Focus();
        // Opening is posted at Input priority so it runs after focus and layout settle; the
        // Func<bool> wraps the assignment expression.
        Dispatcher.BeginInvoke(DispatcherPriority.Input, new Func<bool>(() => combo.IsDropDownOpen = true));
    }

    /// <summary>
    /// Ends the edit once the drop-down closes, so a single pick commits the cell without another
    /// click.
    /// </summary>
    private void OnComboDropDownClosed(object sender, EventArgs e)
    {
        if (sender is not ComboBox combo) return;
        // Seçim metne işlendikten sonra bitir; aksi halde DataGrid seçimi eski değerle yazabiliyor.
        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
        {
            // Commits only if the cell is still editing, since the grid may already have committed
            // or cancelled the edit in the meantime.
            if (FindParent<DataGridCell>(combo) is { IsEditing: true } && FindParent<DataGrid>(combo) is { } grid)
                grid.CommitEdit(DataGridEditingUnit.Cell, true);
        }));
    }

    /// <summary>
    /// On commit, copies the combo text into the row's field; cancelled edits and cells without a
    /// field-tagged combo are ignored.
    /// </summary>
    private void OnRoomCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
        if (e.EditAction != DataGridEditAction.Commit ||
            e.Row.Item is not RoomFinishRow row ||
            FindChild<ComboBox>(e.EditingElement) is not { Tag: FinishField field } combo)
            return;

        // The "leave" entry maps to an empty string: picking "(leave)" in the Wall column stores
        // "" in Wall, and typing that exact label does the same.
        var value = combo.Text == DontTouch ? "" : combo.Text;
        // The write is posted at Background so it runs after the grid has finished ending the
        // edit; OnAccept pumps the dispatcher so the write has happened before it saves.
        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
        {
            switch (field)
            {
                case FinishField.Floor: row.Floor = value; break;
                case FinishField.Wall: row.Wall = value; break;
                // Any field other than Floor and Wall is written to Ceiling.
                default: row.Ceiling = value; break;
            }
        }));
    }

    /// <summary>
    /// The label depends on the window language, and it is compared at commit time in that same
    /// language.
    /// </summary>
    private string DontTouch => T("(dokunma)", "(leave)");

    /// <summary>
    /// Materials grid over _patterns: material is a text cell committed on lost focus, hatch and
    /// color have custom columns, and usage is read-only.
    /// </summary>
    private DataGrid MaterialsGrid()
    {
        var grid = MakeGrid();
        grid.ItemsSource = _patterns;

        // Material text passes through PatternRow.Material, which trims and uppercases it before
        // storing.
        grid.Columns.Add(new DataGridTextColumn
        {
            Header = T("Malzeme", "Material"),
            Binding = new Binding(nameof(PatternRow.Material)) { UpdateSourceTrigger = UpdateSourceTrigger.LostFocus },
            Width = new DataGridLength(1.2, DataGridLengthUnitType.Star),
            ElementStyle = TextStyle(FontWeights.SemiBold, HorizontalAlignment.Left),
        });
        grid.Columns.Add(HatchColumn());
        grid.Columns.Add(ColorColumn());
        // OnTableChanged sets Usage; a value of 0 displays as "not used".
        grid.Columns.Add(new DataGridTextColumn
        {
            Header = T("Kullanım", "Used by"),
            Binding = new Binding(nameof(PatternRow.Usage))
            {
                Mode = BindingMode.OneWay,
                Converter = new Conv(v => v is int n && n > 0 ? T($"{n} mahal", $"{n} rooms") : T("kullanılmıyor", "not used")),
            },
            IsReadOnly = true,
            Width = new DataGridLength(120),
            ElementStyle = TextStyle(FontWeights.Normal, HorizontalAlignment.Left),
        });

        grid.CellEditEnding += OnMaterialCellEditEnding;
        return grid;
    }

    /// <summary>
    /// The hatch column shows a 48×22 swatch with its label; editing uses a combo box that
    /// OnHatchComboLoaded fills on demand.
    /// </summary>
    private DataGridTemplateColumn HatchColumn()
    {
        var display = new FrameworkElementFactory(typeof(StackPanel));
        display.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
        var swatch = new FrameworkElementFactory(typeof(Image));
        swatch.SetBinding(Image.SourceProperty, new Binding(nameof(PatternRow.Hatch))
        {
            Converter = new Conv(v => v is FinishHatch hatch ? HatchSwatch.For(hatch, 48, 22) : null),
        });
        swatch.SetValue(WidthProperty, 48d);
        swatch.SetValue(HeightProperty, 22d);
        swatch.SetValue(MarginProperty, new Thickness(0, 0, 10, 0));
        display.AppendChild(swatch);
        var text = new FrameworkElementFactory(typeof(TextBlock));
        text.SetBinding(TextBlock.TextProperty, new Binding(nameof(PatternRow.Hatch))
        {
            Converter = new Conv(v => v is FinishHatch hatch ? EnumLabel(hatch) : ""),
        });
        text.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        display.AppendChild(text);

        var editor = new FrameworkElementFactory(typeof(ComboBox));
        editor.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        editor.AddHandler(LoadedEvent, new RoutedEventHandler(OnHatchComboLoaded));

        return new DataGridTemplateColumn
        {
            Header = T("Plandaki tarama", "Plan hatch"),
            CellTemplate = new DataTemplate { VisualTree = display },
            CellEditingTemplate = new DataTemplate { VisualTree = editor },
            Width = new DataGridLength(1.4, DataGridLengthUnitType.Star),
        };
    }

    /// <summary>
    /// The color column shows a 14×14 swatch with the text; a TextBox bound to Color is used while
    /// editing.
    /// </summary>
    private DataGridTemplateColumn ColorColumn()
    {
        var display = new FrameworkElementFactory(typeof(StackPanel));
        display.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
        var swatch = new FrameworkElementFactory(typeof(Border));
        swatch.SetValue(WidthProperty, 14d);
        swatch.SetValue(HeightProperty, 14d);
        swatch.SetValue(Border.CornerRadiusProperty, new CornerRadius(3));
        swatch.SetValue(Border.BorderBrushProperty, Line);
        swatch.SetValue(Border.BorderThicknessProperty, new Thickness(1));
        swatch.SetValue(MarginProperty, new Thickness(0, 0, 8, 0));
        // ColorBrush turns the stored text into the swatch fill.
        swatch.SetBinding(Border.BackgroundProperty, new Binding(nameof(PatternRow.Color))
        {
            Converter = new Conv(v => ColorBrush(v as string)),
        });
        display.AppendChild(swatch);
        var text = new FrameworkElementFactory(typeof(TextBlock));
        // An empty color reads "gray (default)".
        text.SetBinding(TextBlock.TextProperty, new Binding(nameof(PatternRow.Color))
        {
            Converter = new Conv(v => v is string s && s.Length > 0 ? s : T("gri (varsayılan)", "gray (default)")),
        });
        // The text turns red when FinishColors.TryResolve rejects the value; a resolved value
        // shows in the normal color if non-empty and muted otherwise.
        text.SetBinding(TextBlock.ForegroundProperty, new Binding(nameof(PatternRow.Color))
        {
            Converter = new Conv(v => FinishColors.TryResolve(v as string, out _)
                ? (v is string s && s.Length > 0 ? Fg : Muted)
                : ErrorInk),
        });
        text.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        display.AppendChild(text);

        var editor = new FrameworkElementFactory(typeof(TextBox));
        // The value is pushed on lost focus, so the row's normalization and change callback run
        // once per edit rather than per keystroke.
        editor.SetBinding(TextBox.TextProperty, new Binding(nameof(PatternRow.Color))
        {
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
        });
        editor.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        editor.SetValue(ToolTipProperty, T("#RRGGBB biçiminde; boş bırakılırsa açık gri.", "As #RRGGBB; empty means light gray."));

        return new DataGridTemplateColumn
        {
            Header = T("Renk", "Color"),
            CellTemplate = new DataTemplate { VisualTree = display },
            CellEditingTemplate = new DataTemplate { VisualTree = editor },
            Width = new DataGridLength(1, DataGridLengthUnitType.Star),
        };
    }

    /// <summary>
    /// Fills the hatch editor with one item per FinishHatch, each holding a swatch and label with
    /// the value in Tag. It then selects the row's current hatch and opens the list.
    /// </summary>
    private void OnHatchComboLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not ComboBox combo || combo.DataContext is not PatternRow row)
            return;

        // The count check keeps a combo that loads again from getting duplicate items.
        if (combo.Items.Count == 0)
        {
            foreach (var hatch in Enum.GetValues<FinishHatch>())
            {
                var item = new StackPanel { Orientation = Orientation.Horizontal };
                item.Children.Add(new Image
                {
                    Source = HatchSwatch.For(hatch, 48, 22),
                    Width = 48,
                    Height = 22,
                    Margin = new Thickness(0, 2, 10, 2),
                });
                item.Children.Add(new TextBlock { Text = EnumLabel(hatch), VerticalAlignment = VerticalAlignment.Center });
                combo.Items.Add(new ComboBoxItem { Content = item, Tag = hatch });
            }
        }

        // FirstOrDefault leaves nothing selected when no item carries the row's hatch.
        combo.SelectedItem = combo.Items.OfType<ComboBoxItem>().FirstOrDefault(item => Equals(item.Tag, row.Hatch));
        combo.DropDownClosed -= OnComboDropDownClosed;
        combo.DropDownClosed += OnComboDropDownClosed;
        combo.Focus();
        Dispatcher.BeginInvoke(DispatcherPriority.Input, new Func<bool>(() => combo.IsDropDownOpen = true));
    }

    /// <summary>
    /// On commit, reads the hatch from the selected item's Tag and posts the assignment; material
    /// and color cells commit through their own bindings and are not touched here.
    /// </summary>
    private void OnMaterialCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
        if (e.EditAction != DataGridEditAction.Commit || e.Row.Item is not PatternRow row)
            return;

        // The Func<FinishHatch> wraps the assignment expression; PatternRow.Hatch ignores an equal
        // value, so re-picking the same hatch causes no refresh.
        if (FindChild<ComboBox>(e.EditingElement) is { } combo &&
            combo.SelectedItem is ComboBoxItem { Tag: FinishHatch hatch })
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Func<FinishHatch>(() => row.Hatch = hatch));
    }

    /// <summary>
    /// Adds a pattern row, pushes it into settings and refreshes the table; with beginEdit the new
    /// row's material cell opens for typing.
    /// </summary>
    private void AddMaterial(string material, FinishHatch hatch, bool beginEdit)
    {
        var row = new PatternRow(new FinishPattern { Material = material, Hatch = hatch }, OnPatternsChanged);
        _patterns.Add(row);
        OnPatternsChanged();
        if (!beginEdit)
            return;

        // Posted at Background so the grid has created the new row before it is scrolled to,
        // selected and edited.
        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
        {
            _materials.ScrollIntoView(row);
            // Column 0 is the Material column.
            _materials.CurrentCell = new DataGridCellInfo(row, _materials.Columns[0]);
            _materials.SelectedCells.Clear();
            _materials.SelectedCells.Add(_materials.CurrentCell);
            _materials.Focus();
            _materials.BeginEdit();
        }));
    }

    /// <summary>
    /// Adds a row with hatch None for each material the hatch plan reports as unmapped, without
    /// opening an editor.
    /// </summary>
    private void AddUnmappedMaterials()
    {
        // The list is copied first because each AddMaterial refreshes the table, which may replace
        // the hatch plan while the loop runs.
        foreach (var material in _table.HatchPlan.UnmappedMaterials.ToList())
            AddMaterial(material, FinishHatch.None, beginEdit: false);
    }

    /// <summary>
    /// Removes the row of the current cell, or else the first selected cell's row; it does nothing
    /// when neither is a pattern row.
    /// </summary>
    private void RemoveSelectedMaterial()
    {
        // Committing first keeps a pending edit from landing on the row after it has been removed.
        _materials.CommitEdit(DataGridEditingUnit.Row, true);
        var row = _materials.CurrentCell.Item as PatternRow
            ?? _materials.SelectedCells.Select(cell => cell.Item).OfType<PatternRow>().FirstOrDefault();
        if (row is null)
            return;

        _patterns.Remove(row);
        OnPatternsChanged();
    }

    /// <summary>
    /// Rebuilds settings.Patterns from the wrapped models in grid order and recalculates the table,
    /// so usage counts and the unmapped list follow the edit.
    /// </summary>
    private void OnPatternsChanged()
    {
        _settings.Patterns = _patterns.Select(row => row.Model).ToList();
        _table.Refresh();
    }

    /// <summary>
    /// Updates everything derived from the table: the room banner, the material banner and its
    /// button, usage counts, rule error text, override count, the hatch tab header, and the
    /// summary.
    /// </summary>
    private void OnTableChanged()
    {
        var unmatched = _table.Rows.Count(row => row.IsUnmatched);
        var ruleErrors = _table.Plan.RuleErrors;
        var roomProblems = new List<string>();
        // For example, 3 unmatched names and 2 unreadable rule lines give a two-line banner; with
        // neither, the banner collapses.
        if (unmatched > 0)
            roomProblems.Add(T($"{unmatched} mahal adı hiçbir kurala uymuyor; en üstte turuncu. Doldurmazsan bu mahallere dokunulmaz.",
                $"{unmatched} room names match no rule; they are at the top in orange. If you leave them empty, these rooms are not touched."));
        if (ruleErrors.Count > 0)
            roomProblems.Add(T($"Kural kütüphanesinde anlaşılamayan {ruleErrors.Count} satır var (Ayarlar → Genel).",
                $"The rule library has {ruleErrors.Count} unreadable lines (Settings → General)."));
        _roomBannerText.Text = string.Join("\n", roomProblems);
        _roomBanner.Visibility = roomProblems.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

        var plan = _table.HatchPlan;
        var materialProblems = new List<string>();
        if (plan.UnmappedMaterials.Count > 0)
            materialProblems.Add(T($"Projede taraması olmayan kaplama: {string.Join(", ", plan.UnmappedMaterials)}. Planda taramasız kalır.",
                $"Finishes in the project without a hatch: {string.Join(", ", plan.UnmappedMaterials)}. They stay unhatched in plan."));
        if (plan.MixedSpellings.Count > 0)
            materialProblems.Add(T("Aynı kaplama farklı yazılmış, Revit bunları ayrı sayar: " + string.Join(" • ", plan.MixedSpellings),
                "The same finish is spelled differently and Revit counts them separately: " + string.Join(" • ", plan.MixedSpellings)));
        _materialBannerText.Text = string.Join("\n", materialProblems);
        _materialBanner.Visibility = materialProblems.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        _addUnmapped.Visibility = plan.UnmappedMaterials.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

        // Usage lookup keyed with the same Key normalization a row applies, so " seramik" and
        // "SERAMİK" both find the entry stored under "SERAMİK".
        var usage = plan.Entries.ToDictionary(entry => Key(entry.Material), entry => entry.RoomCount, StringComparer.Ordinal);
        foreach (var row in _patterns)
            row.Usage = usage.GetValueOrDefault(Key(row.Material));

        _ruleErrors.Text = ruleErrors.Count > 0
            ? T("Anlaşılamayan satırlar yok sayılıyor: ", "Unreadable lines are ignored: ") + string.Join(" • ", ruleErrors)
            : "";
        _overrideCount.Text = T($"{_settings.Overrides.Count} ad tablodan elle verildi. Bu değerler kuraldan önce gelir ve sonraki projelerde de geçerlidir.",
            $"{_settings.Overrides.Count} names were set by hand in the table. These values take precedence over the rules and apply to later projects too.");

        _materialsTab.Header = T($"Tarama ({_patterns.Count})", $"Hatch ({_patterns.Count})");
        UpdateSummary();
    }

    /// <summary>
    /// Joins the parts with a spaced middle dot; for example, 5 assignments with hatching on and 2
    /// hatch entries give "5 rooms will change  ·  2 finishes will be hatched". The text is teal
    /// only when something will change.
    /// </summary>
    private void UpdateSummary()
    {
        var changes = _table.Plan.Assignments.Count;
        var parts = new List<string> { changes > 0 ? T($"{changes} mahal değişecek", $"{changes} rooms will change") : T("Kaplamalar güncel, değişecek mahal yok", "Finishes are up to date, no room will change") };
        // The hatch count appears only while hatching is on.
        if (_settings.HatchMode != FinishHatchMode.Off)
            parts.Add(T($"{_table.HatchPlan.Entries.Count} kaplama taranacak", $"{_table.HatchPlan.Entries.Count} finishes will be hatched"));
        // A choice with an empty TypeKey means keep the existing tag, so it is not counted.
        var tagsChosen = _settings.TagChoices.Count(choice => choice.TypeKey.Length > 0);
        if (tagsChosen > 0)
            parts.Add(T($"{tagsChosen} mahal adı için aktif görünümde etiket tipi seçildi",
                $"Tag types selected for {tagsChosen} room names in the active view"));
        var unmatched = _table.Rows.Count(row => row.IsUnmatched);
        if (unmatched > 0) parts.Add(T($"{unmatched} ad kurala uymuyor", $"{unmatched} names match no rule"));
        _summary.Text = string.Join("  ·  ", parts);
        _summary.Foreground = changes > 0 ? Teal : Muted;
    }

    /// <summary>
    /// Copies the editor text into settings and refreshes only when it differs, so calls from
    /// ShowSettings, OnAccept and the timer do nothing when the text is unchanged.
    /// </summary>
    private void FlushRules()
    {
        _rulesTimer.Stop();
        if (_settings.Rules == _rulesBox.Text) return;
        _settings.Rules = _rulesBox.Text;
        _table.Refresh();
    }

    /// <summary>
    /// Commits edits, drains queued writes, flushes rules and validates colors; only then does it
    /// save the patterns and close.
    /// </summary>
    private void OnAccept()
    {
        _rooms.CommitEdit(DataGridEditingUnit.Row, true);
        _materials.CommitEdit(DataGridEditingUnit.Row, true);
        // Invoke blocks until this empty Background action runs, and the dispatcher first runs the
        // queued items at that priority or higher. The deferred row and hatch writes posted by the
        // edit-ending handlers are therefore applied before validation and saving.
        Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
        FlushRules();

        // Collects the materials whose color FinishColors.TryResolve rejects.
        var invalid = _patterns.Where(row => !FinishColors.TryResolve(row.Color, out _))
            .Select(row => row.Material).ToList();
        if (invalid.Count > 0)
        {
            _error.Text = T("Renk anlaşılamadı: " + string.Join(", ", invalid) + ". #RRGGBB biçiminde yazın ya da boş bırakın.",
                "Color not understood: " + string.Join(", ", invalid) + ". Use #RRGGBB or leave it empty.");
            _error.Visibility = Visibility.Visible;
            // On failure the settings view opens on the Hatch tab and the dialog stays open for
            // correction.
            ShowSettings(true);
            _tabs.SelectedItem = _materialsTab;
            return;
        }

        // Rows with a blank material are left out of the saved pattern list.
        _settings.Patterns = _patterns
            .Where(row => row.Material.Trim().Length > 0)
            .Select(row => row.Model)
            .ToList();
        // Setting DialogResult closes the modal window and makes ShowDialog in ShowFor return
        // true.
        DialogResult = true;
    }

    /// <summary>
    /// Shared grid factory: a custom cell template, no focus frame, single-click editing, teal
    /// selection, and flat headers, with user sorting, row adding and row deleting all turned off.
    /// </summary>
    private DataGrid MakeGrid()
    {
        var cellBorder = new FrameworkElementFactory(typeof(Border));
        // TemplateBinding to Background lets the IsSelected trigger's teal background show through
        // the custom cell template.
        cellBorder.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
        cellBorder.SetValue(Border.PaddingProperty, new Thickness(8, 0, 8, 0));
        var cellContent = new FrameworkElementFactory(typeof(ContentPresenter));
        cellContent.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        cellBorder.AppendChild(cellContent);

        var cellStyle = new Style(typeof(DataGridCell));
        cellStyle.Setters.Add(new Setter(TemplateProperty, new ControlTemplate(typeof(DataGridCell)) { VisualTree = cellBorder }));
        // Windows teması odak çerçevesi çiziyordu (dikdörtgen). Seçim kendi trigger'ıyla
        // verilmeye devam eder.
        cellStyle.Setters.Add(new Setter(FocusVisualStyleProperty, null));
        // Routes a left press on a cell to OnCellMouseDown, which starts editing on the first
        // click.
        cellStyle.Setters.Add(new EventSetter(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(OnCellMouseDown)));
        cellStyle.Triggers.Add(new Trigger
        {
            Property = DataGridCell.IsSelectedProperty,
            Value = true,
            Setters = { new Setter(BackgroundProperty, TealSoft), new Setter(ForegroundProperty, Fg) },
        });

        var headerStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
        headerStyle.Setters.Add(new Setter(BackgroundProperty, Ink("#F7F9FB")));
        headerStyle.Setters.Add(new Setter(ForegroundProperty, Muted));
        headerStyle.Setters.Add(new Setter(FontWeightProperty, FontWeights.SemiBold));
        headerStyle.Setters.Add(new Setter(FontSizeProperty, 12d));
        headerStyle.Setters.Add(new Setter(PaddingProperty, new Thickness(8, 0, 8, 0)));
        headerStyle.Setters.Add(new Setter(BorderBrushProperty, Ink("#E8EDF2")));
        headerStyle.Setters.Add(new Setter(BorderThicknessProperty, new Thickness(0, 0, 0, 1)));
        headerStyle.Setters.Add(new Setter(HeightProperty, 34d));

        return new DataGrid
        {
            AutoGenerateColumns = false,
            CanUserAddRows = false,
            CanUserDeleteRows = false,
            CanUserReorderColumns = false,
            CanUserResizeRows = false,
            CanUserSortColumns = false,
            SelectionMode = DataGridSelectionMode.Single,
            SelectionUnit = DataGridSelectionUnit.Cell,
            HeadersVisibility = DataGridHeadersVisibility.Column,
            GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
            HorizontalGridLinesBrush = Ink("#EDF1F5"),
            Background = Brushes.White,
            RowBackground = Brushes.White,
            BorderBrush = Line,
            BorderThickness = new Thickness(1),
            RowHeight = 36,
            CellStyle = cellStyle,
            ColumnHeaderStyle = headerStyle,
        };
    }

    /// <summary>
    /// Skips cells that are already editing or read-only, focuses and selects the cell, then starts
    /// editing with the mouse event so the editor receives the click.
    /// </summary>
    private static void OnCellMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not DataGridCell cell || cell.IsEditing || cell.IsReadOnly)
            return;
        if (FindParent<DataGrid>(cell) is not { } grid)
            return;
        if (!cell.IsFocused)
            cell.Focus();
        if (!cell.IsSelected)
            cell.IsSelected = true;
        grid.BeginEdit(e);
    }

    /// <summary>
    /// Cell text style: the given weight and alignment, centered vertically, and trimmed with an
    /// ellipsis when too long.
    /// </summary>
    private static Style TextStyle(FontWeight weight, HorizontalAlignment alignment)
    {
        var style = new Style(typeof(TextBlock));
        style.Setters.Add(new Setter(TextBlock.FontWeightProperty, weight));
        style.Setters.Add(new Setter(HorizontalAlignmentProperty, alignment));
        style.Setters.Add(new Setter(VerticalAlignmentProperty, VerticalAlignment.Center));
        style.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
        return style;
    }

    /// <summary>
    /// Warning strip created collapsed; OnTableChanged shows it when there is text to display.
    /// </summary>
    private static Border Banner(TextBlock text)
    {
        return new Border
        {
            Child = text,
            Background = WarnSoft,
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12, 8, 12, 8),
            Margin = new Thickness(0, 0, 0, 10),
            Visibility = Visibility.Collapsed,
        };
    }

    /// <summary>
    /// Card layout with a title, an optional description (null skips it), and then the body.
    /// </summary>
    private static Border Card(string title, string description, UIElement body)
    {
        var stack = new StackPanel();
        stack.Children.Add(new TextBlock { Text = title, FontSize = 15, FontWeight = FontWeights.SemiBold });
        if (description is not null)
            stack.Children.Add(new TextBlock { Text = description, Foreground = Muted, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 10) });
        stack.Children.Add(body);
        return new Border
        {
            Child = stack,
            Background = Brushes.White,
            CornerRadius = new CornerRadius(10),
            BorderBrush = Line,
            BorderThickness = new Thickness(1),
            Padding = new Thickness(18, 14, 18, 14),
            Margin = new Thickness(0, 0, 0, 12),
        };
    }

    private static Button SecondaryButton(string text)
    {
        return new Button
        {
            Content = text,
            Padding = new Thickness(12, 5, 12, 5),
            Background = Brushes.White,
            BorderBrush = Ink("#D5DDE5"),
        };
    }

    /// <summary>
    /// Yes/No question box titled with the window title; returns true only for Yes.
    /// </summary>
    private bool Ask(string question)
    {
        return MessageBox.Show(this, question, Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
    }

    /// <summary>
    /// Reads the SettingLabelAttribute on the enum member in the window's language, and falls back
    /// to the member name when the attribute is absent.
    /// </summary>
    private string EnumLabel<TEnum>(TEnum value) where TEnum : struct, Enum
    {
        var member = typeof(TEnum).GetField(value.ToString());
        return member?.GetCustomAttributes(typeof(GalveTec.Contracts.Commands.SettingLabelAttribute), false)
            .OfType<GalveTec.Contracts.Commands.SettingLabelAttribute>().FirstOrDefault()?.Text.Get(_language)
            ?? value.ToString();
    }

    /// <summary>
    /// Builds a frozen brush from the triple that FinishColors.TryResolve writes out; the return
    /// value of that call is not used here.
    /// </summary>
    private static Brush ColorBrush(string? text)
    {
        FinishColors.TryResolve(text, out var rgb);
        var brush = new SolidColorBrush(Color.FromRgb(rgb.Item1, rgb.Item2, rgb.Item3));
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// Null-safe trim followed by a Turkish uppercase, the same normalization that
    /// PatternRow.Material applies.
    /// </summary>
    private static string Key(string text) => (text ?? string.Empty).Trim().ToUpper(Turkish);
    /// <summary>
    /// Any language other than Turkish gets the English text.
    /// </summary>
    private string T(string tr, string en) => _language == AppLanguage.Turkish ? tr : en;

    /// <summary>
    /// Parses a hex string with ColorConverter and freezes the brush so it can be shared by static
    /// fields and bindings.
    /// </summary>
    private static SolidColorBrush Ink(string hex)
    {
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// One-way converter wrapping a lambda; ConvertBack returns Binding.DoNothing, so nothing is
    /// ever written back to the source.
    /// </summary>
    private sealed class Conv : IValueConverter
    {
        private readonly Func<object?, object?> _convert;
        public Conv(Func<object?, object?> convert) => _convert = convert;
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => _convert(value);
        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => Binding.DoNothing;
    }

    /// <summary>
    /// Multi-value counterpart of Conv; ConvertBack returns DoNothing once for each target type.
    /// </summary>
    private sealed class MultiConv : IMultiValueConverter
    {
        private readonly Func<object?[], object?> _convert;
        public MultiConv(Func<object?[], object?> convert) => _convert = convert;
        public object? Convert(object?[] values, Type targetType, object? parameter, CultureInfo culture) => _convert(values);
        public object?[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
            => targetTypes.Select(_ => (object?)Binding.DoNothing).ToArray();
    }

    /// <summary>
    /// Grid row around a FinishPattern. Each setter normalizes its value, skips equal values,
    /// raises PropertyChanged and calls the window callback. Usage is for display only and never
    /// calls the callback.
    /// </summary>
    private sealed class PatternRow : INotifyPropertyChanged
    {
        private readonly FinishPattern _model;
        private readonly Action _changed;
        private int _usage;

        public PatternRow(FinishPattern model, Action changed)
        {
            _model = model;
            _changed = changed;
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        public FinishPattern Model => _model;

        public string Material
        {
            get => _model.Material;
            set
            {
                // For example, " parke " is stored as "PARKE"; Turkish casing turns a plain i into
                // the dotted İ.
                var normalized = (value ?? string.Empty).Trim().ToUpper(Turkish);
                // Comparing after normalization means a change only in case or surrounding spaces
                // raises nothing and calls no refresh.
                if (normalized == _model.Material) return;
                _model.Material = normalized;
                Raise(nameof(Material));
                _changed();
            }
        }

        public FinishHatch Hatch
        {
            get => _model.Hatch;
            set
            {
                if (value == _model.Hatch) return;
                _model.Hatch = value;
                Raise(nameof(Hatch));
                _changed();
            }
        }

        public string Color
        {
            get => _model.Color;
            set
            {
                // Colors use invariant uppercase, so "#a0b1c2 " is stored as "#A0B1C2".
                var normalized = (value ?? string.Empty).Trim().ToUpperInvariant();
                if (normalized == _model.Color) return;
                _model.Color = normalized;
                Raise(nameof(Color));
                _changed();
            }
        }

        /// <summary>
        /// Set from OnTableChanged and held only here, never in the model; changing it raises
        /// PropertyChanged but does not call OnPatternsChanged.
        /// </summary>
        public int Usage
        {
            get => _usage;
            set
            {
                if (value == _usage) return;
                _usage = value;
                Raise(nameof(Usage));
            }
        }

        private void Raise(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
