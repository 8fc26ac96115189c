// Stand-in for the Revit API (Autodesk.Revit.UI UIApplication, UIDocument, ExternalCommandData, Result,
// IExternalCommand, IExternalApplication): plain in-memory model, not Revit.
//
// A UIApplication is one Revit session without a screen. Build it from an ApplicationServices.Application and the
// open Document that becomes the active UI document (none: the start screen), then hand it on:
//     var uiApp = new UIApplication(application, document);
//     addin.OnStartup(new UIControlledApplication(uiApp));
//     command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
// The session holds the ribbon data, the registered dockable panes and the UI events, and the events fire:
//   Selection.SetElementIds -> SelectionChanged;  UIDocument.ActiveView set -> ViewActivated;
//   DockablePane.Show/Hide -> DockableFrameVisibilityChanged;  RaiseIdling() -> Idling (a host calls it where
//   Revit would go idle);  RaiseApplicationInitialized() -> ControlledApplication.ApplicationInitialized (a host
//   calls it after the add-ins' OnStartup). The UIApplication is the sender (Idling handlers rely on that).
// The UIApplication built last is the process's current session, as Revit has one per process:
// ExternalEvent.Raise and DockablePane.PaneExists use it. MainWindowHandle is IntPtr.Zero: there is no window.
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using UISelection = Autodesk.Revit.UI.Selection.Selection;

namespace Autodesk.Revit.UI;

public class UIApplication
{
    static UIApplication? _current;

    readonly UIDocument? _activeUIDocument;
    readonly Dictionary<string, List<RibbonPanel>> _tabs = new(StringComparer.Ordinal);
    readonly Dictionary<DockablePaneId, RegisteredPane> _panes = [];
    ControlledApplication? _controlledApplication;

    public UIApplication(Application application, Document? document = null)
    {
        Application = application ?? throw new ArgumentNullException(nameof(application));
        if (document != null)
            _activeUIDocument = new UIDocument(this, document);
        _panes[DockablePanes.BuiltInDockablePanes.PropertiesPalette] = new RegisteredPane("Properties", new DockablePaneProviderData());
        Volatile.Write(ref _current, this);
    }

    internal static UIApplication? Current => Volatile.Read(ref _current);

    public Application Application { get; }

    // A closed document is no longer active.
    public UIDocument? ActiveUIDocument => _activeUIDocument is { Document.IsValidObject: true } ? _activeUIDocument : null;

    public IntPtr MainWindowHandle => IntPtr.Zero;

    internal ControlledApplication ControlledApplication => _controlledApplication ??= new ControlledApplication(Application);

    public event EventHandler<IdlingEventArgs>? Idling;
    public event EventHandler<ViewActivatedEventArgs>? ViewActivated;
    public event EventHandler<SelectionChangedEventArgs>? SelectionChanged;
    public event EventHandler<DockableFrameVisibilityChangedEventArgs>? DockableFrameVisibilityChanged;

    public void RaiseIdling() => Idling?.Invoke(this, new IdlingEventArgs());

    public void RaiseApplicationInitialized() => ControlledApplication.OnApplicationInitialized();

