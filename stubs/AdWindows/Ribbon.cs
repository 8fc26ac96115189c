// Stand-in for Autodesk.Windows (AdWindows.dll, the ribbon library inside Revit): plain in-memory objects, not Autodesk.Windows.
//
// Every ribbon object raises PropertyChanged when one of its properties changes, and every collection is an
// ObservableCollection, so code that hooks the ribbon (translation, logo patch) sees changes as it would in Revit.
// A panel added to a tab's Panels gets that tab as its Tab; setting RibbonControl.ActiveTab moves IsActive.
// Nothing here draws: ComponentManager.Ribbon and the other static entry points are null until a host sets them
// (in Revit the host builds them at start-up), and the menu/tool-tip events are only raised by such a host.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace Autodesk.Windows;

public static class ComponentManager
{
    public static RibbonControl? Ribbon { get; set; }
    public static ApplicationMenu? ApplicationMenu { get; set; }
    public static QuickAccessToolBarSource? QuickAccessToolBar { get; set; }
    public static RibbonItem? HelpButton { get; set; }

#pragma warning disable CS0067 // raised by the hosting UI, which this stand-in does not have
    public static event EventHandler? ToolTipOpened;
#pragma warning restore CS0067
}

// Shorthand base of this stand-in: an object that raises PropertyChanged for its own properties.
public abstract class RibbonObject : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void Set<T>(ref T field, T value, [CallerMemberName] string property = "")
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return;
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }
}

public class RibbonControl : System.Windows.Controls.Control
{
    RibbonTab? _activeTab;

    public RibbonTabCollection Tabs { get; } = new();

    public RibbonTab? ActiveTab
    {
        get => _activeTab;
        set
        {
            if (ReferenceEquals(_activeTab, value))
                return;
            var previous = _activeTab;
            _activeTab = value;
            if (previous != null)
                previous.IsActive = false;
            if (value != null)
                value.IsActive = true;
        }
    }
}

public class RibbonTabCollection : ObservableCollection<RibbonTab> { }
public class RibbonPanelCollection : ObservableCollection<RibbonPanel> { }
public class RibbonItemCollection : ObservableCollection<RibbonItem> { }

public class RibbonTab : RibbonObject
{
    string _id = "";
    string? _title;
    bool _isActive;

    public RibbonTab()
    {
        Panels.CollectionChanged += (_, e) =>
        {
            foreach (var panel in e.OldItems?.OfType<RibbonPanel>() ?? [])
                panel.Tab = null;
            foreach (var panel in e.NewItems?.OfType<RibbonPanel>() ?? [])
                panel.Tab = this;
        };
    }

    public string Id { get => _id; set => Set(ref _id, value); }
    public string? Title { get => _title; set => Set(ref _title, value); }
    public bool IsActive { get => _isActive; set => Set(ref _isActive, value); }
    public RibbonPanelCollection Panels { get; } = new();
}

public class RibbonPanel : RibbonObject
{
    RibbonPanelSource? _source;
    RibbonTab? _tab;

    // Oblivious to nullability, like the library it stands in for: a panel built by the host always has a source.
#nullable disable
    public RibbonPanelSource Source { get => _source; set => Set(ref _source, value); }
#nullable restore
    public RibbonTab? Tab { get => _tab; internal set => Set(ref _tab, value); }
}

public class RibbonPanelSource : RibbonObject
{
    string _id = "";
    string? _title;

    public string Id { get => _id; set => Set(ref _id, value); }
    public string? Title { get => _title; set => Set(ref _title, value); }
    public RibbonItemCollection Items { get; } = new();
}

public class RibbonItem : RibbonObject
{
    string _id = "";
    string? _text;
    object? _toolTip;

    public string Id { get => _id; set => Set(ref _id, value); }
    public string? Text { get => _text; set => Set(ref _text, value); }
    public object? ToolTip { get => _toolTip; set => Set(ref _toolTip, value); }
}

public class RibbonButton : RibbonItem
{
    ImageSource? _largeImage;
    bool _showText = true;

    public ImageSource? LargeImage { get => _largeImage; set => Set(ref _largeImage, value); }
    public bool ShowText { get => _showText; set => Set(ref _showText, value); }
}

public class RibbonListButton : RibbonButton
{
    public RibbonItemCollection Items { get; } = new();
}

public class RibbonSplitButton : RibbonListButton { }

public class RibbonMenuItem : RibbonButton
{
    public RibbonItemCollection Items { get; } = new();
}

public class RibbonRowPanel : RibbonItem
{
    public RibbonItemCollection Items { get; } = new();
}

public class RibbonToolTip : RibbonObject
{
    string? _title;
    object? _content;

    public string? Title { get => _title; set => Set(ref _title, value); }
    public object? Content { get => _content; set => Set(ref _content, value); }
}

public class ApplicationMenu : RibbonObject
{
    MenuContent? _menuContent;

    public MenuContent? MenuContent { get => _menuContent; set => Set(ref _menuContent, value); }
    public RibbonItem? OptionsButton { get; set; }
    public RibbonItem? ExitButton { get; set; }
    public RibbonItem? RecentDocumentsButton { get; set; }
    public RibbonItem? OpenDocumentsButton { get; set; }

#pragma warning disable CS0067 // raised by the hosting UI, which this stand-in does not have
    public event EventHandler? Opening;
    public event EventHandler? SubMenuOpening;
#pragma warning restore CS0067
}

public class MenuContent : RibbonObject
{
    public RibbonItemCollection Items { get; } = new();
}

public class QuickAccessToolBarSource : RibbonObject
{
    public RibbonItemCollection Items { get; } = new();
}
