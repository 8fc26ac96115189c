/*
 * Runs the sheet layout command. The callback captures the view order offered from the saved
 * state, then replaces it. The test checks that the new order is stored in the project and
 * survives a reload.
 */
using GalveTec.Core.RollSheet;
using GalveTec.Revit.Adapter.Commands;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Tests.Commands;

[Collection(RuntimeCollection.Name)]
public sealed class RollLayoutCommandTests
{
    [Fact]
    public void OffersTheViews_WithTheSavedOrderStillValid_AndStoresTheNewOrderInTheProject()
    {
        var revit = CommandHarness.Open("RollLayout");
        List<string>? offered = null;

        var run = revit.Run<RollLayoutSettings>(new RollLayoutCommand(), s =>
        {
            offered = [.. s.Selected];
            s.Selected = ["503", "501"];
        });

        // The saved order 502, 501 is still offered because both views still exist.
        Assert.Equal(["502", "501"], offered);
        // Available is sorted before comparing, since its order is not fixed.
        Assert.Equal(["501", "502", "503"], ((RollLayoutSettings)run.Settings).Available.Select(v => v.Key).Order());
        Assert.Equal("Sheet Layout saved: 2 view(s). Auto Sheet uses this order.", run.Result.Message.En);
        Assert.Equal(["503", "501"], RollLayoutStorage.Load(revit.Reload()));
    }
}
