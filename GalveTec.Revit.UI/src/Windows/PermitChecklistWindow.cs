using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using GalveTec.Contracts.Localization;
using GalveTec.Contracts.PermitDocuments;

namespace GalveTec.Revit.UI.Windows;

/// <summary>
/// The permit document checklist: one editable row per document (status, N/A, signature, date,
/// copies, note), the readiness line worked out again after every edit, the files linked to the
/// selected row and, when the model offers it, the request text for the missing documents.
/// The rows are edited in place; the caller copies them back only when the result is true.
/// </summary>
public sealed class PermitChecklistWindow : Window
{
    /// <summary>
    /// These brushes are static and shared by every instance of the window. Freezing them makes
    /// them read-only and usable from any thread.
    /// </summary>
    private static readonly Brush ReadyBrush = Frozen(Color.FromRgb(0xE6, 0xF4, 0xEA));
    private static readonly Brush ExpiredBrush = Frozen(Color.FromRgb(0xFD, 0xEC, 0xEA));
    private static readonly Brush NotApplicableBrush = Frozen(Color.FromRgb(0xF1, 0xF3, 0xF5));

    private readonly PermitDialogModel _model;
    private readonly AppLanguage _language;
    private readonly DataGrid _grid;
    private readonly TextBlock _summary = new() { TextWrapping = TextWrapping.Wrap, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 8) };
    private readonly ListBox _files = new() { Height = 84 };
    private readonly TextBlock _fileRow = new() { TextWrapping = TextWrapping.Wrap, Opacity = 0.8, Margin = new Thickness(0, 0, 0, 4) };
    private readonly TextBox _reportText = new() { IsReadOnly = true, AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Height = 84, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    private readonly TextBlock _reportStatus = new() { TextWrapping = TextWrapping.Wrap, Opacity = 0.8, Margin = new Thickness(0, 4, 0, 0) };
    private bool _recalcQueued;

    public PermitChecklistWindow(PermitDialogModel model, AppLanguage language)
    {
        _model = model;
        _language = language;
        Title = model.Title;
        Width = 1180;
        // The height is capped to the work area less 60 px, so a 700 px work area gives 640. When
        // that value is below 480, MinHeight still wins.
        Height = Math.Min(760, SystemParameters.WorkArea.Height - 60);
        MinWidth = 860;
        MinHeight = 480;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ShowInTaskbar = false;
        BrandIcon.Apply(this);

        DockPanel root = new() { Margin = new Thickness(16) };

        StackPanel buttons = new()
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 12, 0, 0)
        };
        Button ok = MakeButton(T("Kaydet", "Save"), isDefault: true);
        ok.Click += (_, _) => OnAccept();
        Button cancel = MakeButton(UiStrings.Cancel.Get(language), isDefault: false);
        cancel.IsCancel = true;
        buttons.Children.Add(ok);
        buttons.Children.Add(cancel);
        DockPanel.SetDock(buttons, Dock.Bottom);
        root.Children.Add(buttons);

        Grid lower = new() { Margin = new Thickness(0, 10, 0, 0) };
        lower.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        lower.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        lower.Children.Add(FilesPanel());
        if (model.Report is not null)
        {
            UIElement report = ReportPanel(model.Report);
            Grid.SetColumn(report, 1);
            lower.Children.Add(report);
        }
        DockPanel.SetDock(lower, Dock.Bottom);
        root.Children.Add(lower);

        DockPanel.SetDock(_summary, Dock.Top);
        root.Children.Add(_summary);

        _grid = new DataGrid
        {
            ItemsSource = model.Rows,
            AutoGenerateColumns = false,
            CanUserAddRows = false,
            CanUserDeleteRows = false,
            CanUserSortColumns = false,
            SelectionMode = DataGridSelectionMode.Single,
            HeadersVisibility = DataGridHeadersVisibility.Column,
            GridLinesVisibility = DataGridGridLinesVisibility.Horizontal
        };
        _grid.Columns.Add(Text(T("Grup", "Group"), nameof(PermitRow.GroupTitle), 1.1, readOnly: true));
        _grid.Columns.Add(Text(T("Evrak", "Document"), nameof(PermitRow.Title), 2.2, readOnly: true));
        _grid.Columns.Add(Text(T("Gereklilik", "Requirement"), nameof(PermitRow.Requirement), 1.2, readOnly: true));
        // The cell shows the label at StatusIndex. StatusLabels must therefore be in the same
        // order as the index values the rows hold.
        _grid.Columns.Add(new DataGridComboBoxColumn
        {
            Header = T("Durum", "Status"),
            ItemsSource = model.StatusLabels.Select((label, index) => new KeyValuePair<int, string>(index, label)).ToList(),
            SelectedValuePath = "Key",
            DisplayMemberPath = "Value",
            SelectedValueBinding = new Binding(nameof(PermitRow.StatusIndex)),
            Width = new DataGridLength(1.1, DataGridLengthUnitType.Star)
        });
        _grid.Columns.Add(Check(T("Gerekmez", "N/A"), nameof(PermitRow.NotApplicable)));
        _grid.Columns.Add(Check(T("İmzalı", "Signed"), nameof(PermitRow.Signed)));
        // The culture is the current culture, so a typed date is parsed in the same format that
        // "d" displays.
        _grid.Columns.Add(new DataGridTextColumn
        {
            Header = T("Tarih", "Date"),
            // An empty cell stands for no date, both ways.
            Binding = new Binding(nameof(PermitRow.IssueDate)) { StringFormat = "d", TargetNullValue = "", ConverterCulture = Culture },
            Width = new DataGridLength(0.9, DataGridLengthUnitType.Star)
        });
        _grid.Columns.Add(Text(T("Adet", "Copies"), nameof(PermitRow.Copies), 0.5, readOnly: true));
        _grid.Columns.Add(Text(T("Not", "Note"), nameof(PermitRow.Note), 1.4, readOnly: false));
        _grid.Columns.Add(Text(T("Dosya", "File"), nameof(PermitRow.FileLabel), 1.0, readOnly: true));
        _grid.Columns.Add(Text(T("Değerlendirme", "Assessment"), nameof(PermitRow.StateText), 1.6, readOnly: true));
        // A row in none of the three states gets null, which also clears a colour left on a reused
        // row container. Items.Refresh raises this event again, so every Recalc recolours the
        // rows.
        _grid.LoadingRow += (_, e) => e.Row.Background = e.Row.Item is PermitRow row ? RowBrush(row) : null;
        // The readiness is worked out after the grid has written the edit into its row.
        _grid.CellEditEnding += (_, e) => { if (e.EditAction == DataGridEditAction.Commit) QueueRecalc(); };
        _grid.SelectionChanged += (_, _) => ShowFiles();
        root.Children.Add(_grid);

        Content = root;
        // The first Recalc runs here, after _grid exists, to fill the readiness line and colour
        // the rows.
        Recalc();
        ShowFiles();
    }

    private static CultureInfo Culture => CultureInfo.CurrentCulture;

    private Brush? RowBrush(PermitRow row) =>
        row.NotApplicable ? NotApplicableBrush : row.IsExpired ? ExpiredBrush : row.IsReady ? ReadyBrush : null;

    /// <summary>
    /// Several commits in one pass collapse into a single queued Recalc. Background priority lets
    /// it run after the grid has finished writing the edit, because CellEditEnding fires before
    /// that write.
    /// </summary>
    private void QueueRecalc()
    {
        if (_recalcQueued)
            return;
        _recalcQueued = true;
        Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
        {
            // The flag is cleared before Recalc runs, so a commit made during Recalc can queue the
            // next pass.
            _recalcQueued = false;
            Recalc();
        });
    }

    /// <summary>
    /// Asks the model for the readiness line and the per-row verdicts, then redraws the rows.
    /// </summary>
    private void Recalc()
    {
        try
        {
            // A failure from Recompute is shown on the summary line instead of escaping, and the
            // rows are still refreshed below.
            _summary.Text = _model.Recompute(_model.Rows);
        }
        catch (Exception e)
        {
            _summary.Text = T("Durum hesaplanamadı: ", "The status could not be worked out: ") + e.Message;
        }
        // The rows do not announce their changes; a refresh is only possible outside an edit.
        _grid.CommitEdit(DataGridEditingUnit.Row, exitEditingMode: true);
        // The selected row is kept across the refresh and set again, so the file panel keeps
        // showing the same document.
        PermitRow? selected = _grid.SelectedItem as PermitRow;
        _grid.Items.Refresh();
        _grid.SelectedItem = selected;
        ShowFiles();
    }

    private UIElement FilesPanel()
    {
        StackPanel panel = new() { Margin = new Thickness(0, 0, 8, 0) };
        panel.Children.Add(new TextBlock { Text = T("Seçili evrakın dosyaları", "Files of the selected document"), FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 4) });
        panel.Children.Add(_fileRow);
        // Without file actions, the panel shows only the reason and none of the file buttons.
        if (_model.Files is not { } actions)
        {
            panel.Children.Add(new TextBlock
            {
                Text = _model.FilesDisabledReason ?? T("Bu listede dosya bağlanmaz.", "Files are not linked in this list."),
                TextWrapping = TextWrapping.Wrap,
                Opacity = 0.8
            });
            return panel;
        }

        panel.Children.Add(_files);
        StackPanel tools = new() { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 0) };
        Button attach = MakeButton(actions.AttachLabel, isDefault: false);
        attach.Margin = new Thickness(0, 0, 8, 0);
        attach.Click += (_, _) => Attach(actions);
        Button detach = MakeButton(actions.DetachLabel, isDefault: false);
        detach.Margin = new Thickness(0, 0, 8, 0);
        detach.Click += (_, _) => Detach(actions);
        Button open = MakeButton(T("Klasörü aç", "Open folder"), isDefault: false);
        open.Margin = new Thickness(0, 0, 8, 0);
        open.Click += (_, _) => OpenFolder(actions);
        Button print = MakeButton(T("Yazdır", "Print"), isDefault: false);
        print.Margin = new Thickness(0);
        print.ToolTip = T("Seçili evrakın yazdırılabilir dosyalarını yazıcıya gönderir.", "Sends the selected document's printable files to the printer.");
        print.Click += (_, _) => Print(actions);
        tools.Children.Add(attach);
        tools.Children.Add(detach);
        tools.Children.Add(open);
        tools.Children.Add(print);
        panel.Children.Add(tools);
        return panel;
    }

    private void ShowFiles()
    {
        PermitRow? row = _grid?.SelectedItem as PermitRow;
        _fileRow.Text = row is null ? T("Listeden bir evrak seçin.", "Select a document in the list.") : row.Title;
        _files.Items.Clear();
        if (row is null)
            return;
        foreach (PermitRowFile file in row.Files)
            _files.Items.Add(new ListBoxItem
            {
                Content = file.Label,
                Tag = file,
                ToolTip = file.RelativePath,
                Foreground = file.HasProblem ? Brushes.Firebrick : SystemColors.ControlTextBrush
            });
    }

    /// <summary>
    /// When no row is selected, this shows a prompt and returns null, and each caller simply
    /// returns.
    /// </summary>
    private PermitRow? SelectedRow()
    {
        if (_grid.SelectedItem is PermitRow row)
            return row;
        MessageBox.Show(this, T("Önce listeden bir evrak seçin.", "Select a document in the list first."),
            Title, MessageBoxButton.OK, MessageBoxImage.Information);
        return null;
    }

    /// <summary>
    /// Links the picked files to the selected row. Files linked before a failure stay linked.
    /// </summary>
    private void Attach(PermitFileActions actions)
    {
        if (SelectedRow() is not { } row)
            return;
        Microsoft.Win32.OpenFileDialog pick = new() { Multiselect = true, Title = actions.AttachLabel };
        // InitialDirectory is set only when the folder exists; otherwise the dialog opens at its
        // own default.
        if (System.IO.Directory.Exists(actions.BaseFolder))
            pick.InitialDirectory = actions.BaseFolder;
        if (pick.ShowDialog(this) != true)
            return;
        try
        {
            actions.Attach(row, pick.FileNames);
        }
        catch (Exception e)
        {
            MessageBox.Show(this, T("Dosya bağlanamadı: ", "The file could not be linked: ") + e.Message,
                Title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        // Recalc runs even after a failure, because files linked before the failure stay linked.
        Recalc();
    }

    private void Detach(PermitFileActions actions)
    {
        if (SelectedRow() is not { } row)
            return;
        // With a single file nothing needs picking.
        PermitRowFile? file = (_files.SelectedItem as ListBoxItem)?.Tag as PermitRowFile
                              ?? (row.Files.Count == 1 ? row.Files[0] : null);
        // This is reached when no file is picked and the row has zero or several files; nothing is
        // removed until the user picks one.
        if (file is null)
        {
            MessageBox.Show(this, T("Kaldırılacak dosyayı seçin.", "Select the file to remove."),
                Title, MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        try
        {
            actions.Detach(row, file);
        }
        catch (Exception e)
        {
            MessageBox.Show(this, e.Message, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        // Recalc runs whether or not Detach threw.
        Recalc();
    }

    private void OpenFolder(PermitFileActions actions)
    {
        try
        {
            // EnsureFolders runs first, so the shell has an existing folder to open.
            // UseShellExecute must be true to open a folder or a document through the shell,
            // because it defaults to false on .NET.
            actions.EnsureFolders();
            Process.Start(new ProcessStartInfo(actions.BaseFolder) { UseShellExecute = true });
        }
        catch (Exception e)
        {
            MessageBox.Show(this, T("Klasör açılamadı: ", "The folder could not be opened: ") + e.Message,
                Title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private void Print(PermitFileActions actions)
    {
        if (SelectedRow() is not { } row)
            return;
        IReadOnlyList<string> printable = actions.PrintableFiles(row);
        if (printable.Count == 0)
        {
            MessageBox.Show(this, T("Bu evrakın yazdırılabilir dosyası yok.", "This document has no printable file."),
                Title, MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        foreach (string path in printable)
        {
            try
            {
                // The "print" verb hands each file to the print command registered for its type.
                // Each file has its own try, so one failure is reported and the remaining files
                // still print.
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true, Verb = "print" });
            }
            catch (Exception e)
            {
                MessageBox.Show(this, path + Environment.NewLine + e.Message, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }

    /// <summary>
    /// The request for missing documents: pick a target, build its text, then save it and mark
    /// its missing rows as requested.
    /// </summary>
    private UIElement ReportPanel(PermitReportActions report)
    {
        StackPanel panel = new() { Margin = new Thickness(8, 0, 0, 0) };
        panel.Children.Add(new TextBlock { Text = T("Eksik evrak talebi", "Request for missing documents"), FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 4) });
        // With no targets, nothing is selected, and the build and save buttons then do nothing.
        ComboBox targets = new() { DisplayMemberPath = nameof(PermitReportTarget.Title), ItemsSource = report.Targets, SelectedIndex = report.Targets.Count > 0 ? 0 : -1, Margin = new Thickness(0, 0, 0, 4) };
        panel.Children.Add(targets);
        panel.Children.Add(_reportText);
        StackPanel tools = new() { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 0) };
        Button build = MakeButton(T("Metni oluştur", "Build text"), isDefault: false);
        build.Margin = new Thickness(0, 0, 8, 0);
        build.Click += (_, _) =>
        {
            if (targets.SelectedItem is not PermitReportTarget target)
                return;
            // The text reads the rows as they are on screen, unsaved edits included.
            _grid.CommitEdit(DataGridEditingUnit.Row, exitEditingMode: true);
            // Try shows any failure and returns null, which clears the text box.
            _reportText.Text = Try(() => report.BuildText(target.GroupId)) ?? "";
        };
        Button copy = MakeButton(T("Kopyala", "Copy"), isDefault: false);
        copy.Margin = new Thickness(0, 0, 8, 0);
        // Nothing is copied while the text box is empty.
        copy.Click += (_, _) => { if (_reportText.Text.Length > 0) Clipboard.SetText(_reportText.Text); };
        // Without a place to save, the request can still be marked after it was sent by other means.
        Button save = MakeButton(report.Save is null
            ? T("Talep edildi işaretle", "Mark as requested")
            : T("Kaydet ve talep edildi işaretle", "Save and mark as requested"), isDefault: false);
        save.Margin = new Thickness(0);
        save.Click += (_, _) =>
        {
            if (targets.SelectedItem is not PermitReportTarget target)
                return;
            _grid.CommitEdit(DataGridEditingUnit.Row, exitEditingMode: true);
            // An empty box is filled before saving, so the saved file holds the text for the rows
            // being marked.
            if (_reportText.Text.Length == 0)
                _reportText.Text = Try(() => report.BuildText(target.GroupId)) ?? "";
            string? path = report.Save is null ? null : Try(() => report.Save(target.GroupId, _reportText.Text));
            // When saving exists but failed, Try has already shown the error, and no row is
            // marked. With no Save at all, path stays null and the rows are marked without a file.
            if (report.Save is not null && path is null)
                return;
            int marked = report.MarkRequested(target.GroupId);
            _reportStatus.Text = (path is null ? "" : T("Kaydedildi: ", "Saved: ") + path + Environment.NewLine)
                                 + T($"{marked} evrak talep edildi olarak işaretlendi.", $"{marked} document(s) marked as requested.");
            // Recalc refreshes the readiness line and the rows after the requested state has
            // changed.
            Recalc();
        };
        tools.Children.Add(build);
        tools.Children.Add(copy);
        tools.Children.Add(save);
        panel.Children.Add(tools);
        panel.Children.Add(_reportStatus);
        return panel;
    }

    /// <summary>
    /// Any exception becomes a warning box and a null result, which the callers treat as "no text"
    /// or "not saved".
    /// </summary>
    private string? Try(Func<string> action)
    {
        try
        {
            return action();
        }
        catch (Exception e)
        {
            MessageBox.Show(this, e.Message, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            return null;
        }
    }

    private void OnAccept()
    {
        // A cell still in edit mode is written into its row before the caller reads the rows.
        _grid.CommitEdit(DataGridEditingUnit.Row, exitEditingMode: true);
        DialogResult = true;
    }

    /// <summary>
    /// Read-only columns bind OneWay, so the grid never writes them back. Of the columns built
    /// here, only the note column is editable.
    /// </summary>
    private static DataGridTextColumn Text(string header, string path, double weight, bool readOnly) => new()
    {
        Header = header,
        Binding = new Binding(path) { Mode = readOnly ? BindingMode.OneWay : BindingMode.TwoWay },
        IsReadOnly = readOnly,
        Width = new DataGridLength(weight, DataGridLengthUnitType.Star),
        ElementStyle = new Style(typeof(TextBlock)) { Setters = { new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap) } }
    };

    /// <summary>
    /// PropertyChanged writes a tick into the row at once, instead of waiting until the cell loses
    /// focus.
    /// </summary>
    private static DataGridCheckBoxColumn Check(string header, string path) => new()
    {
        Header = header,
        Binding = new Binding(path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged },
        Width = new DataGridLength(0.55, DataGridLengthUnitType.Star)
    };

    private static Brush Frozen(Color color)
    {
        SolidColorBrush brush = new(color);
        brush.Freeze();
        return brush;
    }

    private string T(string tr, string en) => _language == AppLanguage.Turkish ? tr : en;

    private Button MakeButton(string text, bool isDefault) => new()
    {
        Content = text,
        IsDefault = isDefault,
        MinWidth = 88,
        Margin = new Thickness(8, 0, 0, 0),
        Padding = new Thickness(12, 4, 12, 4)
    };
}
