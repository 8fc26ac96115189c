using GalveTec.Revit.Adapter.Commands;
using GalveTec.Revit.Adapter.Framework;

namespace GalveTec.Tests.Commands;

// The job itself (LicenseService.ShowWindow) ends in the WPF licence window; only the missing-service branch runs here.
[Collection(RuntimeCollection.Name)]
public sealed class LicenseCommandTests
{
    [Fact]
    public void NoLicenceService_FailsWithMessage()
    {
        GalveTecRuntime.License = null;

        var run = CommandHarness.Open("Empty").Run(new LicenseCommand());

        Assert.False(run.Result.Success || run.Result.IsCancelled);
        Assert.StartsWith("The license service could not start in this session", run.Result.Message.En);
    }
}
