// Stand-in for the Revit API (Autodesk.Revit.UI ribbon data and items, UIThemeManager, RevitCommandId,
// PostableCommand): plain in-memory model, not Revit.
//
// Panels are made by UIApplication/UIControlledApplication.CreateRibbonPanel and keep what is added to them
// (GetItems), so a host can list the ribbon and run a PushButton's ClassName. Item names are unique in a panel
// (Revit throws ArgumentException on a repeat). Images are WPF ImageSources in Revit; this assembly has no WPF, so
// they are plain objects. Nothing is drawn; the drawn ribbon is Autodesk.Windows (stubs/AdWindows).
namespace Autodesk.Revit.UI;

public abstract class RibbonItemData
{
    protected RibbonItemData(string name) { Name = name; }

    public string Name { get; }
    public string ToolTip { get; set; } = "";
}

public abstract class ButtonData : RibbonItemData
{
    protected ButtonData(string name, string text) : base(name) { Text = text; }

    public string Text { get; set; }
    public object? Image { get; set; }
    public object? LargeImage { get; set; }
}

public class PushButtonData : ButtonData
{
    public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
    {
        AssemblyName = assemblyName;
        ClassName = className;
    }

    public string AssemblyName { get; }
    public string ClassName { get; }
}

public class PulldownButtonData : ButtonData
{
    public PulldownButtonData(string name, string text) : base(name, text) { }
}

public class SplitButtonData : PulldownButtonData
{
    public SplitButtonData(string name, string text) : base(name, text) { }
}

public class RibbonPanel
{
    readonly List<RibbonItem> _items = [];
    readonly HashSet<string> _names = new(StringComparer.Ordinal);

    internal RibbonPanel(string name) { Name = name; }

    public string Name { get; }

    public IList<RibbonItem> GetItems() => [.. _items];

    public RibbonItem AddItem(RibbonItemData itemData)
    {
        var item = Create(itemData);
        _items.Add(item);
        return item;
    }

    public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2) => AddStacked(item1, item2);

    public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2, RibbonItemData item3) =>
        AddStacked(item1, item2, item3);

    IList<RibbonItem> AddStacked(params RibbonItemData[] data)
    {
        var items = data.Select(Create).ToList();
        _items.AddRange(items);
        return items;
    }

    RibbonItem Create(RibbonItemData data)
    {
        ArgumentNullException.ThrowIfNull(data);
        return data switch
        {
            PushButtonData push => new PushButton(Claim(push)),
            SplitButtonData split => new SplitButton(this, Claim(split)),
            PulldownButtonData pulldown => new PulldownButton(this, Claim(pulldown)),
            _ => throw new Exceptions.ArgumentException("This kind of item cannot be added to a panel."),
        };
    }

    internal T Claim<T>(T data) where T : RibbonItemData
    {
        if (string.IsNullOrWhiteSpace(data.Name))
            throw new Exceptions.ArgumentException("The item name is empty.");
        if (!_names.Add(data.Name))
            throw new Exceptions.ArgumentException($"The panel \"{Name}\" already has an item named \"{data.Name}\".");
        return data;
    }
}

public class RibbonItem
{
    internal RibbonItem(ButtonData data)
    {
        Name = data.Name;
        ItemText = data.Text;
    }

    public string Name { get; }
    public string ItemText { get; set; }
}

public class PushButton : RibbonItem
{
    internal PushButton(PushButtonData data) : base(data)
    {
        AssemblyName = data.AssemblyName;
        ClassName = data.ClassName;
    }

    public string AssemblyName { get; }
    public string ClassName { get; }
}

public class PulldownButton : RibbonItem
{
    readonly RibbonPanel _panel;
    readonly List<PushButton> _items = [];

    internal PulldownButton(RibbonPanel panel, PulldownButtonData data) : base(data) { _panel = panel; }

    public PushButton AddPushButton(PushButtonData buttonData)
    {
        ArgumentNullException.ThrowIfNull(buttonData);
        var button = new PushButton(_panel.Claim(buttonData));
        _items.Add(button);
        return button;
    }

    public IList<PushButton> GetItems() => [.. _items];
}

public class SplitButton : PulldownButton
{
    internal SplitButton(RibbonPanel panel, SplitButtonData data) : base(panel, data) { }

    public bool IsSynchronizedWithCurrentItem { get; set; } = true;
}

public enum UITheme
{
    Light,
    Dark,
}

public static class UIThemeManager
{
    public static UITheme CurrentTheme { get; set; } = UITheme.Light;
}

// Only a few of Revit's postable commands; their ids here are "ID_" + the upper-cased member name.
public enum PostableCommand
{
    Wall = 1,
    Door,
    Window,
    Room,
    AlignedDimension,
    Text,
    Sheet,
    ProjectInformation,
}

public class RevitCommandId
{
    RevitCommandId(string name) { Name = name; }

    public string Name { get; }

    public static RevitCommandId? LookupPostableCommandId(PostableCommand postableCommand) =>
        Enum.IsDefined(postableCommand) ? new RevitCommandId("ID_" + postableCommand.ToString().ToUpperInvariant()) : null;
}
