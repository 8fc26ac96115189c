/*
 * Checks that the library panel command shows its dockable pane without an open document, and that
 * it fails with a message when the pane was never registered.
 */
using Autodesk.Revit.UI;
using GalveTec.Revit.Adapter.Commands;
using GalveTec.Revit.Adapter.Framework;

namespace GalveTec.Tests.Commands;

public sealed class LibraryPanelCommandTests
{
    /// <summary>
    /// This provider configures nothing, because registration alone is what the command looks up.
    /// </summary>
    private sealed class EmptyPane : IDockablePaneProvider
    {
        public void SetupDockablePane(DockablePaneProviderData data) { }
    }

    [Fact]
    public void ShowsTheRegisteredLibraryPane_WithoutDocument()
    {
        var revit = CommandHarness.Open(null);
        revit.UiApplication.RegisterDockablePane(GalveTecPanes.Library, "Kütüphane", new EmptyPane());
        // Hiding the pane first means the IsShown check proves that the command showed it.
        revit.UiApplication.GetDockablePane(GalveTecPanes.Library).Hide();

        var run = revit.Run(new LibraryPanelCommand());

        Assert.True(run.Result.Success);
        Assert.True(revit.UiApplication.GetDockablePane(GalveTecPanes.Library).IsShown());
    }

    [Fact]
    public void PaneNotRegistered_Fails()
    {
        // Nothing is registered on this fresh harness, so the command has no pane to open.
        var run = CommandHarness.Open(null).Run(new LibraryPanelCommand());

        Assert.False(run.Result.Success);
        Assert.Equal("The library panel could not be opened. Try restarting Revit.", run.Result.Message.En);
    }
}
