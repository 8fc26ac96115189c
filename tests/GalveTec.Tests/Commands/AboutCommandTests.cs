/*
 * Runs the about command with no model open and checks that it succeeds without a preview and
 * reports a three-part version, the host's version and a build time.
 */
using GalveTec.Revit.Adapter.Commands;

namespace GalveTec.Tests.Commands;

public sealed class AboutCommandTests
{
    [Fact]
    public void RunsWithoutDocument_AndReportsVersionAndHost()
    {
        var revit = CommandHarness.Open(null);

        var run = revit.Run(new AboutCommand());

        Assert.True(run.Result.Success);
        Assert.Null(run.Preview);
        Assert.Matches(@"^GalveTec for Revit — version \d+\.\d+\.\d+ \(Revit 2025 \(2025\.4\), \.NET ", run.Result.Message.En);
        Assert.Contains("Built at: ", run.Result.Message.En);
    }
}
