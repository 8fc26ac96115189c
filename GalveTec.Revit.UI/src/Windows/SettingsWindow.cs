/*
 * Builds a modal settings form by reflection over a settings object and writes the edited values
 * back only after every field reads without error. The constructor walks the labelled properties
 * and asks MakeField for one Field per property, an editor control plus a Read delegate. It lays
 * each field out with Row, or appends it to the previous row when the property is inline. The
 * _fields list keeps that order and is shared by OnAccept, which reads every field and then calls
 * the public setters, and by the ID-number watcher, which looks up the kind field in it. The
 * constructor is private, so ShowFor is the only way in; it sets the owner and returns the dialog
 * result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Threading;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Core.ProjectInfo;

namespace GalveTec.Revit.UI.Windows;

/// <summary>
/// The generic settings form of a command that has settings but no editor of its own. It shows
/// every property carrying a <see cref="SettingLabelAttribute"/>, in declaration order: sections
/// with their notes, inline groups on one line, options read from another property, multi-line
/// text, ID numbers checked as they are typed, enums, yes/no, numbers, text and the shareholder
/// table. The settings object changes only on OK.
/// </summary>
public sealed class SettingsWindow : Window
{
    /// <summary>
    /// The object being edited; the form and the ID watcher read it, and its setters run only in
    /// OnAccept.
    /// </summary>
    private readonly object _settings;
    private readonly AppLanguage _language;
    /// <summary>
    /// The fields in form order, inline ones included; OnAccept reads them in this order, so the
    /// first unreadable field from the top is the one reported, and WatchIdNumber searches this
    /// list by property name.
    /// </summary>
    private readonly List<Field> _fields = new();

    /// <summary>One edited property: how to read the form's value back (null error = read).</summary>
    private sealed record Field(PropertyInfo Property, string Label, Control Editor, Func<(object? Value, string? Error)> Read);

    /// <summary>
    /// ShowFor passes in the already filtered properties, so the list is computed only once.
    /// </summary>
    private SettingsWindow(object settings, IReadOnlyList<PropertyInfo> properties, LocalizedText title, AppLanguage language)
    {
        _settings = settings;
        _language = language;
        Title = title.Get(language);
        Width = 620;
        MinWidth = 460;
        MinHeight = 240;
        // The window grows with its rows up to this height, then the form scrolls.
        MaxHeight = Math.Min(760, SystemParameters.WorkArea.Height - 60);
        SizeToContent = SizeToContent.Height;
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
        // IsDefault makes Enter press OK. The cancel button's IsCancel makes Esc close the dialog,
        // and ShowDialog then returns false because DialogResult was never set to true.
        Button ok = MakeButton(UiStrings.Ok, isDefault: true);
        ok.Click += (_, _) => OnAccept();
        Button cancel = MakeButton(UiStrings.Cancel, isDefault: false);
        cancel.IsCancel = true;
        buttons.Children.Add(ok);
        buttons.Children.Add(cancel);
        DockPanel.SetDock(buttons, Dock.Bottom);
        // The button bar goes in before the scroll viewer because a DockPanel fills its remaining
        // space with its last child, so the form takes whatever the bottom-docked buttons leave.
        root.Children.Add(buttons);

        StackPanel form = new();
        // The most recent row built by Row. It is kept across section headers and skipped
        // properties, so an inline property attaches to the last shown row even when a header or
        // an unsupported property comes between them.
        Grid? lastRow = null;
        foreach (PropertyInfo property in properties)
        {
            // The header is added before the field is made, so it appears even when MakeField
            // returns null for this property; the first header has no top margin and later ones
            // get 14.
            if (property.GetCustomAttribute<SettingSectionAttribute>() is { } section)
            {
                form.Children.Add(new TextBlock
                {
                    Text = section.Text.Get(language),
                    FontWeight = FontWeights.SemiBold,
                    FontSize = 14,
                    Margin = new Thickness(0, form.Children.Count == 0 ? 0 : 14, 0, 4)
                });
                if (section.Note is { } note)
                    form.Children.Add(new TextBlock { Text = note.Get(language), TextWrapping = TextWrapping.Wrap, Opacity = 0.75, Margin = new Thickness(0, 0, 0, 6) });
            }

            // The null-forgiving operator holds because Editable keeps only properties that carry
            // a SettingLabelAttribute.
            string label = property.GetCustomAttribute<SettingLabelAttribute>()!.Text.Get(language);
            // Null means the type has no editor here, or the property, other than a shareholder
            // list, has no public setter; such a property gets no row and is never written.
            Field? field = MakeField(property, label);
            if (field is null)
                continue;
            _fields.Add(field);

            // An inline property joins the previous row after its separator; the row's label names both.
            if (property.GetCustomAttribute<SettingInlineAttribute>() is { } inline && lastRow is not null
                && lastRow.Children[1] is Grid line && lastRow.Children[0] is TextBlock rowLabel)
            {
                // Children[0] and Children[1] are the label and the line grid, in the order Row
                // adds them; with no previous row, the property falls through and gets a row of
                // its own. Example: a row labelled Width, followed by an inline Height with
                // separator x, gets the label "Width x Height".
                rowLabel.Text += " " + inline.Separator + " " + label;
                // The editor's own label moves to its tooltip, since the row label now names
                // several editors.
                field.Editor.ToolTip = label;
                TextBlock separator = new() { Text = inline.Separator, Margin = new Thickness(6, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
                // Each join adds an Auto column for the separator and a star column for the
                // editor, so every editor on the line gets an equal share: two joined editors each
                // take half of what the separator leaves.
                line.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                Grid.SetColumn(separator, line.ColumnDefinitions.Count - 1);
                line.Children.Add(separator);
                line.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                Grid.SetColumn(field.Editor, line.ColumnDefinitions.Count - 1);
                line.Children.Add(field.Editor);
                // Inline editors skip Row, so lastRow stays the row they joined, and a further
                // inline property chains onto the same line.
                continue;
            }

            lastRow = Row(field);
            form.Children.Add(lastRow);
        }

        root.Children.Add(new ScrollViewer { Content = form, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        Content = root;
    }

    /// <summary>
    /// Shows the form as a modal owned by a native window; true when the user pressed OK and the
    /// values were written. A settings type with nothing to edit needs no form and returns true.
    /// </summary>
    public static bool ShowFor(object settings, LocalizedText title, AppLanguage language, nint owner)
    {
        IReadOnlyList<PropertyInfo> properties = Editable(settings.GetType());
        if (properties.Count == 0)
            return true;
        SettingsWindow window = new(settings, properties, title, language);
        // Setting the owner through WindowInteropHelper ties the WPF window to the native handle,
        // so CenterOwner places it over that window.
        new WindowInteropHelper(window).Owner = owner;
        // ShowDialog returns a nullable bool; only OnAccept sets DialogResult to true, so Cancel,
        // Esc and the close box all give false.
        return window.ShowDialog() == true;
    }

    /// <summary>
    /// The labelled public instance properties in declaration order (metadata order within a class).
    /// </summary>
    private static IReadOnlyList<PropertyInfo> Editable(Type type) =>
        type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.GetIndexParameters().Length == 0
                        && p.GetCustomAttribute<SettingLabelAttribute>() is not null)
            .OrderBy(p => p.MetadataToken)
            .ToList();

    /// <summary>
    /// Picks an editor by the property's type and pairs it with a Read delegate that turns the
    /// control's state back into a value of that type; the current value is read once here and only
    /// seeds the control.
    /// </summary>
    private Field? MakeField(PropertyInfo property, string label)
    {
        Type type = property.PropertyType;
        object? value = property.GetValue(_settings);
        // This requires both CanWrite and a public setter, the same test OnAccept makes before
        // SetValue, so a property with a private setter gets no editor.
        bool writable = property.CanWrite && property.SetMethod is { IsPublic: true };

        // The shareholder list is tested before the writable check because a list without a setter
        // can still be refilled in place; a null list starts the table empty.
        if (type == typeof(List<Shareholder>))
            return ShareholderField(property, label, value as List<Shareholder> ?? new List<Shareholder>());
        if (!writable)
            return null;

        if (type == typeof(bool))
        {
            // The cast is sound because a bool property's boxed value is never null; the check box
            // shows the label itself, so Row gives it the whole row.
            CheckBox check = new() { Content = label, IsChecked = (bool)value!, Margin = new Thickness(0, 4, 0, 4) };
            return new Field(property, label, check, () => (check.IsChecked == true, null));
        }

        if (type.IsEnum)
        {
            ComboBox combo = new() { MinWidth = 180 };
            foreach (object member in Enum.GetValues(type))
            {
                string name = Enum.GetName(type, member)!;
                // An enum member may carry its own label; otherwise its name is shown.
                string text = type.GetField(name)?.GetCustomAttribute<SettingLabelAttribute>()?.Text.Get(_language) ?? name;
                ComboBoxItem item = new() { Content = text, Tag = member };
                combo.Items.Add(item);
                // Equals compares the boxed members by value, so the stored member is preselected;
                // a value that matches no member leaves nothing selected.
                if (Equals(member, value))
                    combo.SelectedItem = item;
            }
            // With no selection, Read returns the original value, so an enum value outside the
            // declared members passes through unchanged.
            return new Field(property, label, combo, () => (combo.SelectedItem is ComboBoxItem { Tag: { } picked } ? picked : value, null));
        }

        if (type == typeof(string))
        {
            string text = (string?)value ?? "";
            // The options are read once, while the form is built; the combo stays editable, so a
            // value not in the list can still be typed, and the text is trimmed on read.
            if (property.GetCustomAttribute<SettingOptionsFromAttribute>() is { } options)
            {
                ComboBox combo = new() { IsEditable = true, MinWidth = 180 };
                foreach (string option in Options(options.SourceMember))
                    combo.Items.Add(option);
                combo.Text = text;
                return new Field(property, label, combo, () => (combo.Text.Trim(), null));
            }

            // Only a multiline box accepts Enter as a new line; in a single-line box, Enter still
            // presses OK.
            bool multiline = property.GetCustomAttribute<SettingLabelAttribute>()!.Multiline;
            TextBox box = new()
            {
                Text = text,
                AcceptsReturn = multiline,
                TextWrapping = multiline ? TextWrapping.Wrap : TextWrapping.NoWrap,
                MinHeight = multiline ? 72 : 0,
                VerticalScrollBarVisibility = multiline ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled,
                VerticalContentAlignment = multiline ? VerticalAlignment.Top : VerticalAlignment.Center,
                Padding = new Thickness(2)
            };
            // The watcher puts its status text in box.Tag, where Row finds it and places it under
            // the box.
            if (property.GetCustomAttribute<SettingIdNumberAttribute>() is { } idNumber)
                WatchIdNumber(box, idNumber.KindProperty);
            // Plain text is returned as typed, untrimmed, and never gives an error.
            return new Field(property, label, box, () => (box.Text, null));
        }

        if (IsNumber(type))
        {
            // The number is shown in invariant culture, so a double 0.5 appears as 0.5 whatever
            // the system culture.
            TextBox box = new() { Text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "", MinWidth = 120, Padding = new Thickness(2) };
            return new Field(property, label, box, () =>
            {
                // A comma is read as the decimal mark too, so "0,5" and "0.5" are the same.
                string typed = box.Text.Trim().Replace(',', '.');
                try
                {
                    // Every type is parsed first as a double with NumberStyles.Float, which takes
                    // a sign and an exponent but no thousands separator, and is then converted.
                    // For an int, "12" gives 12 and "1e3" gives 1000, while "3,5" becomes "3.5"
                    // and is refused below.
                    object number = Convert.ChangeType(
                        double.Parse(typed, NumberStyles.Float, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
                    // The point test looks at the typed text, not at the value, so "3,0" is
                    // refused for an int even though it is whole. It runs after the conversion, so
                    // an oversized whole number is reported as not a number.
                    if (type != typeof(double) && type != typeof(float) && type != typeof(decimal)
                        && typed.Contains('.'))
                        return (null, T("tam sayı olmalı", "must be a whole number"));
                    // Only a double result is checked here; a parsed "NaN" or "Infinity" gets the
                    // same message as text that does not parse.
                    return number is double d && !double.IsFinite(d) ? (null, T("sayı olmalı", "must be a number")) : (number, null);
                }
                catch (Exception e) when (e is FormatException or OverflowException)
                {
                    // An empty box, stray letters, and a value outside the target type's range all
                    // end here, the last through the OverflowException thrown by the conversion.
                    return (null, T("sayı olmalı", "must be a number"));
                }
            });
        }

        // Any other type has no editor here and keeps its value.
        return null;
    }

    /// <summary>
    /// Only these six types get a number box; others, such as byte or uint, fall through to no
    /// editor.
    /// </summary>
    private static bool IsNumber(Type type) =>
        type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(double)
        || type == typeof(float) || type == typeof(decimal);

    /// <summary>
    /// The options named by a SettingOptionsFrom attribute: a property, field or parameterless
    /// method of the settings giving strings. A missing member gives no options.
    /// </summary>
    private IEnumerable<string> Options(string member)
    {
        // The member is searched among public, non-public, instance and static members, first as a
        // property, then a field, then a parameterless method; a static method is invoked without
        // a target.
        Type type = _settings.GetType();
        const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        object? source = type.GetProperty(member, flags) is { } p ? p.GetValue(_settings)
            : type.GetField(member, flags) is { } f ? f.GetValue(_settings)
            : type.GetMethod(member, flags, Type.EmptyTypes) is { } m ? m.Invoke(m.IsStatic ? null : _settings, null)
            : null;
        // Null items become empty strings, which are dropped with any other empty entries; a null
        // or non-enumerable source gives nothing. Example: "A", null, "" and "B" yield A and B.
        return source is IEnumerable items ? items.Cast<object?>().Select(i => i?.ToString() ?? "").Where(s => s.Length > 0) : [];
    }

    /// <summary>
    /// Shows under an ID/tax number box what the number is for the person kind in the form (or in
    /// the settings when the kind is not on the form), kept current as either changes.
    /// </summary>
    private void WatchIdNumber(TextBox box, string kindProperty)
    {
        // The status line reaches Row through box.Tag at the end of this method, so the watcher
        // has to be attached before the field is laid out, as MakeField does.
        TextBlock state = new() { Opacity = 0.8, FontSize = 11, Margin = new Thickness(0, 2, 0, 0) };
        PersonKind Kind()
        {
            // The kind's own editor is preferred, so the status follows an unsaved change; Read on
            // an enum field never gives an error and returns the selected member.
            Field? kindField = _fields.FirstOrDefault(f => f.Property.Name == kindProperty);
            if (kindField?.Read().Value is PersonKind formKind)
                return formKind;
            // With no kind field on the form, the stored property is used; when that is missing or
            // not a PersonKind, the check falls back to Gercek.
            return _settings.GetType().GetProperty(kindProperty)?.GetValue(_settings) is PersonKind stored ? stored : PersonKind.Gercek;
        }
        void Update()
        {
            PersonKind kind = Kind();
            // Both the label and the state text depend on the kind, so a kind change has to rerun
            // this just as a text change does.
            state.Text = TurkishIdNumber.LabelFor(kind) + ": " + IdStateText(TurkishIdNumber.Check(box.Text, kind), kind);
        }
        // The initial text was set before this handler was attached, so no event fires for it; the
        // first status comes from the Loaded handler.
        box.TextChanged += (_, _) => Update();
        // The kind's editor may come after this box, so it is looked up once the form is built.
        Loaded += (_, _) =>
        {
            // Loaded runs after the constructor has filled _fields, so the kind combo is found
            // even when its property is declared later; a kind with no combo is read from the
            // settings and not followed.
            if (_fields.FirstOrDefault(f => f.Property.Name == kindProperty)?.Editor is ComboBox kindCombo)
                kindCombo.SelectionChanged += (_, _) => Update();
            Update();
        };
        box.Tag = state;
    }

    /// <summary>
    /// A wrong length is explained as 10 digits for Tuzel and 11 for any other kind; every state
    /// not listed gets the checksum message.
    /// </summary>
    private string IdStateText(IdNumberState state, PersonKind kind) => state switch
    {
        IdNumberState.Valid => T("geçerli", "valid"),
        IdNumberState.Empty => T("boş", "empty"),
        IdNumberState.NotDigits => T("rakam dışı karakter var", "contains non-digit characters"),
        IdNumberState.WrongLength => kind == PersonKind.Tuzel ? T("10 hane olmalı", "must have 10 digits") : T("11 hane olmalı", "must have 11 digits"),
        _ => T("sağlaması tutmuyor; bir hane yanlış olabilir", "fails its checksum; a digit may be mistyped")
    };

    /// <summary>
    /// Builds a fixed 220-wide label column and a star editor column, with the label at index 0 and
    /// the line grid at index 1; the inline code in the constructor relies on that order.
    /// </summary>
    private Grid Row(Field field)
    {
        Grid row = new() { Margin = new Thickness(0, 3, 0, 3) };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(220) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // A check box and the shareholder table carry their own label and take the whole row.
        bool wholeRow = field.Editor is CheckBox or WholeRow;
        // A whole-row editor keeps an empty label so the child order stays the same; a multiline
        // box is labelled at its top and other editors at their middle.
        TextBlock label = new()
        {
            Text = wholeRow ? "" : field.Label,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = field.Editor is TextBox { AcceptsReturn: true } or DataGrid ? VerticalAlignment.Top : VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 10, 0)
        };
        row.Children.Add(label);
        // The editors of one line (more than one with inline properties) share its width.
        Grid line = new();
        // Inline joins add their columns to this line, not to the row.
        line.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        Grid.SetColumn(line, 1);
        if (wholeRow)
        {
            Grid.SetColumn(line, 0);
            Grid.SetColumnSpan(line, 2);
        }
        line.Children.Add(field.Editor);
        row.Children.Add(line);
        // Only a watched ID box has a TextBlock in its Tag. The row then gets a second row for the
        // status under the editor column; the label and line stay in the first row by default.
        if (field.Editor is TextBox { Tag: TextBlock idState })
        {
            row.RowDefinitions.Add(new RowDefinition());
            row.RowDefinitions.Add(new RowDefinition());
            Grid.SetRow(idState, 1);
            Grid.SetColumn(idState, 1);
            row.Children.Add(idState);
        }
        return row;
    }

    /// <summary>
    /// The shareholder table: name, person kind, share as numerator/denominator and ID number,
    /// with the total and its problems under it.
    /// </summary>
    private Field ShareholderField(PropertyInfo property, string label, List<Shareholder> current)
    {
        // Each shareholder is wrapped in a mutable ShareholderRow for the grid; the source list is
        // left alone until Read.
        ObservableCollection<ShareholderRow> rows = new(current.Select(s => new ShareholderRow(s, this)));
        // Rows are added and removed only through the buttons below, and sorting is off, so the
        // order written back is the order shown.
        DataGrid grid = new()
        {
            ItemsSource = rows,
            AutoGenerateColumns = false,
            CanUserAddRows = false,
            CanUserDeleteRows = false,
            CanUserSortColumns = false,
            HeadersVisibility = DataGridHeadersVisibility.Column,
            SelectionMode = DataGridSelectionMode.Single,
            MinHeight = 90,
            MaxHeight = 220
        };
        grid.Columns.Add(new DataGridTextColumn { Header = T("Ad soyad / unvan", "Name"), Binding = new Binding(nameof(ShareholderRow.Ad)), Width = new DataGridLength(2, DataGridLengthUnitType.Star) });
        // The selected pair's Key is bound to ShareholderRow.Tur and its Value is shown; setting
        // Tur refreshes the ID check column.
        grid.Columns.Add(new DataGridComboBoxColumn
        {
            Header = T("Tür", "Kind"),
            ItemsSource = new[] { new KeyValuePair<PersonKind, string>(PersonKind.Gercek, T("Gerçek", "Real")), new KeyValuePair<PersonKind, string>(PersonKind.Tuzel, T("Tüzel", "Legal")) },
            SelectedValuePath = "Key",
            DisplayMemberPath = "Value",
            SelectedValueBinding = new Binding(nameof(ShareholderRow.Tur)),
            Width = new DataGridLength(0.8, DataGridLengthUnitType.Star)
        });
        // Pay and Payda are long; the binding converts the typed text, and text that does not
        // convert leaves the row's previous number.
        grid.Columns.Add(new DataGridTextColumn { Header = T("Pay", "Share"), Binding = new Binding(nameof(ShareholderRow.Pay)), Width = new DataGridLength(0.6, DataGridLengthUnitType.Star) });
        grid.Columns.Add(new DataGridTextColumn { Header = T("Payda", "Of"), Binding = new Binding(nameof(ShareholderRow.Payda)), Width = new DataGridLength(0.6, DataGridLengthUnitType.Star) });
        grid.Columns.Add(new DataGridTextColumn { Header = T("TC kimlik / vergi no", "ID / tax no"), Binding = new Binding(nameof(ShareholderRow.KimlikNo)), Width = new DataGridLength(1.3, DataGridLengthUnitType.Star) });
        // This column is one-way and read-only; it updates through the PropertyChanged that Tur
        // and KimlikNo raise.
        grid.Columns.Add(new DataGridTextColumn { Header = T("Kimlik durumu", "ID check"), Binding = new Binding(nameof(ShareholderRow.IdText)) { Mode = BindingMode.OneWay }, IsReadOnly = true, Width = new DataGridLength(1.3, DataGridLengthUnitType.Star) });

        TextBlock total = new() { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) };
        void UpdateTotal()
        {
            // The percent, when present, is shown with up to two decimals, so 33.3333 shows as
            // %33.33 and 50 as %50; each problem goes on its own bulleted line.
            ShareTotal sum = ShareMath.Total(rows.Select(r => r.ToShareholder()));
            string percent = sum.Percent is { } p ? $" (%{p.ToString("0.##", CultureInfo.InvariantCulture)})" : "";
            total.Text = rows.Count == 0
                ? T("Hissedar yok.", "No shareholders.")
                : T("Toplam pay: ", "Total share: ") + sum.Text + percent
                  + string.Concat(sum.Problems.Select(problem => Environment.NewLine + "• " + ProblemText(problem)));
        }
        // The total is worked out after the grid has committed the edited cell into its row.
        grid.CellEditEnding += (_, _) => Dispatcher.BeginInvoke(DispatcherPriority.Background, UpdateTotal);

        Button add = new() { Content = T("Hissedar ekle", "Add shareholder"), Padding = new Thickness(10, 2, 10, 2), Margin = new Thickness(0, 4, 8, 0) };
        // A new row starts from Shareholder.Empty, and the total is refreshed at once.
        add.Click += (_, _) => { rows.Add(new ShareholderRow(Shareholder.Empty, this)); UpdateTotal(); };
        Button remove = new() { Content = T("Seçili satırı sil", "Delete selected row"), Padding = new Thickness(10, 2, 10, 2), Margin = new Thickness(0, 4, 0, 0) };
        // Any open edit is committed before the row is removed, so the row is not removed
        // mid-edit; with no row selected, nothing happens.
        remove.Click += (_, _) => { if (grid.SelectedItem is ShareholderRow row) { grid.CommitEdit(DataGridEditingUnit.Row, true); rows.Remove(row); UpdateTotal(); } };

        StackPanel tools = new() { Orientation = Orientation.Horizontal };
        tools.Children.Add(add);
        tools.Children.Add(remove);
        StackPanel panel = new();
        panel.Children.Add(new TextBlock { Text = label, Margin = new Thickness(0, 6, 0, 4) });
        panel.Children.Add(grid);
        panel.Children.Add(tools);
        panel.Children.Add(total);
        // Filled once here, so the panel opens with the current sum.
        UpdateTotal();

        // WholeRow makes Row give the panel both columns and no separate label, because the panel
        // shows the label itself.
        WholeRow host = new() { Content = panel };
        bool writable = property.CanWrite && property.SetMethod is { IsPublic: true };
        // Commits any pending cell edit first, so a value still being typed when OK is pressed is
        // included.
        return new Field(property, label, host, () =>
        {
            grid.CommitEdit(DataGridEditingUnit.Row, true);
            List<Shareholder> list = rows.Select(r => r.ToShareholder()).ToList();
            // With a public setter, the new list is returned for OnAccept to set. Otherwise the
            // list read from the property is cleared and refilled now, during the read, and
            // OnAccept skips the setter for it.
            if (writable)
                return (list, null);
            // A list without a setter is refilled in place.
            current.Clear();
            current.AddRange(list);
            return (current, null);
        });
    }

    /// <summary>
    /// Any ShareProblem not listed shows its enum name.
    /// </summary>
    private string ProblemText(ShareProblem problem) => problem switch
    {
        ShareProblem.NameMissing => T("Adı boş satır var.", "A row has no name."),
        ShareProblem.DenominatorInvalid => T("Paydası boş ya da sıfır satır var.", "A row has no denominator."),
        ShareProblem.NumeratorInvalid => T("Payı boş ya da sıfır satır var.", "A row has no share."),
        ShareProblem.IdNumberInvalid => T("Kimlik/vergi numarası hatalı satır var.", "A row has an invalid ID or tax number."),
        ShareProblem.IdNumberDuplicated => T("Aynı kimlik/vergi numarası birden çok satırda.", "The same ID/tax number is in more than one row."),
        ShareProblem.TooLargeToAdd => T("Paylar toplanamayacak kadar büyük.", "The shares are too large to add up."),
        ShareProblem.TotalBelowWhole => T("Paylar toplamı tamdan az.", "The shares add up to less than the whole."),
        ShareProblem.TotalAboveWhole => T("Paylar toplamı tamı aşıyor.", "The shares add up to more than the whole."),
        _ => problem.ToString()
    };

    /// <summary>
    /// Reads every field first; a value that cannot be read keeps the form open and points at it.
    /// Only then are all values written, so a refused OK changes nothing.
    /// </summary>
    private void OnAccept()
    {
        // Values are gathered first and written in a second pass; the first field that fails stops
        // the loop, shows its label with the error, and moves focus to its editor.
        var values = new List<(PropertyInfo Property, object? Value)>();
        foreach (Field field in _fields)
        {
            (object? value, string? error) = field.Read();
            if (error is not null)
            {
                MessageBox.Show(this, field.Label + ": " + error, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                field.Editor.Focus();
                return;
            }
            values.Add((field.Property, value));
        }
        foreach ((PropertyInfo property, object? value) in values)
        {
            // The same public-setter test as MakeField; it passes over the setterless shareholder
            // list, which its Read has already refilled.
            if (property.CanWrite && property.SetMethod is { IsPublic: true })
                property.SetValue(_settings, value);
        }
        // Setting DialogResult closes the modal window and makes ShowDialog in ShowFor return
        // true.
        DialogResult = true;
    }

    /// <summary>
    /// Turkish when the form language is Turkish, English for any other language.
    /// </summary>
    private string T(string tr, string en) => _language == AppLanguage.Turkish ? tr : en;

    private Button MakeButton(LocalizedText text, bool isDefault) => new()
    {
        Content = text.Get(_language),
        IsDefault = isDefault,
        MinWidth = 88,
        Margin = new Thickness(8, 0, 0, 0),
        Padding = new Thickness(12, 4, 12, 4)
    };

    /// <summary>A whole-row editor (the shareholder table) that brings its own label.</summary>
    private sealed class WholeRow : ContentControl
    {
        /// <summary>
        /// Neither a tab stop nor focusable, so keyboard focus goes straight into the table and its
        /// buttons.
        /// </summary>
        public WholeRow()
        {
            IsTabStop = false;
            Focusable = false;
        }
    }

    /// <summary>One editable shareholder line; the record itself is immutable.</summary>
    private sealed class ShareholderRow : INotifyPropertyChanged
    {
        /// <summary>
        /// Used only to word the ID check in the form's language.
        /// </summary>
        private readonly SettingsWindow _owner;
        /// <summary>
        /// Tur and KimlikNo have backing fields because their setters also announce IdText; Ad, Pay
        /// and Payda change no shown value and raise nothing.
        /// </summary>
        private PersonKind _tur;
        private string _kimlikNo;

        public ShareholderRow(Shareholder source, SettingsWindow owner)
        {
            _owner = owner;
            Ad = source.Ad;
            _tur = source.Tur;
            Pay = source.Pay;
            Payda = source.Payda;
            _kimlikNo = source.KimlikNo;
        }

        public string Ad { get; set; }

        public PersonKind Tur
        {
            get => _tur;
            set { _tur = value; Changed(nameof(IdText)); }
        }

        public long Pay { get; set; }

        public long Payda { get; set; }

        public string KimlikNo
        {
            get => _kimlikNo;
            // A null from the grid becomes an empty string, so the Trim calls in IdText and
            // ToShareholder always have a string.
            set { _kimlikNo = value ?? ""; Changed(nameof(IdText)); }
        }

        /// <summary>
        /// A blank number shows no status rather than the empty message.
        /// </summary>
        public string IdText => KimlikNo.Trim().Length == 0
            ? ""
            : _owner.IdStateText(TurkishIdNumber.Check(KimlikNo, Tur), Tur);

        /// <summary>
        /// Builds a new Shareholder with the name and ID trimmed and a null name read as empty; the
        /// share numbers pass through unchanged for ShareMath to judge.
        /// </summary>
        public Shareholder ToShareholder() => new((Ad ?? "").Trim(), Tur, Pay, Payda, KimlikNo.Trim());

        public event PropertyChangedEventHandler? PropertyChanged;

        private void Changed(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
