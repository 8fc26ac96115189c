/*
 * Renders a display-only, Revit-style properties view from a PropertySnapshot. The view holds an
 * optional type selector, a title, an optional message, and collapsible groups of name/value rows
 * inside a scroller. Each Show call rebuilds the groups from scratch. The collapsed-group set and
 * the last title persist between calls, so collapse state and scroll position survive refreshes of
 * the same part. The _updating flag is raised only while Show repopulates the type selector, so
 * only a user pick forwards the chosen option's ElementKey through TypeChosen.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using GalveTec.Contracts.ElementProperties;
using GalveTec.Contracts.Localization;

namespace GalveTec.Revit.UI.ElementProperties;

/// <summary>
/// Revit tarzı Özellikler paneli. Sadece <b>gösterir</b>.
/// </summary>
public sealed class PropertiesPanel : UserControl
{
    private readonly ComboBox _typeSelector = new();
    private readonly TextBlock _title = new();
    private readonly StackPanel _groups = new();
    private readonly ScrollViewer _scroll = new();
    private readonly TextBlock _message = new();
    /// <summary>
    /// Keys of the groups the user collapsed, compared ordinally. The set survives every rebuild,
    /// so BuildGroup can restore each group's state by PropertyGroup.Key.
    /// </summary>
    private readonly HashSet<string> _collapsedGroups = new(StringComparer.Ordinal);
    private readonly AppLanguage _language;
    private readonly Palette _palette;
    /// <summary>
    /// True while Show fills the type selector, so the SelectionChanged handler ignores selection
    /// changes made by code.
    /// </summary>
    private bool _updating;
    /// <summary>
    /// Title of the previously shown snapshot; Show compares against it to decide whether to keep
    /// the scroll offset.
    /// </summary>
    private string? _lastTitle;

    public PropertiesPanel(AppLanguage language)
    {
        _language = language;
        // The palette is read only once, here; the brushes below are assigned from it and never
        // replaced afterwards.
        _palette = Palette.ForCurrentTheme();
        Background = _palette.Background;
        Foreground = _palette.Text;
        FontSize = 12;
        var root = new DockPanel();
        _typeSelector.Margin = new Thickness(4, 4, 4, 2);
        // Öğenin adı + ailesi — iki satırlı, karşılığı olan ikona sahip şablon.
        _typeSelector.MinHeight = 52;
        _typeSelector.ItemTemplate = TypeTemplate(large: true);
        _typeSelector.GroupStyle.Add(new GroupStyle { HeaderTemplate = GroupHeaderTemplate() });
        // Forwards only user selections. Changes made while the flag is set, null selections and
        // items that are not TypeOption are ignored.
        _typeSelector.SelectionChanged += (_, _) =>
        {
            if (!_updating && _typeSelector.SelectedItem is TypeOption option)
                TypeChosen?.Invoke(option.ElementKey);
        };
        DockPanel.SetDock(_typeSelector, Dock.Top);
        root.Children.Add(_typeSelector);
        _title.Margin = new Thickness(6, 4, 6, 4);
        _title.FontWeight = FontWeights.SemiBold;
        _title.TextTrimming = TextTrimming.CharacterEllipsis;
        DockPanel.SetDock(_title, Dock.Top);
        root.Children.Add(_title);
        _message.Margin = new Thickness(8);
        _message.TextWrapping = TextWrapping.Wrap;
        _message.Foreground = _palette.Muted;
        _message.Visibility = Visibility.Collapsed;
        DockPanel.SetDock(_message, Dock.Top);
        root.Children.Add(_message);
        _scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        _scroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
        _scroll.Content = _groups;
        // Added last, so with DockPanel's default last-child fill the scroller takes the height
        // left below the three top-docked elements.
        root.Children.Add(_scroll);
        Content = root;
        MinWidth = 240;
        // Runs after every child is configured, because Show writes to all of them. The first view
        // is a localized prompt.
        ShowMessage(Text("Bir proje açın ya da eleman seçin.", "Open a project or select an element."));
    }

    private sealed record Palette(
        Brush Background,
        Brush Header,
        Brush Text,
        Brush Muted,
        Brush Line)
    {
        /// <summary>
        /// Panel Revit'in kendi dockable palet penceresinin içinde açılıyor. Kendi arka planını
        /// koymayınca Revit'in temasına düşüyordu; aktif temaya göre biz de gerçek renkleri basıyoruz.
        /// </summary>
        public static Palette ForCurrentTheme()
        {
            // Starts with the first palette. Any exception from the theme query leaves that
            // default in place.
            var light = true;
            try { light = Autodesk.Revit.UI.UIThemeManager.CurrentTheme != Autodesk.Revit.UI.UITheme.Dark; }
            catch (Exception)
            {
                // Tema API'si henüz hazır değilse (yükleme anı) açık varsayılır.
            }
            return light
                ? new Palette(
                    Brush("#3B4453"),
                    Brush("#2E3541"),
                    Brush("#E4E8ED"),
                    Brush("#8C96A3"),
                    Brush("#4A5363"))
                : new Palette(
                    Brush("#F5F6F7"),
                    Brush("#DDE2E8"),
                    Brush("#1E2329"),
                    Brush("#8B939C"),
                    Brush("#D0D5DB"));
        }

        private static SolidColorBrush Brush(string hex)
        {
            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
            // Frozen brushes are immutable and can be shared by every element the panel builds.
            brush.Freeze();
            return brush;
        }
    }

    /// <summary>Seçili elemanın başka tipe geçirilmesi istendi.</summary>
    public event Action<string>? TypeChosen;

    public void ShowMessage(string message) => Show(PropertySnapshot.WithMessage(message));

    public void Show(PropertySnapshot snapshot)
    {
        // Aynı parçanın parametre değişimlerinde kaydırma konumu korunur; yeni bir parçaya
        // geçilince (başlık farklı) liste başa döner.
        var samePart = snapshot.Title.Length > 0 && snapshot.Title == _lastTitle;
        // samePart must be computed before _lastTitle is overwritten. The offset is captured
        // before the group list is cleared. An empty title never matches, so two snapshots titled
        // "Wall" keep the offset, while an untitled snapshot always scrolls to the top.
        var previousOffset = _scroll.VerticalOffset;
        _lastTitle = snapshot.Title;

        // The finally block guarantees the flag drops even if ShowTypes throws; otherwise every
        // later user pick would be ignored.
        _updating = true;
        try { ShowTypes(snapshot); }
        finally { _updating = false; }

        _title.Text = snapshot.Title;
        _title.Visibility = snapshot.Title.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        _message.Text = snapshot.Message ?? "";
        _message.Visibility = snapshot.Message is null ? Visibility.Collapsed : Visibility.Visible;
        // Old group elements are discarded; collapse state carries over only through
        // _collapsedGroups.
        _groups.Children.Clear();
        foreach (var group in snapshot.Groups)
            _groups.Children.Add(BuildGroup(group));
        if (samePart)
            _scroll.ScrollToVerticalOffset(previousOffset);
        else
            _scroll.ScrollToTop();
    }

    private void ShowTypes(PropertySnapshot snapshot)
    {
        // With neither options nor a current type, the source is cleared and the selector hidden.
        if (snapshot.TypeOptions.Count == 0 && snapshot.CurrentType is null)
        {
            _typeSelector.ItemsSource = null;
            _typeSelector.Visibility = Visibility.Collapsed;
            return;
        }
        _typeSelector.Visibility = Visibility.Visible;
        // With no option list but a known current type, the selector shows just that type. For
        // example, 0 options plus a current type gives one item, disabled by the count check
        // below.
        IReadOnlyList<TypeOption> options = snapshot.TypeOptions.Count > 0
            ? snapshot.TypeOptions
            : [snapshot.CurrentType!];
        // The ListCollectionView groups items by the TypeOption property named FamilyName. The
        // string must match that property's name, and the group header binds to the resulting
        // group's Name.
        var view = new ListCollectionView(options.ToList());
        view.GroupDescriptions.Add(new PropertyGroupDescription("FamilyName"));
        _typeSelector.ItemsSource = view;
        _typeSelector.IsEnabled = snapshot.TypeOptions.Count > 1;
        // Matched by ElementKey rather than by reference, since CurrentType need not be the same
        // instance as the list entry. No match leaves nothing selected.
        _typeSelector.SelectedItem = snapshot.CurrentType is null ? null
            : options.FirstOrDefault(o => o.ElementKey == snapshot.CurrentType.ElementKey);
    }

    private UIElement BuildGroup(PropertyGroup group)
    {
        var rows = new StackPanel();
        foreach (var row in group.Rows)
            rows.Children.Add(BuildRow(row));
        // Restores the state the user last chose for this key, even though the elements are newly
        // built.
        var collapsed = _collapsedGroups.Contains(group.Key);
        rows.Visibility = collapsed ? Visibility.Collapsed : Visibility.Visible;
        var arrow = new TextBlock { Text = collapsed ? "▸" : "▾", Width = 14, Foreground = _palette.Muted };
        var header = new Border
        {
            Background = _palette.Header,
            Padding = new Thickness(4, 3, 4, 3),
            Cursor = System.Windows.Input.Cursors.Hand,
            Child = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                Children = { arrow, new TextBlock { Text = group.Title, FontWeight = FontWeights.SemiBold } },
            },
        };
        // Rows that are visible now mean the group is being collapsed, so the key is added;
        // otherwise it is removed. The closure touches only this group's rows and arrow.
        header.MouseLeftButtonUp += (_, _) =>
        {
            var isCollapsed = rows.Visibility == Visibility.Visible;
            rows.Visibility = isCollapsed ? Visibility.Collapsed : Visibility.Visible;
            arrow.Text = isCollapsed ? "▸" : "▾";
            if (isCollapsed) _collapsedGroups.Add(group.Key);
            else _collapsedGroups.Remove(group.Key);
        };
        var stack = new StackPanel();
        stack.Children.Add(header);
        stack.Children.Add(rows);
        return stack;
    }

    private UIElement BuildRow(PropertyRow row)
    {
        var grid = new Grid { MinHeight = 22 };
        // Name and value split the width 45:55 in star units, so both columns scale with the pane.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55, GridUnitType.Star) });
        var nameColor = row.IsReadOnly ? _palette.Muted : _palette.Text;
        var name = new TextBlock
        {
            Text = row.Name,
            Foreground = nameColor,
            Margin = new Thickness(14, 2, 4, 2),
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
            ToolTip = row.Name
        };
        grid.Children.Add(name);
        FrameworkElement value;
        // Varying Yes/No values skip the check box and are shown as italic, muted text instead.
        if (row.Kind == PropertyValueKind.YesNo && !row.IsVaries)
        {
            // Checked only when Value is exactly "1"; any other string, including an empty one,
            // shows unchecked. The box is disabled because the panel only displays values.
            value = new CheckBox
            {
                IsChecked = row.Value == "1",
                IsEnabled = false,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(6, 2, 4, 2)
            };
        }
        else
        {
            // Empty values get no tooltip, so hovering a blank cell shows nothing.
            value = new TextBlock
            {
                Text = row.Value,
                Foreground = row.IsVaries ? _palette.Muted : nameColor,
                FontStyle = row.IsVaries ? FontStyles.Italic : FontStyles.Normal,
                Margin = new Thickness(6, 2, 4, 2),
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
                ToolTip = string.IsNullOrEmpty(row.Value) ? null : row.Value
            };
        }
        Grid.SetColumn(value, 1);
        grid.Children.Add(value);
        var divider = new Border
        {
            BorderBrush = _palette.Line,
            BorderThickness = new Thickness(1, 0, 0, 0)
        };
        Grid.SetColumn(divider, 1);
        // Inserted at index 0 so the divider, a left border on the value column, is drawn beneath
        // the name and value text.
        grid.Children.Insert(0, divider);
        // The outer bottom border draws the line between consecutive rows.
        return new Border
        {
            BorderBrush = _palette.Line,
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = grid
        };
    }

    /// <summary>Ailenin bellekteki PNG'sini ImageSource'a çevirir.</summary>
    private sealed class PngConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter,
            System.Globalization.CultureInfo culture)
        {
            // Input that is not a byte array, or is empty, yields null and leaves the image blank.
            if (value is not byte[] png || png.Length == 0) return null;
            var image = new System.Windows.Media.Imaging.BitmapImage();
            image.BeginInit();
            // OnLoad makes EndInit read the whole stream, so the image no longer depends on the
            // MemoryStream afterwards.
            image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            image.StreamSource = new MemoryStream(png);
            image.EndInit();
            // Freezing makes the bitmap immutable and usable from any thread.
            image.Freeze();
            return image;
        }

        /// <summary>
        /// The template only reads images, so converting back is not supported.
        /// </summary>
        public object ConvertBack(object? value, Type targetType, object? parameter,
            System.Globalization.CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// İkon + soluk <b>aile</b> + tipin kendi <b>adı</b>; şablon nesne ağacıyla kurulur.
    /// </summary>
    private static DataTemplate TypeTemplate(bool large)
    {
        // large selects a 40-unit icon box, otherwise 24; the constructor uses the large size.
        var box = large ? 40d : 24d;
        var panel = new FrameworkElementFactory(typeof(StackPanel));
        panel.SetValue(StackPanel.OrientationProperty, System.Windows.Controls.Orientation.Horizontal);
        panel.SetValue(FrameworkElement.MarginProperty, new Thickness(2));

        var image = new FrameworkElementFactory(typeof(System.Windows.Controls.Image));
        image.SetValue(FrameworkElement.WidthProperty, box);
        image.SetValue(FrameworkElement.HeightProperty, box);
        image.SetValue(System.Windows.Controls.Image.StretchProperty, Stretch.Uniform);
        // Bindings resolve by property name on each item (Preview, FamilyName, TypeName) at
        // runtime. A mismatched name shows nothing instead of failing to compile.
        image.SetBinding(System.Windows.Controls.Image.SourceProperty,
            new System.Windows.Data.Binding("Preview") { Converter = new PngConverter() });
        panel.AppendChild(image);

        var text = new FrameworkElementFactory(typeof(StackPanel));
        text.SetValue(FrameworkElement.MarginProperty, new Thickness(6, 0, 0, 0));
        text.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);

        var family = new FrameworkElementFactory(typeof(TextBlock));
        family.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("FamilyName"));
        family.SetValue(TextBlock.OpacityProperty, 0.75);
        family.SetValue(TextBlock.FontSizeProperty, 11d);
        text.AppendChild(family);

        var name = new FrameworkElementFactory(typeof(TextBlock));
        name.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("TypeName"));
        name.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);
        text.AppendChild(name);
        panel.AppendChild(text);

        return new DataTemplate { VisualTree = panel };
    }

    /// <summary>Grup başlığı — açık/koyu Revit temasında okunan renk, sabit gri değil.</summary>
    private DataTemplate GroupHeaderTemplate()
    {
        // Parsed from XAML at runtime. Name is the value the view grouped on, which is the item's
        // FamilyName.
        return (DataTemplate)System.Windows.Markup.XamlReader.Parse("""
<DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
  <TextBlock Text="{Binding Name}" FontWeight="SemiBold" Margin="4,6,4,2" />
</DataTemplate>
""");
    }

    /// <summary>
    /// Returns the English text only for AppLanguage.English; every other language gets the Turkish
    /// text.
    /// </summary>
    private string Text(string tr, string en) => _language == AppLanguage.English ? en : tr;
}
