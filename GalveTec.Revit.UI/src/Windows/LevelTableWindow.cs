/*
 * Shows a modal WPF dialog that edits a LevelTableSettings directly: a DataGrid bound to the
 * table's rows, plus two checkboxes that write their option flags into the settings as they
 * toggle. A row edit can raise the table's OrderInvalidated event, and the window answers it with
 * a Reorder deferred to a background dispatcher pass, so the grid's own commit finishes first.
 * Insert and remove commit any pending edit, find the selected row, reorder at once, then call the
 * table. Accept commits, reorders, trims names and validates, and only when no issues come back
 * does it close with a true result, which ShowFor returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Threading;

using GalveTec.Contracts.Localization;
using GalveTec.Core.Levels;

namespace GalveTec.Revit.UI.Windows;

/// <summary>
/// Level table editor: levels, elevations, storey heights, plan views, the fixed level.
/// </summary>
public sealed class LevelTableWindow : Window
{
    private readonly LevelTableSettings _settings;
    private readonly LevelTable _table;
    private readonly AppLanguage _language;
    private readonly DataGrid _grid;
    /// <summary>
    /// True from the moment a reorder is posted until it runs, so a burst of OrderInvalidated
    /// events leads to one Reorder call instead of one per event.
    /// </summary>
    private bool _reorderQueued;

    private LevelTableWindow(LevelTableSettings settings, LocalizedText title, AppLanguage language)
    {
        _settings = settings;
        _table = settings.Table;
        _language = language;
        Title = title.Get(language);
        Width = 720;
        Height = 480;
        MinWidth = 560;
        MinHeight = 320;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;

        // Children docked Bottom stack upward in the order they are added: the OK/Cancel row at
        // the very bottom, then the release checkbox, the plan checkbox and the edit buttons. The
        // hint sits at the top, and the grid, added last, fills the space left over.
        DockPanel root = new() { Margin = new Thickness(16) };

        StackPanel buttons = new()
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 12, 0, 0)
        };
        // OK does not close by itself; OnAccept sets DialogResult only after validation passes.
        Button ok = MakeButton(UiStrings.Continue, isDefault: true);
        ok.Click += (_, _) => OnAccept();
        Button cancel = MakeButton(UiStrings.Cancel, isDefault: false);
        // As the cancel button of a modal window it closes the dialog with a false result, so
        // ShowFor returns false.
        cancel.IsCancel = true;
        buttons.Children.Add(ok);
        buttons.Children.Add(cancel);
        DockPanel.SetDock(buttons, Dock.Bottom);
        root.Children.Add(buttons);

        CheckBox releaseCheck = new()
        {
            Content = Text(
                "Kot kısıtlarını (kilitli ölçü, eşit aralık/EQ) iş süresince bırak",
                "Release level constraints (locked dimensions, equal spacing/EQ) for the operation"),
            IsChecked = _settings.ReleaseConstraints,
            Margin = new Thickness(0, 12, 0, 0),
            ToolTip = Text(
                "Kesitte kotlar arasına konmuş kilitli ya da EQ ölçüler, bir kot oynayınca komşu " +
                "kotları da sürükler; yazdığınız kat yüksekliği modele geçmez. Kilitler iş bitince " +
                "geri konur; EQ yalnız yeni yükseklikler hâlâ eşitse geri konur.",
                "Locked or EQ dimensions between levels drag neighbouring levels when one moves, so " +
                "the height you typed never reaches the model. Locks are restored afterwards; EQ " +
                "is restored only if the new heights are still equal.")
        };
        // The flag is written on every toggle, not on accept, so it is already in the settings
        // whatever the dialog's result.
        releaseCheck.Checked += (_, _) => _settings.ReleaseConstraints = true;
        releaseCheck.Unchecked += (_, _) => _settings.ReleaseConstraints = false;
        DockPanel.SetDock(releaseCheck, Dock.Bottom);
        root.Children.Add(releaseCheck);

        CheckBox plansCheck = new()
        {
            Content = Text("Yeni katlara kat planı görünümü aç", "Create a floor plan view for new levels"),
            IsChecked = _settings.CreatePlanViews,
            Margin = new Thickness(0, 12, 0, 0)
        };
        plansCheck.Checked += (_, _) => _settings.CreatePlanViews = true;
        plansCheck.Unchecked += (_, _) => _settings.CreatePlanViews = false;
        DockPanel.SetDock(plansCheck, Dock.Bottom);
        root.Children.Add(plansCheck);

        // The negative left margin cancels the 8-unit left margin that MakeButton gives each
        // button, so the first button lines up with the grid's left edge.
        StackPanel editButtons = new() { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(-8, 8, 0, 0) };
        Button above = MakeButton(new LocalizedText("Üstüne kat ekle", "Add level above"), isDefault: false);
        above.Click += (_, _) => OnInsert(above: true);
        Button below = MakeButton(new LocalizedText("Altına kat ekle", "Add level below"), isDefault: false);
        below.Click += (_, _) => OnInsert(above: false);
        Button remove = MakeButton(new LocalizedText("Katı sil", "Delete level"), isDefault: false);
        remove.Click += (_, _) => OnRemove();
        editButtons.Children.Add(above);
        editButtons.Children.Add(below);
        editButtons.Children.Add(remove);
        DockPanel.SetDock(editButtons, Dock.Bottom);
        root.Children.Add(editButtons);

        TextBlock hint = new()
        {
            Text = Text(
                "Kot değiştirilince yalnız o kat oynar. Yükseklik değiştirilince sabit kat (•) yerinde durur, kat aralığı sabitin hangi tarafındaysa o taraf açılır.",
                "Editing an elevation moves only that level. Editing a height keeps the fixed level (•) in place and opens the storey on whichever side of it the gap lies."),
            Opacity = 0.75,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 8)
        };
        DockPanel.SetDock(hint, Dock.Top);
        root.Children.Add(hint);

        // Adding, deleting and sorting rows in the grid are all turned off, so the set and order
        // of rows change only through the table's own methods and Reorder.
        _grid = new DataGrid
        {
            ItemsSource = _table.Rows,
            AutoGenerateColumns = false,
            CanUserAddRows = false,
            CanUserDeleteRows = false,
            CanUserSortColumns = false,
            SelectionMode = DataGridSelectionMode.Single,
            SelectionUnit = DataGridSelectionUnit.Cell,
            HeadersVisibility = DataGridHeadersVisibility.Column,
            GridLinesVisibility = DataGridGridLinesVisibility.None
        };
        _grid.Columns.Add(TextColumn(Text("Kat adı", "Level name"), "Name", null, 2));
        // The bound properties hold millimetres while the headers say metres, and the converter
        // turns one into the other. Elevation and height use different converter variants.
        _grid.Columns.Add(TextColumn(Text("Kot (m)", "Elevation (m)"), "ElevationMm", MetreConverter.Signed, 1));
        _grid.Columns.Add(TextColumn(Text("Yükseklik (m)", "Height (m)"), "HeightMm", MetreConverter.Plain, 1));
        _grid.Columns.Add(AnchorColumn(Text("Sabit", "Fixed")));
        // Element counts are shown but not editable: the binding is one-way and the column is
        // read-only.
        _grid.Columns.Add(new DataGridTextColumn
        {
            Header = Text("Eleman", "Elements"),
            Binding = new Binding("ElementCount") { Mode = BindingMode.OneWay },
            IsReadOnly = true,
            Width = new DataGridLength(1, DataGridLengthUnitType.Star)
        });
        root.Children.Add(_grid);

        Content = root;
        // Only a reorder is queued here; sorting inside the event would run while the grid is
        // still committing the edit that raised it.
        _table.OrderInvalidated += (_, _) => QueueReorder();
    }

    public static bool ShowFor(LevelTableSettings settings, LocalizedText title, AppLanguage language, nint ownerWindow)
    {
        LevelTableWindow window = new(settings, title, language);
        // The owner is set from a native window handle, so the dialog stays modal above that
        // window.
        new WindowInteropHelper(window).Owner = ownerWindow;
        // ShowDialog returns a nullable bool, and anything but true (Cancel, or closing the
        // window) counts as false.
        return window.ShowDialog() == true;
    }

    /// <summary>
    /// Reorder is applied after the edit commit, never inside the value property: sorting from
    /// inside the set would re-enter the grid's own edit commit.
    /// </summary>
    private void QueueReorder()
    {
        if (_reorderQueued)
        {
            return;
        }
        _reorderQueued = true;
        // Background priority lets pending input and layout work finish first, so the grid's edit
        // commit is done before Reorder runs.
        Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
        {
            // The flag is cleared before Reorder, so an invalidation raised during Reorder queues
            // a new pass instead of being dropped.
            _reorderQueued = false;
            _table.Reorder();
        });
    }

    /// <summary>
    /// The level to act on: the row carrying the current cell or any selected cell. Returns null —
    /// after warning — when nothing is selected or the row was removed from the table.
    /// </summary>
    private LevelRow? SelectedRow()
    {
        // A value that was typed but not committed reaches its row before the action runs. That
        // commit can itself queue a reorder.
        _grid.CommitEdit(DataGridEditingUnit.Row, exitEditingMode: true);
        // The current cell is preferred, and the first selected cell is the fallback. The Contains
        // check rejects a current cell that still points at a row the table has already removed.
        LevelRow? row = _grid.CurrentCell.Item as LevelRow
            ?? _grid.SelectedCells.Select(c => c.Item).OfType<LevelRow>().FirstOrDefault();
        if (row is null || !_table.Rows.Contains(row))
        {
            MessageBox.Show(this, Text("Önce tablodan bir kat seçin.", "Select a level in the table first."),
                Title, MessageBoxButton.OK, MessageBoxImage.Information);
            return null;
        }
        return row;
    }

    /// <summary>
    /// Inserting next to the selected level; the new storey takes the selected level's height
    /// (or the first positive height in the table when that one has none).
    /// </summary>
    private void OnInsert(bool above)
    {
        LevelRow? anchor = SelectedRow();
        if (anchor is null)
        {
            return;
        }
        // Sorted at once rather than through the queue, so a background reorder that is still
        // pending cannot leave the anchor's neighbours out of order while inserting.
        _table.Reorder();
        // Example: the anchor's height is 0 and the rows hold 0, 3200 and 2800, so the new storey
        // gets 3200. If no row has a positive height, it falls back to 3000.
        double height = anchor.HeightMm > 0
            ? anchor.HeightMm
            : _table.Rows.Select(r => r.HeightMm).FirstOrDefault(h => h > 0, 3000);
        LevelRow created = above ? _table.InsertAbove(anchor, height) : _table.InsertBelow(anchor, height);
        Focus(created);
    }

    /// <summary>
    /// Removing a level. A level with a positive height asks first: whether the gap of its storey
    /// height should close or the other elevations stay. Cancel keeps the level.
    /// </summary>
    private void OnRemove()
    {
        LevelRow? victim = SelectedRow();
        if (victim is null)
        {
            return;
        }
        if (!_table.CanRemove(victim))
        {
            MessageBox.Show(this,
                Text(
                    "Sabit kat silinemez. Önce Sabit işaretini başka bir kata taşıyın.",
                    "The fixed level cannot be deleted. Move the Fixed mark to another level first."),
                Title, MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        // Sorted before the question so the table removes from an ordered list.
        _table.Reorder();

        bool closeGap = false;
        // A level whose height is zero or less is removed without asking, and the other elevations
        // are kept (closeGap stays false).
        if (victim.HeightMm > 0)
        {
            MessageBoxResult answer = MessageBox.Show(this,
                Text(
                    $"{victim.Name} silinecek. Katın {MetreConverter.Plain.Convert(victim.HeightMm, typeof(string), null, LevelTable.DisplayCulture)} m " +
                    "yüksekliği kadar boşluk kapansın mı?\n\nEvet — öbür katlar sabit kata doğru kayar (bir kat eksilir).\nHayır — öbür kotlar yerinde kalır (saçak kotu gibi kat olmayan seviyeler için).",
                    $"{victim.Name} will be deleted. Close the gap of its storey height?\n\nYes — the other levels slide toward the fixed level (one storey less).\nNo — the other elevations stay put (for non-storey levels such as an eaves level)."),
                Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            if (answer == MessageBoxResult.Cancel)
            {
                return;
            }
            // Yes closes the gap and No keeps the other elevations. Cancel has already returned
            // above.
            closeGap = answer == MessageBoxResult.Yes;
        }
        _table.Remove(victim, closeGap);
    }

    /// <summary>
    /// Moves the selection to a newly inserted row so the user can type its name straight away.
    /// </summary>
    private void Focus(LevelRow row)
    {
        // After the grid re-binds and commits: select the cell of the inserted row.
        Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
        {
            _grid.ScrollIntoView(row);
            // Column 0 is the name column. Because selection works cell by cell, the current cell
            // and the selected cells are set together.
            _grid.CurrentCell = new DataGridCellInfo(row, _grid.Columns[0]);
            _grid.SelectedCells.Clear();
            _grid.SelectedCells.Add(_grid.CurrentCell);
            _grid.Focus();
        });
    }

    private void OnAccept()
    {
        // Commits a pending cell edit so validation sees the last value typed.
        _grid.CommitEdit(DataGridEditingUnit.Row, exitEditingMode: true);
        // Validation runs on rows that are already sorted, with no queued reorder still waiting.
        _table.Reorder();
        foreach (LevelRow row in _table.Rows)
        {
            // Names are trimmed before validation, so padded names are checked and kept without
            // the padding.
            row.Name = row.Name.Trim();
        }
        IReadOnlyList<LocalizedText>? issues = _table.Validate();
        // A null result from Validate fails this pattern, just like an empty list, so either one
        // lets the dialog close.
        if (issues is { Count: > 0 })
        {
            MessageBox.Show(this, string.Join("\n", issues.Select(i => "• " + i.Get(_language))),
                Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // Setting DialogResult closes the modal window and makes ShowFor return true.
        DialogResult = true;
    }

    /// <summary>
    /// Each row gets its own RadioButton, built from a FrameworkElementFactory template. Its
    /// two-way binding writes IsAnchor on every click, with no edit commit needed.
    /// </summary>
    private static DataGridTemplateColumn AnchorColumn(string header)
    {
        FrameworkElementFactory radio = new(typeof(RadioButton));
        radio.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        radio.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        radio.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty,
            new Binding("IsAnchor") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        return new DataGridTemplateColumn
        {
            Header = header,
            CellTemplate = new DataTemplate { VisualTree = radio },
            Width = new DataGridLength(0.6, DataGridLengthUnitType.Star)
        };
    }

    /// <summary>
    /// LostFocus means the value is written to the row only when the cell loses focus. The weight
    /// is a star share of the grid's width.
    /// </summary>
    private static DataGridTextColumn TextColumn(string header, string path, IValueConverter? converter, double weight)
    {
        return new DataGridTextColumn
        {
            Header = header,
            Binding = new Binding(path) { Converter = converter, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus },
            Width = new DataGridLength(weight, DataGridLengthUnitType.Star)
        };
    }

    /// <summary>
    /// Any language other than Turkish gets the English text.
    /// </summary>
    private string Text(string tr, string en) => _language == AppLanguage.Turkish ? tr : en;

    /// <summary>
    /// Every button gets an 8-unit left margin, which spaces buttons within a row. The edit-button
    /// row offsets it with its own negative margin.
    /// </summary>
    private Button MakeButton(LocalizedText text, bool isDefault)
    {
        return new Button
        {
            Content = text.Get(_language),
            IsDefault = isDefault,
            MinWidth = 88,
            Margin = new Thickness(8, 0, 0, 0),
            Padding = new Thickness(12, 4, 12, 4)
        };
    }
}
