/*
 * Shows a modal dialog with one tab for each calculation view purpose: Emsal, ThirtyPercent and
 * Units. Each tab edits a clone of that purpose's style taken from the settings object, and its
 * control events write straight into the clone. The clones wait in a shared dictionary until OK is
 * pressed, when OnAccept copies them back into the settings. Cancel or closing the window leaves
 * the settings untouched. ShowFor is the entry point: it builds the window, attaches it to a
 * native owner handle, and reports whether the user accepted.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using GalveTec.Contracts.Localization;
using GalveTec.Core.Regulation;

namespace GalveTec.Revit.UI.Windows;

/// <summary>
/// Hesap görünümlerinin ayarları: ölçek, detay seviyesi, görünecek kategoriler
/// ve duvarların yarım ton gösterimi — üç amaç için ayrı sekmeler halinde.
/// </summary>
public sealed class CalculationViewsWindow : Window
{
    private readonly CalculationViewSettings _settings;
    private readonly AppLanguage _language;
    /// <summary>
    /// Cloned styles keyed by purpose. Tab fills this while the constructor runs, and OnAccept
    /// reads it.
    /// </summary>
    private readonly Dictionary<CalculationViewPurpose, CalculationViewStyle> _working = new();

    private CalculationViewsWindow(
        CalculationViewSettings settings, LocalizedText title, AppLanguage language)
    {
        _settings = settings;
        _language = language;
        Title = title.Get(language);
        Width = 560;
        Height = 560;
        MinWidth = 480;
        MinHeight = 440;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        DockPanel root = new() { Margin = new Thickness(16) };

        StackPanel actions = new()
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
            Margin = new Thickness(0, 12, 0, 0)
        };
        // OK is the default button, so Enter triggers it. Cancel's IsCancel lets Esc close the
        // dialog with a false result.
        Button ok = MakeButton(UiStrings.Continue, isDefault: true);
        ok.Click += (_, _) => OnAccept();
        Button cancel = MakeButton(UiStrings.Cancel, isDefault: false);
        cancel.IsCancel = true;
        actions.Children.Add(ok);
        actions.Children.Add(cancel);
        // Both bottom-docked children are added before the tabs. The tabs, added last, fill the
        // space that remains, and the buttons sit below the note.
        DockPanel.SetDock(actions, Dock.Bottom);
        root.Children.Add(actions);

        TextBlock note = new()
        {
            Text = T("Alanlar, alan etiketleri, alan sınırları ve hesap yazıları her "
                + "zaman görünür. Listede işaretli olmayan kategoriler gizlenir. "
                + "Ayarlar WF_ görünüm şablonlarına yazılır; şablonu Revit'te de "
                + "düzenleyebilirsiniz.",
                "Areas, area tags, area boundaries and calculation notes are always shown. "
                + "Unticked categories are hidden. Settings are written to the WF_ view "
                + "templates; you can also edit them in Revit."),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 12, 0, 0),
            Opacity = 0.8
        };
        DockPanel.SetDock(note, Dock.Bottom);
        root.Children.Add(note);

        TabControl tabs = new();
        tabs.Items.Add(Tab(CalculationViewPurpose.Emsal, T("Emsal", "FAR")));
        tabs.Items.Add(Tab(CalculationViewPurpose.ThirtyPercent, T("%30", "30%")));
        tabs.Items.Add(Tab(CalculationViewPurpose.Units, T("Bağımsız Bölüm", "Units")));
        root.Children.Add(tabs);

        Content = root;
    }

    public static bool ShowFor(
        CalculationViewSettings settings, LocalizedText title,
        AppLanguage language, nint ownerWindow)
    {
        CalculationViewsWindow window = new(settings, title, language);
        // The owner is given as a native window handle, which lets CenterOwner place the dialog
        // over the host window.
        new WindowInteropHelper(window).Owner = ownerWindow;
        // ShowDialog returns a nullable bool. Only a DialogResult of true, which OnAccept sets,
        // counts as accepted.
        return window.ShowDialog() == true;
    }

    private TabItem Tab(CalculationViewPurpose purpose, string header)
    {
        // Edits go to a clone, so a cancelled dialog never changes the stored style.
        CalculationViewStyle style = _settings.For(purpose).Clone();
        _working[purpose] = style;

        StackPanel panel = new() { Margin = new Thickness(12) };

        // Ölçek
        StackPanel scaleRow = new() { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };
        scaleRow.Children.Add(new TextBlock
        {
            Text = T("Ölçek  1 :", "Scale  1 :"),
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Width = 110
        });
        // The box is editable so a scale that is not in the preset list can be typed in.
        ComboBox scale = new() { Width = 90, IsEditable = true, Text = style.Scale.ToString() };
        foreach (int value in CalculationViewSettings.Scales)
            scale.Items.Add(value.ToString());
        scale.SelectedItem = style.Scale.ToString();
        // Aşağı listede seçilen düz metin olarak gelir; yazılarken de düz metin.
        scale.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler((_, _) => { if (int.TryParse(scale.Text, out int typed) && typed > 0) style.Scale = typed; }));
        // List picks arrive as the string items added above. Typed text is handled by the
        // TextChanged handler, which ignores text that does not parse or is not positive, so
        // typing "abc" keeps the last valid scale.
        scale.SelectionChanged += (_, _) =>
        {
            if (scale.SelectedItem is string text && int.TryParse(text, out int picked))
                style.Scale = picked;
        };
        scaleRow.Children.Add(scale);
        panel.Children.Add(scaleRow);

        // Detay seviyesi
        StackPanel detailRow = new() { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };
        detailRow.Children.Add(new TextBlock
        {
            Text = T("Detay seviyesi", "Detail level"),
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Width = 110
        });
        ComboBox detail = new() { Width = 120 };
        foreach (CalculationViewDetail value in Enum.GetValues<CalculationViewDetail>())
            detail.Items.Add(new ComboBoxItem { Content = Label(value), Tag = value });
        // Each item's Tag holds its enum value, and the item whose Tag equals the style's current
        // detail is preselected.
        detail.SelectedItem = detail.Items.Cast<ComboBoxItem>()
            .First(i => (CalculationViewDetail)i.Tag! == style.Detail);
        detail.SelectionChanged += (_, _) =>
        {
            if (detail.SelectedItem is ComboBoxItem { Tag: CalculationViewDetail value })
                style.Detail = value;
        };
        detailRow.Children.Add(detail);
        panel.Children.Add(detailRow);

        // Duvarların gösterimi
        CheckBox softWalls = new()
        {
            Content = T("Duvarları yarım ton göster", "Show walls in halftone"),
            IsChecked = style.HalftoneWalls,
            Margin = new Thickness(0, 0, 0, 12)
        };
        // The check state is mirrored into the clone by the Checked and Unchecked events rather
        // than by data binding.
        softWalls.Checked += (_, _) => style.HalftoneWalls = true;
        softWalls.Unchecked += (_, _) => style.HalftoneWalls = false;
        panel.Children.Add(softWalls);

        // Görünecek kategoriler
        UniformGrid grid = new() { Columns = 2 };
        foreach (CalculationViewCategory category in CalculationViewSettings.Categories)
        {
            // The label language follows the dialog language. The checkbox is ticked when the
            // category key is already in the style's visible list.
            CheckBox check = new()
            {
                Content = _language == AppLanguage.Turkish ? category.LabelTr : category.LabelEn,
                IsChecked = style.Visible.Contains(category.Key),
                Margin = new Thickness(0, 2, 12, 2)
            };
            // The Contains check keeps a key from being added twice if Checked fires while the key
            // is already present.
            check.Checked += (_, _) => { if (!style.Visible.Contains(category.Key)) style.Visible.Add(category.Key); };
            check.Unchecked += (_, _) => style.Visible.Remove(category.Key);
            grid.Children.Add(check);
        }

        panel.Children.Add(new GroupBox
        {
            Header = T("Görünecek kategoriler", "Visible categories"),
            Content = grid,
            Padding = new Thickness(8)
        });

        // The ScrollViewer lets a long category grid scroll inside the fixed-size window.
        return new TabItem
        {
            Header = header,
            Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto }
        };
    }

    /// <summary>
    /// Every tab's clone is written back, including unchanged ones. Setting DialogResult closes the
    /// window and makes ShowDialog return true.
    /// </summary>
    private void OnAccept()
    {
        foreach ((CalculationViewPurpose purpose, CalculationViewStyle style) in _working)
            _settings.Set(purpose, style);
        DialogResult = true;
    }

    /// <summary>
    /// Any value other than Orta or Ince gets the coarse label.
    /// </summary>
    private string Label(CalculationViewDetail detail) => detail switch
    {
        CalculationViewDetail.Orta => T("Orta", "Medium"),
        CalculationViewDetail.Ince => T("İnce", "Fine"),
        _ => T("Kaba", "Coarse")
    };

    /// <summary>
    /// Turkish text is used only for AppLanguage.Turkish; every other language gets the English
    /// text.
    /// </summary>
    private string T(string tr, string en) =>
        _language == AppLanguage.Turkish ? tr : en;

    private Button MakeButton(LocalizedText text, bool isDefault) => new()
    {
        Content = text.Get(_language),
        IsDefault = isDefault,
        MinWidth = 88,
        Margin = new Thickness(8, 0, 0, 0),
        Padding = new Thickness(12, 4, 12, 4)
    };
}
