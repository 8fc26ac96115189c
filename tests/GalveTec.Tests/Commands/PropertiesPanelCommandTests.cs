using Autodesk.Revit.UI;
using GalveTec.Revit.Adapter.Commands;
using GalveTec.Revit.Adapter.Framework;

namespace GalveTec.Tests.Commands;

public sealed class PropertiesPanelCommandTests
{
    private sealed class EmptyPane : IDockablePaneProvider
    {
        public void SetupDockablePane(DockablePaneProviderData data) { }
    }

    [Fact]
    public void ShowsTheRegisteredPropertiesPane()
    {
        var revit = CommandHarness.Open("Empty");
        revit.UiApplication.RegisterDockablePane(GalveTecPanes.Properties, "Özellikler", new EmptyPane());
        revit.UiApplication.GetDockablePane(GalveTecPanes.Properties).Hide();

        var run = revit.Run(new PropertiesPanelCommand());

        Assert.True(run.Result.Success);
        Assert.True(revit.UiApplication.GetDockablePane(GalveTecPanes.Properties).IsShown());
    }
}
