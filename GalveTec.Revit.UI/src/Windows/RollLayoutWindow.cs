using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using GalveTec.Contracts.Localization;
using GalveTec.Core.RollSheet;

namespace GalveTec.Revit.UI.Windows;

/// <summary>
/// Roll layout form: which of the offered views go on the roll sheet and in what order, plus the
/// planning settings, with the plan they give worked out as the choice changes.
/// </summary>
public sealed class RollLayoutWindow : Window
{
    private readonly RollLayoutSettings _settings;
    private readonly AppLanguage _language;
    private readonly RollSheetSettings _planning;
    private readonly Dictionary<string, RollViewInfo> _views;
    private readonly ObservableCollection<string> _order;
    private readonly ListBox _offered = new();
    private readonly ListBox _chosen = new();
    private readonly TextBlock _summary = new() { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 10, 0, 0) };
    private bool _syncing;

    private RollLayoutWindow(RollLayoutSettings settings, LocalizedText title, AppLanguage language)
    {
        _settings = settings;
        _language = language;
        // The form edits a copy of the planning settings; the caller's object changes only on OK.
        _planning = settings.Planning.Clone();
        // A repeated key would make the lookup throw; the first view with a key is the one offered.
        _views = settings.Available.GroupBy(v => v.Key).ToDictionary(g => g.Key, g => g.First());
        // A saved selection keeps the keys that still name a view; with nothing saved, the
        // cropped views that are on no other sheet are suggested.
        List<string> start = RollLayout.Reconcile(settings.Selected, settings.Available);
        // An empty reconciled selection falls back to the suggestion, so the form opens with no
        // views chosen only when the suggestion is empty too.
        _order = new ObservableCollection<string>(start.Count > 0 ? start : RollLayout.Suggest(settings.Available));

        Title = title.Get(language);
        Width = 900;
        Height = 600;
        MinWidth = 680;
        MinHeight = 420;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ShowInTaskbar = false;
        BrandIcon.Apply(this);

        DockPanel root = new() { Margin = new Thickness(16) };

        DockPanel bottom = new() { Margin = new Thickness(0, 12, 0, 0) };
        StackPanel actions = new() { Orientation = Orientation.Horizontal };
        Button ok = MakeButton(UiStrings.Continue, isDefault: true);
        ok.Click += (_, _) => OnAccept();
        Button cancel = MakeButton(UiStrings.Cancel, isDefault: false);
        cancel.IsCancel = true;
        actions.Children.Add(ok);
        actions.Children.Add(cancel);
        DockPanel.SetDock(actions, Dock.Right);
        bottom.Children.Add(actions);
        Button planning = MakeButton(new LocalizedText("Yerleşim ayarları…", "Layout settings…"), isDefault: false);
        planning.Margin = new Thickness(0);
        planning.HorizontalAlignment = HorizontalAlignment.Left;
        planning.Click += (_, _) =>
        {
            // The summary is worked out again only when the settings dialog returns true.
            if (SettingsWindow.ShowFor(_planning, new LocalizedText("Yerleşim ayarları", "Layout settings"), _language,
                    new WindowInteropHelper(this).Handle))
                UpdateSummary();
        };
        bottom.Children.Add(planning);
        DockPanel.SetDock(bottom, Dock.Bottom);
        root.Children.Add(bottom);

        DockPanel.SetDock(_summary, Dock.Bottom);
        root.Children.Add(_summary);

        Grid lists = new();
        lists.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        lists.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        lists.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        DockPanel left = new();
        left.Children.Add(Caption(T("Görünümler (işaretli olanlar paftaya girer)", "Views (ticked ones go on the sheet)")));
        left.Children.Add(_offered);
        lists.Children.Add(left);

        StackPanel moves = new() { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(10, 0, 10, 0) };
        Button up = MakeButton(new LocalizedText("Yukarı", "Up"), isDefault: false);
        up.Click += (_, _) => Move(-1);
        Button down = MakeButton(new LocalizedText("Aşağı", "Down"), isDefault: false);
        down.Click += (_, _) => Move(+1);
        Button suggest = MakeButton(new LocalizedText("Öner", "Suggest"), isDefault: false);
        suggest.ToolTip = T("Kırpılmış ve başka paftada olmayan görünümleri gruba, kota ve ada göre sıralar.",
            "Takes the cropped views on no other sheet, ordered by group, level and name.");
        suggest.Click += (_, _) => Reset(RollLayout.Suggest(_settings.Available));
        foreach (Button button in new[] { up, down, suggest })
        {
            button.Margin = new Thickness(0, 4, 0, 4);
            moves.Children.Add(button);
        }
        Grid.SetColumn(moves, 1);
        lists.Children.Add(moves);

        DockPanel right = new();
        right.Children.Add(Caption(T("Paftadaki sıra", "Order on the sheet")));
        right.Children.Add(_chosen);
        Grid.SetColumn(right, 2);
        lists.Children.Add(right);

        root.Children.Add(lists);
        Content = root;

        FillOffered();
        // From here on, every change to the order rebuilds the order list and the summary.
        _order.CollectionChanged += (_, _) => UpdateSummary();
        UpdateSummary();
    }

    public static bool ShowFor(RollLayoutSettings settings, LocalizedText title, AppLanguage language, IntPtr ownerWindow)
    {
        RollLayoutWindow window = new(settings, title, language);
        // The owner is a native window handle rather than a WPF Window, so it is set through
        // WindowInteropHelper. CenterOwner then centres on that window.
        new WindowInteropHelper(window).Owner = ownerWindow;
        return window.ShowDialog() == true;
    }

    /// <summary>
    /// One check box per offered view, grouped and ordered as the suggestion orders them.
    /// Ticking adds the view at the end of the order; unticking removes it.
    /// </summary>
    private void FillOffered()
    {
        _offered.Items.Clear();
        foreach (RollViewInfo view in _settings.Available
                     .OrderBy(v => v.Group).ThenBy(v => v.LevelElevationMm)
                     .ThenBy(v => v.Name, StringComparer.OrdinalIgnoreCase))
        {
            CheckBox check = new() { Content = Describe(view), IsChecked = _order.Contains(view.Key), Tag = view.Key };
            // _syncing keeps these handlers out while Reset sets IsChecked itself. The Contains
            // check stops a key from being added twice.
            check.Checked += (_, _) => { if (!_syncing && !_order.Contains(view.Key)) _order.Add(view.Key); };
            check.Unchecked += (_, _) => { if (!_syncing) _order.Remove(view.Key); };
            _offered.Items.Add(check);
        }
    }

    /// <summary>
    /// The order list shows each chosen key by its view's description, keeping the selected line.
    /// </summary>
    private void FillChosen()
    {
        int selected = _chosen.SelectedIndex;
        _chosen.Items.Clear();
        // A key with no matching view in the lookup is shown as the key itself.
        foreach (string key in _order)
            _chosen.Items.Add(new ListBoxItem { Content = _views.TryGetValue(key, out RollViewInfo? view) ? Describe(view) : key, Tag = key });
        _chosen.SelectedIndex = Math.Min(selected, _chosen.Items.Count - 1);
    }

    private string Describe(RollViewInfo view)
    {
        bool turkish = _language == AppLanguage.Turkish;
        string text = $"{RollLayout.GroupLabel(view.Group, turkish)} — {view.Name}  1:{view.Scale}";
        string detail = RollLayout.DetailLabel(view.Detail, turkish);
        if (detail.Length > 0)
            text += ", " + detail;
        if (!view.Cropped)
            text += T("  (kırpılmamış)", "  (not cropped)");
        if (view.IsOnOtherSheet)
            text += T("  (başka paftada: ", "  (on sheet: ") + view.PlacedOnSheet + ")";
        return text;
    }

    private void Move(int step)
    {
        int index = _chosen.SelectedIndex;
        int target = index + step;
        // Nothing moves when no line is selected or when the line is already at the top or bottom.
        if (index < 0 || target < 0 || target >= _order.Count)
            return;
        _order.Move(index, target);
        // The move refilled the list; the moved line stays selected.
        _chosen.SelectedIndex = target;
    }

    private void Reset(IEnumerable<string> keys)
    {
        _syncing = true;
        try
        {
            // Clear and each Add raise CollectionChanged, so the order list and summary are
            // rebuilt as the keys go in. The flag stops the check boxes from editing the order
            // while their ticks are set to match.
            _order.Clear();
            foreach (string key in keys)
                _order.Add(key);
            foreach (CheckBox check in _offered.Items.OfType<CheckBox>())
                check.IsChecked = _order.Contains((string)check.Tag);
        }
        finally
        {
            _syncing = false;
        }
        UpdateSummary();
    }

    /// <summary>
    /// The plan the current order and settings give: rolls, width, total length and the views too
    /// large for the roll.
    /// </summary>
    private void UpdateSummary()
    {
        FillChosen();
        if (_order.Count == 0)
        {
            _summary.Text = T("Paftaya girecek görünüm seçilmedi.", "No view is chosen for the sheet.");
            return;
        }
        // Plan gets the current order and the copied settings. Its result is only shown here,
        // never stored.
        RollSheetPlan plan = RollLayout.Plan(_order.ToList(), _settings.Available, _planning);
        if (!plan.IsValid)
        {
            _summary.Text = T("Bu seçimle yerleşim yapılamıyor: ", "No layout with this choice: ") + plan.Error;
            return;
        }
        // TotalLength is rounded to whole millimetres by the "0" format.
        _summary.Text = T(
            $"{_order.Count} görünüm, {plan.Rolls.Count} rulo, en {plan.RollWidthMm} mm, toplam boy {plan.TotalLength:0} mm.",
            $"{_order.Count} view(s), {plan.Rolls.Count} roll(s), width {plan.RollWidthMm} mm, total length {plan.TotalLength:0} mm.")
            + (plan.OversizedKeys.Count > 0
                ? T($" Rulo enine sığmayan: {string.Join(", ", plan.OversizedKeys.Select(ViewName))}.",
                    $" Too large for the roll: {string.Join(", ", plan.OversizedKeys.Select(ViewName))}.")
                : "");
    }

    private string ViewName(string key) => _views.TryGetValue(key, out RollViewInfo? view) ? view.Name : key;

    /// <summary>
    /// The order is written back as keys and the edited planning settings replace the old ones.
    /// </summary>
    private void OnAccept()
    {
        // An empty order is refused, so this form never saves an empty Selected list.
        if (_order.Count == 0)
        {
            MessageBox.Show(this, T("Paftaya girecek en az bir görünüm işaretleyin.", "Tick at least one view for the sheet."),
                Title, MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        _settings.Selected = _order.ToList();
        _settings.Planning = _planning;
        DialogResult = true;
    }

    private static TextBlock Caption(string text)
    {
        TextBlock caption = new() { Text = text, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 6) };
        DockPanel.SetDock(caption, Dock.Top);
        return caption;
    }

    private string T(string tr, string en) => _language == AppLanguage.Turkish ? tr : en;

    private Button MakeButton(LocalizedText text, bool isDefault) => new()
    {
        Content = text.Get(_language),
        IsDefault = isDefault,
        MinWidth = 88,
        Margin = new Thickness(8, 0, 0, 0),
        Padding = new Thickness(12, 4, 12, 4)
    };
}