    internal void OnSelectionChanged(Document document, IEnumerable<ElementId> ids) =>
        SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(document, ids.ToHashSet()));

    internal void OnViewActivated(Document document, View? previous, View current) =>
        ViewActivated?.Invoke(this, new ViewActivatedEventArgs(document, previous, current));

    // Ribbon: tabs and panels by name, as Revit's API sees them (the drawn ribbon is Autodesk.Windows).
    public void CreateRibbonTab(string tabName)
    {
        if (string.IsNullOrWhiteSpace(tabName))
            throw new Exceptions.ArgumentException("The tab name is empty.");
        if (_tabs.ContainsKey(tabName))
            throw new Exceptions.ArgumentException($"A tab named \"{tabName}\" already exists.");
        if (_tabs.Count >= 20)
            throw new Exceptions.InvalidOperationException("The maximum number of custom tabs (20) has been reached.");
        _tabs[tabName] = [];
    }

    public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
    {
        var panels = Tab(tabName);
        if (string.IsNullOrWhiteSpace(panelName))
            throw new Exceptions.ArgumentException("The panel name is empty.");
        if (panels.Any(p => p.Name == panelName))
            throw new Exceptions.ArgumentException($"The tab \"{tabName}\" already has a panel named \"{panelName}\".");
        var panel = new RibbonPanel(panelName);
        panels.Add(panel);
        return panel;
    }

    public List<RibbonPanel> GetRibbonPanels(string tabName) => [.. Tab(tabName)];

    List<RibbonPanel> Tab(string tabName) =>
        _tabs.TryGetValue(tabName ?? "", out var panels)
            ? panels
            : throw new Exceptions.ArgumentException($"There is no tab named \"{tabName}\".");

    // Dockable panes: the provider is asked for its content at registration; a pane starts shown.
    public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
    {
        ArgumentNullException.ThrowIfNull(id);
        ArgumentNullException.ThrowIfNull(provider);
        if (_panes.ContainsKey(id))
            throw new Exceptions.ArgumentException($"The dockable pane {id.Guid} is already registered.");
        var data = new DockablePaneProviderData();
        provider.SetupDockablePane(data);
        _panes[id] = new RegisteredPane(title, data);
    }

    public DockablePane GetDockablePane(DockablePaneId id) =>
        HasPane(id)
            ? new DockablePane(this, id)
            : throw new Exceptions.InvalidOperationException("The requested dockable pane has not been registered.");

    internal bool HasPane(DockablePaneId id) => _panes.ContainsKey(id);

    internal RegisteredPane Pane(DockablePaneId id) => _panes[id];

    internal void SetPaneShown(DockablePaneId id, bool shown)
    {
        var pane = _panes[id];
        if (pane.Shown == shown)
            return;
        pane.Shown = shown;
        DockableFrameVisibilityChanged?.Invoke(this, new DockableFrameVisibilityChangedEventArgs(id, shown));
    }
}

public class UIDocument
{
    readonly List<ElementType> _placementRequests = [];

    internal UIDocument(UIApplication application, Document document)
    {
        Application = application;
        Document = document;
        Selection = new UISelection(this);
    }

    public UIApplication Application { get; }
    public Document Document { get; }
    public UISelection Selection { get; }

    // Setting it activates the view (raises ViewActivated); as in Revit, not while a transaction is open.
    public View? ActiveView
    {
        get => Document.ActiveView;
        set
        {
            ArgumentNullException.ThrowIfNull(value);
            if (!ReferenceEquals(Document.GetElement(value.Id), value))
                throw new Exceptions.ArgumentException("The view is not an element of this document.");
            if (value.IsTemplate)
                throw new Exceptions.ArgumentException("A view template cannot be the active view.");
            if (Document.IsModifiable)
                throw new Exceptions.InvalidOperationException("The active view cannot be changed while a transaction is open.");
            var previous = Document.ActiveView;
            if (ReferenceEquals(previous, value))
                return;
            Document.ActiveViewId = value.Id;
            Application.OnViewActivated(Document, previous, value);
        }
    }

    // Revit starts its placement mode and the user clicks; here the request is only recorded (PlacementRequests).
    public void PostRequestForElementTypePlacement(ElementType elementType)
    {
        ArgumentNullException.ThrowIfNull(elementType);
        if (!ReferenceEquals(Document.GetElement(elementType.Id), elementType))
            throw new Exceptions.ArgumentException("The element type is not an element of this document.");
        _placementRequests.Add(elementType);
    }

    public IReadOnlyList<ElementType> PlacementRequests => _placementRequests;
}

public class ExternalCommandData
{
    public ExternalCommandData(UIApplication application) { Application = application; }

    public UIApplication Application { get; }
}

public enum Result
{
    Failed = -1,
    Succeeded = 0,
    Cancelled = 1,
}

public interface IExternalCommand
{
    Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
}

public interface IExternalApplication
{
    Result OnStartup(UIControlledApplication application);
    Result OnShutdown(UIControlledApplication application);
}
