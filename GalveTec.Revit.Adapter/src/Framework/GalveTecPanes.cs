using Autodesk.Revit.UI;

namespace GalveTec.Revit.Adapter.Framework;

/// <summary>
/// IDs of the two GalveTec dockable panes.
/// </summary>
public static class GalveTecPanes
{
    /// <summary>
    /// These GUIDs must stay unchanged so that Revit registers and restores the same panes across
    /// sessions.
    /// </summary>
    public static DockablePaneId Library { get; } =
        new(new Guid("c7f4a1d8-3b62-4e05-9a17-2d8f6b41c093"));

    public static DockablePaneId Properties { get; } =
        new(new Guid("4e2b9c71-8d05-4f3a-b6e8-19c7a0d25f64"));
}
