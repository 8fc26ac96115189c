/*
 * Covers the properties panel. The command shows a registered dockable pane that was hidden. Given
 * two selected walls and the Turkish parameter dictionary, the snapshot reader builds a title with
 * the count and grouped rows with translated names.
 */
using Autodesk.Revit.UI;
using GalveTec.Contracts.Localization;
using GalveTec.Core.ElementProperties;
using GalveTec.Revit.Adapter.Commands;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Tests.Commands;

public sealed class PropertiesPanelCommandTests
{
    /// <summary>
    /// Registering a dockable pane requires a provider; this one sets nothing up.
    /// </summary>
    private sealed class EmptyPane : IDockablePaneProvider
    {
        public void SetupDockablePane(DockablePaneProviderData data) { }
    }

    [Fact]
    public void ShowsTheRegisteredPropertiesPane()
    {
        var revit = CommandHarness.Open("Empty");
        revit.UiApplication.RegisterDockablePane(GalveTecPanes.Properties, "Özellikler", new EmptyPane());
        // The pane is hidden first, so IsShown afterwards proves the command opened it.
        revit.UiApplication.GetDockablePane(GalveTecPanes.Properties).Hide();

        var run = revit.Run(new PropertiesPanelCommand());

        Assert.True(run.Result.Success);
        Assert.True(revit.UiApplication.GetDockablePane(GalveTecPanes.Properties).IsShown());
    }

    [Fact]
    public void TwoSelectedWalls_ReadWithTheShippedDictionary_ShowTurkishGroupAndParameterNames()
    {
        var revit = CommandHarness.Open("RoomFinish", AppLanguage.Turkish);
        // Both selected elements are walls, which gives the "(2)" in the title.
        revit.Select(101, 102);
        var dictionary = ParameterDictionary.Load(Path.Combine(AppContext.BaseDirectory, "Localization", "parameters.tr.json"));

        var snapshot = PropertySnapshotReader.Read(revit.UiApplication.ActiveUIDocument!, dictionary, AppLanguage.Turkish);

        Assert.Equal("Duvarlar (2)", snapshot.Title);
        Assert.Equal(["Sınırlar", "Boyutlar", "Kimlik Bilgileri"], snapshot.Groups.Select(g => g.Title));
        Assert.Equal(["Taban Sınırı|Zemin", "Üst Sınır|<Yok>", "Bağlantısız Yükseklik|3048", "Taban Kaçıklığı|0", "Üst Kaçıklık|0"],
            snapshot.Groups[0].Rows.Select(r => $"{r.Name}|{r.Value}"));
        // The second group is checked by parameter name only.
        Assert.Equal(["Uzunluk", "Alan"], snapshot.Groups[1].Rows.Select(r => r.Name));
    }
}
