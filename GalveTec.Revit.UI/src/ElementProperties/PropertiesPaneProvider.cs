/*
 * Registers the properties panel as a Revit dockable pane that opens tabbed behind the built-in
 * Properties palette.
 */
using Autodesk.Revit.UI;
using System.Windows;

namespace GalveTec.Revit.UI.ElementProperties;

/// <summary>Paleti Revit'in Özellikler sekmesinin arkasına sekme olarak iliştirir.</summary>
public sealed class PropertiesPaneProvider(PropertiesPanel panel) : IDockablePaneProvider
{
    public void SetupDockablePane(DockablePaneProviderData data)
    {
        // Revit hosts this same panel instance; the provider creates no UI of its own.
        data.FrameworkElement = panel;
        data.InitialState = new DockablePaneState
        {
            DockPosition = DockPosition.Tabbed,
            TabBehind = DockablePanes.BuiltInDockablePanes.PropertiesPalette
        };
    }
}
