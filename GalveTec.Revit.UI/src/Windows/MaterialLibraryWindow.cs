/*
 * Shows a dialog, built entirely in code, that lists library materials in collapsible groups; each
 * row has a checkbox, colour swatch, label, details, an optional per-row choice box and an
 * in-project tag. Ticking or unticking a row goes through OnRowChanged, which refreshes the group
 * header's tri-state box and count (SyncGroup) and the footer total and apply button
 * (UpdateSummary). The _syncing flag mutes that per-row work while a group header ticks many rows
 * at once, and one call afterwards catches up. The search box hides rows and whole groups that
 * don't match. Apply collects every ticked row, hidden or not, into Selected and closes the dialog
 * with a true result.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GalveTec.Contracts.Localization;
using GalveTec.Contracts.Materials;

namespace GalveTec.Revit.UI.Windows;

internal sealed class MaterialLibraryWindow : Window
{
    private static readonly CultureInfo Turkish = CultureInfo.GetCultureInfo("tr-TR");
    private static readonly Brush Muted = new SolidColorBrush(Color.FromRgb(110, 118, 128));
    private static readonly Brush InProjectBrush = new SolidColorBrush(Color.FromRgb(46, 158, 85));

    private readonly AppLanguage _language;
    private readonly MaterialLibraryModel _model;
    /// <summary>
    /// Group views in model order; the constructor opens only the first one.
    /// </summary>
    private readonly List<GroupView> _groups = [];
    private readonly TextBlock _summary;
    private readonly Button _apply;
    /// <summary>
    /// True while a group header sets many rows; OnRowChanged returns early during that time so
    /// each row doesn't recount the group and the total.
    /// </summary>
    private bool _syncing;

    /// <summary>
    /// Stays empty unless Apply is clicked, so the caller should read it only after the dialog
    /// returns true.
    /// </summary>
    public IReadOnlyList<MaterialLibrarySelection> Selected { get; private set; } = [];

    public MaterialLibraryWindow(MaterialLibraryModel model, AppLanguage language)
    {
        _language = language;
        _model = model;
        Title = model.Title;
        Width = 820;
        Height = 720;
        MinWidth = 620;
        MinHeight = 400;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;

        var root = new DockPanel { Margin = new Thickness(16) };

        var header = new DockPanel { Margin = new Thickness(0, 0, 0, 10) };
        var search = new TextBox
        {
            Width = 220,
            Padding = new Thickness(4, 2, 4, 2),
            VerticalAlignment = VerticalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
        };
        // The filter reruns on every keystroke, not on Enter.
        search.TextChanged += (_, _) => ApplyFilter(search.Text);
        var searchRow = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        // The master choice box appears only when the model has at least one choice; the search
        // box narrows from 220 to 160 to make room for it.
        if (model.Choices is { Count: > 0 })
        {
            // Üstteki seçim değişince her sıradaki seçim de aynı değere getirilir.
            var master = ChoiceBox(model.Choices, model.DefaultChoice);
            master.Margin = new Thickness(0, 0, 16, 0);
            master.SelectionChanged += (_, _) =>
            {
                // Every row is overwritten, including rows the search filter has hidden, so a
                // per-row choice made earlier is lost when the master changes.
                foreach (var view in _groups.SelectMany(g => g.Rows))
                {
                    if (view.Choice is not null)
                        view.Choice.SelectedValue = master.SelectedValue;
                }
            };
            searchRow.Children.Add(new TextBlock
            {
                Text = model.ChoiceTitle ?? "",
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 6, 0)
            });
            searchRow.Children.Add(master);
            search.Width = 160;
        }
        searchRow.Children.Add(new TextBlock
        {
            Text = L("Ara:", "Search:"),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 6, 0)
        });
        searchRow.Children.Add(search);
        // The search row is docked right and the description, added last, fills the remaining
        // header width and wraps within it.
        DockPanel.SetDock(searchRow, Dock.Right);
        header.Children.Add(searchRow);
        header.Children.Add(new TextBlock
        {
            Text = model.Description ?? L("Türk standartlarına göre ön tanımlı malzemeler. Seçtiklerin rengi, kesit taraması, fiziksel ve ısıl değerleriyle projeye aktarılır.", "Materials predefined to Turkish standards. Selected ones are added with colour, cut hatch, physical and thermal values."),
            TextWrapping = TextWrapping.Wrap,
            Foreground = Muted,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 12, 0)
        });
        DockPanel.SetDock(header, Dock.Top);
        root.Children.Add(header);

        var footer = new DockPanel { Margin = new Thickness(0, 12, 0, 0) };
        var buttons = new StackPanel { Orientation = Orientation.Horizontal };
        // Starts disabled; UpdateSummary enables it once at least one row is ticked.
        _apply = new Button
        {
            Content = L("Seçileni aktar", "Add selected"),
            IsDefault = true,
            MinWidth = 120,
            Padding = new Thickness(12, 4, 12, 4),
            IsEnabled = false
        };
        _apply.Click += (_, _) =>
        {
            var selected = new List<MaterialLibrarySelection>();
            // Filtering only hides rows, so rows ticked before a search are still collected; a row
            // without a choice box gives a null choice key.
            foreach (var view in _groups.SelectMany(g => g.Rows).Where(r => r.Check.IsChecked == true))
                selected.Add(new MaterialLibrarySelection(view.Item.Key, view.Choice?.SelectedValue as string));

            Selected = selected;
            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        };
        var cancel = new Button
        {
            Content = L("Vazgeç", "Cancel"),
            IsCancel = true,
            MinWidth = 88,
            Padding = new Thickness(12, 4, 12, 4),
            Margin = new Thickness(8, 0, 0, 0)
        };
        buttons.Children.Add(_apply);
        buttons.Children.Add(cancel);
        DockPanel.SetDock(buttons, Dock.Right);
        footer.Children.Add(buttons);

        _summary = new TextBlock { VerticalAlignment = VerticalAlignment.Center, FontWeight = FontWeights.SemiBold };
        footer.Children.Add(_summary);
        // The footer is docked before the scroll area is added, so the bordered list, as the last
        // child, fills the space between header and footer.
        DockPanel.SetDock(footer, Dock.Bottom);
        root.Children.Add(footer);

        var body = new StackPanel();
        foreach (var group in model.Groups)
        {
            var view = BuildGroup(group);
            _groups.Add(view);
            body.Children.Add(view.Container);
        }

        // BuildGroup leaves every group collapsed; only the first is opened so the dialog doesn't
        // start empty-looking.
        if (_groups.Count > 0) _groups[0].SetExpanded(true);

        root.Children.Add(new Border
        {
            BorderBrush = new SolidColorBrush(Color.FromRgb(200, 206, 212)),
            BorderThickness = new Thickness(1),
            Child = new ScrollViewer { Content = body, VerticalScrollBarVisibility = ScrollBarVisibility.Auto }
        });

        Content = root;
        // Sets the initial "0" total; the apply button stays disabled.
        UpdateSummary();
    }

    private GroupView BuildGroup(MaterialLibraryGroup group)
    {
        var container = new StackPanel();
        var head = new DockPanel { Background = new SolidColorBrush(Color.FromRgb(236, 240, 244)), Cursor = Cursors.Hand };

        var arrow = new TextBlock { Width = 18, Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, Foreground = Muted };
        var check = new CheckBox
        {
            Content = new TextBlock { Text = group.Title, FontWeight = FontWeights.SemiBold, FontSize = 13 },
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(4, 6, 0, 6),
            Cursor = Cursors.Arrow
        };
        var count = new TextBlock { Foreground = Muted, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 12, 0) };
        DockPanel.SetDock(count, Dock.Right);
        head.Children.Add(count);
        DockPanel.SetDock(arrow, Dock.Left);
        head.Children.Add(arrow);
        head.Children.Add(check);
        container.Children.Add(head);

        var items = new StackPanel();
        container.Children.Add(items);

        // The view exists before the rows are built so the row handlers below can capture it.
        var view = new GroupView(container, check, arrow, count, items);
        foreach (var item in group.Items)
        {
            var row = BuildRow(item);
            view.Rows.Add(row);
            items.Children.Add(row.Container);
            row.Check.Checked += (_, _) => OnRowChanged(view);
            row.Check.Unchecked += (_, _) => OnRowChanged(view);
        }

        // Clicking anywhere on the header bar except its checkbox toggles the group open or
        // closed.
        head.MouseLeftButtonUp += (_, e) =>
        {
            // CheckBox'ın içindeki tıklama grubu aç/kapa yapmaz; o tıklama
            // checkbox'ın kendi olayıdır.
            if (e.OriginalSource is DependencyObject source && IsInside(source, check)) return;
            view.SetExpanded(!view.Expanded);
        };
        // By the time Click fires, the header box has already toggled itself; that value is
        // ignored and overwritten by SyncGroup through OnRowChanged. The target state is "tick"
        // when any row in the group, hidden ones included, is unticked, and it is then applied
        // only to rows visible under the current filter.
        check.Click += (_, _) =>
        {
            // «Tümünü aç/kapat»: yalnızca filtrede görünen sıralara uygulanır.
            var selectAll = view.Rows.Any(r => r.Check.IsChecked != true);
            // Without the flag, each assignment would fire OnRowChanged and recount the group once
            // per row.
            _syncing = true;
            foreach (var row in view.Rows.Where(r => r.Container.Visibility == Visibility.Visible))
                row.Check.IsChecked = selectAll;

            _syncing = false;
            OnRowChanged(view);
        };
        // Collapsed sets the arrow glyph too; SyncGroup fills in the initial count text.
        view.SetExpanded(false);
        SyncGroup(view);
        return view;
    }

    private RowView BuildRow(MaterialLibraryItem item)
    {
        // Hovering anywhere on the row shows the item's Source text.
        var grid = new Grid { Margin = new Thickness(34, 3, 12, 3), ToolTip = item.Source };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // Columns: 0 checkbox, 1 swatch, 2 label, 3 choice box, 4 details (takes the spare width),
        // 5 in-project tag. The label column is 220 wide when Choices is null and 120 otherwise.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(_model.Choices is null ? 220 : 120) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var check = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(check, 0);
        grid.Children.Add(check);

        // Kesit tarama deseni olan malzemeler siyah çerçeveyle işaretlenir.
        var swatch = new Border
        {
            Width = 16, Height = 16,
            Margin = new Thickness(6, 0, 8, 0),
            Background = new SolidColorBrush(Color.FromRgb(item.R, item.G, item.B)),
            BorderBrush = item.HasCutPattern ? Brushes.Black : new SolidColorBrush(Color.FromRgb(150, 156, 162)),
            BorderThickness = new Thickness(item.HasCutPattern ? 2 : 1),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(swatch, 1);
        grid.Children.Add(swatch);

        var label = new TextBlock { Text = item.Label, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(label, 2);
        grid.Children.Add(label);

        // An empty Details string shows an italic placeholder instead of a blank cell.
        var details = new TextBlock
        {
            Text = item.Details.Length > 0 ? item.Details : L("değerler eksik", "values missing"),
            Foreground = Muted,
            FontStyle = item.Details.Length > 0 ? FontStyles.Normal : FontStyles.Italic,
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(details, 4);
        grid.Children.Add(details);

        ComboBox? choice = null;
        if (item.InProject)
        {
            var tag = new TextBlock
            {
                Text = L("✓ projede", "✓ in project"),
                Foreground = InProjectBrush,
                Margin = new Thickness(8, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                ToolTip = L("Seçersen katalog değerleriyle güncellenir.", "If selected, it is updated with catalogue values.")
            };
            Grid.SetColumn(tag, 5);
            grid.Children.Add(tag);
        }

        // Each row gets its own box preset to the default choice, so rows can differ until the
        // master box is changed.
        if (_model.Choices is { Count: > 0 })
        {
            choice = ChoiceBox(_model.Choices, _model.DefaultChoice);
            choice.Margin = new Thickness(0, 0, 16, 0);
            Grid.SetColumn(choice, 3);
            grid.Children.Add(choice);
        }

        // A transparent background makes the gaps between the row's children hit-testable, so
        // clicking anywhere on the row reaches the handler below.
        grid.Background = Brushes.Transparent;
        grid.MouseLeftButtonUp += (_, e) =>
        {
            // CheckBox'ın ve açılır listenin kendi tıklaması sıra seçimini
            // ikinci kez değiştirmez.
            if (e.OriginalSource is DependencyObject source
                && (IsInside(source, check) || grid.Children.OfType<ComboBox>().Any(c => IsInside(source, c))))
                return;

            // A false or null state becomes true and a true state becomes false; the Checked or
            // Unchecked event then drives OnRowChanged.
            check.IsChecked = check.IsChecked != true;
        };

        return new RowView(item, grid, check, choice);
    }

    private void OnRowChanged(GroupView view)
    {
        if (_syncing) return;
        SyncGroup(view);
        UpdateSummary();
    }

    private static void SyncGroup(GroupView view)
    {
        // Example: 2 of 5 ticked leaves the header indeterminate (null) with "2 / 5"; none ticked
        // gives false and "5"; all 5 gives true and "5 / 5".
        var selected = view.Rows.Count(r => r.Check.IsChecked == true);
        view.Check.IsChecked = selected == 0 ? false : selected == view.Rows.Count ? true : null;
        view.Count.Text = selected > 0 ? $"{selected} / {view.Rows.Count}" : $"{view.Rows.Count}";
    }

    private void UpdateSummary()
    {
        var selected = _groups.Sum(g => g.Rows.Count(r => r.Check.IsChecked == true));
        // With a Unit the Turkish text names that unit, while the English text shows only the
        // number.
        _summary.Text = _model.Unit is { } unit
            ? L($"Seçili: {selected} {unit}", $"Selected: {selected}")
            : L($"Seçili: {selected} malzeme", $"Selected: {selected} materials");
        _apply.IsEnabled = selected > 0;
    }

    private void ApplyFilter(string text)
    {
        // Surrounding spaces are ignored; an empty filter shows every row and group again but
        // leaves opened groups open.
        var filter = text.Trim();
        foreach (var group in _groups)
        {
            var any = false;
            foreach (var row in group.Rows)
            {
                // Substring match, case-insensitive, anywhere in the label: typing "beton" matches
                // a label containing "Beton".
                var show = filter.Length == 0 || Turkish.CompareInfo.IndexOf(row.Item.Label, filter, CompareOptions.IgnoreCase) >= 0;
                row.Container.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
                any |= show;
            }

            group.Container.Visibility = any ? Visibility.Visible : Visibility.Collapsed;
            // Groups with at least one match open automatically while a filter is active, so
            // matches aren't hidden inside a collapsed group.
            if (filter.Length > 0 && any) group.SetExpanded(true);
        }
    }

    /// <summary>
    /// Walks up the visual tree from the clicked element until it meets the ancestor.
    /// VisualTreeHelper.GetParent accepts only Visual or Visual3D objects, so the walk stops with
    /// false at the first element that isn't a Visual, such as a text run.
    /// </summary>
    private static bool IsInside(DependencyObject source, DependencyObject ancestor)
    {
        for (var current = source; current is not null; current = VisualTreeHelper.GetParent(current))
        {
            if (ReferenceEquals(current, ancestor)) return true;
            if (current is not Visual) return false;
        }

        return false;
    }

    /// <summary>
    /// Returns the Turkish text only for AppLanguage.Turkish; any other language gets the English
    /// text.
    /// </summary>
    private string L(string tr, string en) => _language == AppLanguage.Turkish ? tr : en;

    /// <summary>
    /// Shows each choice's Label and uses its Key as the selected value; with no preset key it
    /// selects the first choice, so callers pass only non-empty lists.
    /// </summary>
    private static ComboBox ChoiceBox(IReadOnlyList<MaterialLibraryChoice> choices, string? selected)
    {
        return new ComboBox
        {
            ItemsSource = choices,
            DisplayMemberPath = nameof(MaterialLibraryChoice.Label),
            SelectedValuePath = nameof(MaterialLibraryChoice.Key),
            SelectedValue = selected ?? choices[0].Key,
            MinWidth = 90,
            VerticalAlignment = VerticalAlignment.Center
        };
    }

    /// <summary>
    /// Choice is null when the model offers no choices.
    /// </summary>
    private sealed record RowView(MaterialLibraryItem Item, FrameworkElement Container, CheckBox Check, ComboBox? Choice);

    /// <summary>
    /// Holds one group's header controls and rows; SetExpanded keeps the item panel's visibility,
    /// the arrow glyph and Expanded in step, and BuildGroup calls it once so the arrow has text
    /// from the start.
    /// </summary>
    private sealed class GroupView
    {
        private readonly TextBlock _arrow;
        private readonly Panel _items;

        public GroupView(FrameworkElement container, CheckBox check, TextBlock arrow, TextBlock count, Panel items)
        {
            Container = container;
            Check = check;
            Count = count;
            _arrow = arrow;
            _items = items;
        }

        public FrameworkElement Container { get; }
        public CheckBox Check { get; }
        public TextBlock Count { get; }
        public List<RowView> Rows { get; } = [];
        public bool Expanded { get; private set; }

        public void SetExpanded(bool expanded)
        {
            Expanded = expanded;
            _items.Visibility = expanded ? Visibility.Visible : Visibility.Collapsed;
            _arrow.Text = expanded ? "▾" : "▸";
        }
    }
}
