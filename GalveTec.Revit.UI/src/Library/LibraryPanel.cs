/*
 * Builds the dockable Library pane: a single row of category toggle buttons at the top, a status
 * line at the bottom and the item list filling the rest. Pressing a category button records it as
 * the selected key, checks only that button, clears the list and raises CategorySelected so the
 * host can load that category. The host later answers through ShowItems, which only applies
 * results whose key matches the current selection, or through ShowMessage. Double-clicking an item
 * or pressing Enter on it raises ItemActivated with the selected LibraryItem.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using GalveTec.Contracts.Icons;
using GalveTec.Contracts.Library;
using GalveTec.Contracts.Localization;
using GalveTec.Revit.UI.Icons;

namespace GalveTec.Revit.UI.Library;

// The dockable Library pane: a toggle strip of categories above the selected
// category's types. Items are supplied by the host once a category button is pressed.
public sealed class LibraryPanel : UserControl
{
    private readonly ListBox _items = new();
    private readonly TextBlock _status = new();
    private readonly AppLanguage _language;
    /// <summary>
    /// Keyed ordinally by category key so Select can walk every button and keep exactly the pressed
    /// one checked.
    /// </summary>
    private readonly Dictionary<string, ToggleButton> _categoryButtons = new(StringComparer.Ordinal);
    /// <summary>
    /// Null until the first button press, so ShowItems drops any results that arrive before a
    /// category is chosen.
    /// </summary>
    private string? _selectedCategory;

    public event Action<string>? CategorySelected;
    public event Action<LibraryItem>? ItemActivated;

    public LibraryPanel(AppLanguage language)
    {
        _language = language;
        var root = new DockPanel { Margin = new Thickness(8) };

        // One row with one column per category gives every button an equal share of the pane's
        // width.
        var categoryBar = new UniformGrid
        {
            Rows = 1,
            Columns = LibraryCategories.All.Count,
            Margin = new Thickness(0, 0, 0, 8),
        };
        foreach (var category in LibraryCategories.All)
        {
            var button = BuildCategoryButton(category);
            _categoryButtons[category.Key] = button;
            categoryBar.Children.Add(button);
        }
        // Top bar and bottom status are docked before the list is added, because DockPanel's last
        // child fills the remaining space.
        DockPanel.SetDock(categoryBar, Dock.Top);
        root.Children.Add(categoryBar);

        _status.TextWrapping = TextWrapping.Wrap;
        _status.Margin = new Thickness(2, 6, 2, 0);
        _status.Opacity = 0.75;
        _status.Text = Text("Bir kategori seçin.", "Select a category.");
        DockPanel.SetDock(_status, Dock.Bottom);
        root.Children.Add(_status);

        _items.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
        // Double-click and Enter both go through ActivateSelected, so the two paths behave the
        // same.
        _items.MouseDoubleClick += (_, _) => ActivateSelected();
        _items.KeyDown += (_, e) => { if (e.Key == Key.Enter) ActivateSelected(); };
        _items.ItemTemplate = BuildItemTemplate();
        root.Children.Add(_items);

        Content = root;
        MinWidth = 220;
    }

    // Called by the host when a category finished loading.
    public void ShowItems(string categoryKey, IReadOnlyList<LibraryItem> items)
    {
        // Example: the user presses A, then B; when A's results arrive, the key is A but the
        // selection is B, so they are ignored.
        if (categoryKey != _selectedCategory) return; // The user moved on; drop stale results.
        _items.ItemsSource = items;
        // Example: three items give "3 types — double-click to place." in English.
        _status.Text = items.Count == 0
            ? Text("Bu kategoride tip bulunamadı.", "No types found in this category.")
            : Text($"{items.Count} tip — yerleştirmek için çift tıklayın.", $"{items.Count} types — double-click to place.");
    }

    public void ShowMessage(string message)
    {
        // The selection is left unchanged, so a later ShowItems for the same category still
        // applies.
        _items.ItemsSource = null;
        _status.Text = message;
    }

    private void ActivateSelected()
    {
        // Nothing is raised when no row is selected.
        if (_items.SelectedItem is LibraryItem item)
        {
            ItemActivated?.Invoke(item);
        }
    }

    // Category buttons show the category's icon rendered with the dark palette above its title.
    private ToggleButton BuildCategoryButton(LibraryCategory category)
    {
        var icon = new System.Windows.Controls.Image
        {
            Width = 28, Height = 28,
            Stretch = System.Windows.Media.Stretch.Uniform,
        };
        // An unknown icon key leaves the image empty; the button still shows its title.
        if (GalveTecIcons.Find(category.IconKey) is { } definition)
        {
            icon.Source = IconRenderer.Render(definition, 28, IconRenderer.Dark);
        }
        var button = new ToggleButton
        {
            Margin = new Thickness(2),
            Padding = new Thickness(2, 6, 2, 6),
            ToolTip = category.Title.Get(_language),
            Content = new StackPanel
            {
                Children =
                {
                    icon,
                    new TextBlock
                    {
                        Text = category.Title.Get(_language),
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        Margin = new Thickness(0, 4, 0, 0),
                        FontSize = 11,
                    },
                },
            },
        };
        // Clicking an already checked ToggleButton unchecks it, but Select sets it checked again,
        // so it stays pressed.
        button.Click += (_, _) => Select(category.Key);
        return button;
    }

    private void Select(string categoryKey)
    {
        _selectedCategory = categoryKey;
        foreach (var (key, button) in _categoryButtons)
        {
            // Example: pressing B sets B to checked and every other button to unchecked.
            button.IsChecked = key == categoryKey;
        }
        // The old list is cleared before the event so items from the previous category are not
        // shown while the new one loads.
        _items.ItemsSource = null;
        _status.Text = Text("Yükleniyor…", "Loading…");
        // The event is raised last, so a host that calls ShowItems synchronously already finds
        // _selectedCategory matching.
        CategorySelected?.Invoke(categoryKey);
    }

    private static DataTemplate BuildItemTemplate()
    {
        // The template is built in code; its bindings resolve against each LibraryItem used as the
        // row's data context.
        var stack = new FrameworkElementFactory(typeof(StackPanel));
        stack.SetValue(MarginProperty, new Thickness(2, 3, 2, 3));

        var name = new FrameworkElementFactory(typeof(TextBlock));
        name.SetBinding(TextBlock.TextProperty, new Binding(nameof(LibraryItem.Name)));
        name.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);
        stack.AppendChild(name);

        var detail = new FrameworkElementFactory(typeof(TextBlock));
        detail.SetBinding(TextBlock.TextProperty, new Binding(nameof(LibraryItem.Detail)));
        detail.SetValue(TextBlock.FontSizeProperty, 10.5);
        detail.SetValue(UIElement.OpacityProperty, 0.7);
        detail.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);
        stack.AppendChild(detail);

        return new DataTemplate { VisualTree = stack };
    }

    // Localized UI states not provided by GalveTec.Contracts.Localization shared dictionary.
    private string Text(string tr, string en) => _language == AppLanguage.Turkish ? tr : en;
}
