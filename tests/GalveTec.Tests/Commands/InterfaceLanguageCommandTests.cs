/*
 * Checks the interface language command without a licence. Turning the translated interface off
 * succeeds, with a message that depends on the language Revit runs in, while turning it on fails.
 */
using Autodesk.Revit.ApplicationServices;
using GalveTec.Core.Interface;
using GalveTec.Revit.Adapter.Commands;
using GalveTec.Revit.Adapter.Framework;

namespace GalveTec.Tests.Commands;

// Turning Turkish on needs an active licence (LicenseService): not run here, the gate stays in force.
[Collection(RuntimeCollection.Name)]
public sealed class InterfaceLanguageCommandTests
{
    [Theory]
    [InlineData(LanguageType.English_USA, "The Revit interface is already in its original language (English).")]
    [InlineData(LanguageType.Dutch, "Preference saved. The whole interface returns to its original language (English) when you restart Revit.")]
    public void TurningTurkishOff_NeedsNoLicence_AndSaysWhetherRevitMustRestart(LanguageType running, string expected)
    {
        // License is a process-wide slot, which is why the class runs in the serial runtime
        // collection; null means no licence is held.
        GalveTecRuntime.License = null;
        var revit = CommandHarness.Open(null);
        // With Revit running in English nothing needs a restart, while in Dutch the preference
        // only takes effect after one.
        revit.Application.Language = running;

        var run = revit.Run<InterfaceSettings>(new InterfaceLanguageCommand(), s => s.TranslateRevitInterface = false);

        Assert.True(run.Result.Success);
        Assert.StartsWith(expected, run.Result.Message.En);
    }

    [Fact]
    public void TurningTurkishOn_WithoutLicence_Fails()
    {
        GalveTecRuntime.License = null;

        // With no edit, the settings keep their default, which asks for the Turkish interface.
        var run = CommandHarness.Open(null).Run(new InterfaceLanguageCommand());

        Assert.False(run.Result.Success);
        Assert.StartsWith("The Turkish interface requires a license.", run.Result.Message.En);
    }
}
