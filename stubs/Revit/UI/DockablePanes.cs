// Stand-in for the Revit API (Autodesk.Revit.UI DockablePane, DockablePaneId, DockablePaneState, DockPosition,
// DockablePaneProviderData, IDockablePaneProvider, DockablePanes.BuiltInDockablePanes): plain in-memory model, not Revit.
//
// Panes are registered per session (UIApplication.RegisterDockablePane); the provider fills its
// DockablePaneProviderData at registration. A registered pane starts shown; Show/Hide change that and raise
// DockableFrameVisibilityChanged. The built-in Properties palette is there in every session. The pane content is a
// WPF FrameworkElement in Revit; this assembly has no WPF, so it is a plain object here and is never drawn.
namespace Autodesk.Revit.UI;

public class DockablePaneId : IEquatable<DockablePaneId>
{
    public DockablePaneId(Guid value) { Guid = value; }

    public Guid Guid { get; }

    public bool Equals(DockablePaneId? other) => other is not null && other.Guid == Guid;
    public override bool Equals(object? obj) => obj is DockablePaneId other && Equals(other);
    public override int GetHashCode() => Guid.GetHashCode();
}

public enum DockPosition
{
    Top,
    Left,
    Right,
    Bottom,
    Floating,
    Tabbed,
}

public class DockablePaneState
{
    public DockPosition DockPosition { get; set; } = DockPosition.Floating;
    public DockablePaneId? TabBehind { get; set; }
}

public class DockablePaneProviderData
{
    public object? FrameworkElement { get; set; }
    public DockablePaneState InitialState { get; set; } = new();
}

public interface IDockablePaneProvider
{
    void SetupDockablePane(DockablePaneProviderData data);
}

public class DockablePanes
{
    public static class BuiltInDockablePanes
    {
        public static DockablePaneId PropertiesPalette { get; } = new(new Guid("b6c8d3e2-5a41-4f07-9c2d-0e7f1a3b5c90"));
    }
}

public class DockablePane
{
    readonly UIApplication _application;

    internal DockablePane(UIApplication application, DockablePaneId id)
    {
        _application = application;
        Id = id;
    }

    public DockablePaneId Id { get; }

    public static bool PaneExists(DockablePaneId id) => UIApplication.Current?.HasPane(id) == true;

    public string GetTitle() => _application.Pane(Id).Title;
    public bool IsShown() => _application.Pane(Id).Shown;
    public void Show() => _application.SetPaneShown(Id, true);
    public void Hide() => _application.SetPaneShown(Id, false);
}

internal sealed class RegisteredPane(string title, DockablePaneProviderData data)
{
    public string Title { get; } = title;
    public DockablePaneProviderData Data { get; } = data;
    public bool Shown { get; set; } = true;
}
