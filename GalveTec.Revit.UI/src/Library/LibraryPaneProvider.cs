using Autodesk.Revit.UI;

namespace GalveTec.Revit.UI.Library;

// Hands the panel control to Revit's dockable-pane host, docked on the left initially.
public sealed class LibraryPaneProvider : IDockablePaneProvider
{
    private readonly LibraryPanel panel;

    public LibraryPaneProvider(LibraryPanel panel) => this.panel = panel;

    public void SetupDockablePane(DockablePaneProviderData data)
    {
        // Revit takes the same panel instance, so events wired on it before registration stay in
        // effect.
        data.FrameworkElement = panel;
        data.InitialState = new DockablePaneState { DockPosition = DockPosition.Left };
    }
}
