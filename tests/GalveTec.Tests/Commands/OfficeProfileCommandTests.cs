/*
 * Checks the office profile command, which saves office details for covers and title blocks and
 * reports gaps without changing the model. The logo path points into the harness's own folder,
 * where nothing creates logo.png, so the missing-logo warning always appears.
 */
using GalveTec.Core.OfficeProfile;
using GalveTec.Revit.Adapter.Commands;

namespace GalveTec.Tests.Commands;

public sealed class OfficeProfileCommandTests
{
    [Fact]
    public void ValidatesTheProfile_WarningOfMissingLogoAndPermitFields_WithoutTouchingTheModel()
    {
        var revit = CommandHarness.Open("Empty");
        var logo = Path.Combine(revit.Folder, "logo.png");

        var run = revit.Run<OfficeProfileSettings>(new OfficeProfileCommand(), s =>
        {
            s.OfficeName = "Örnek Mimarlık";
            s.AuthorName = "Ayşe Yılmaz";
            s.LogoPath = logo;
        });

        // This command has no preview, so Preview returns null.
        Assert.Null(run.Preview);
        Assert.True(run.Result.Success);
        // Three fields were set, matching "3 field(s) filled", while both registration numbers
        // needed on the permit cover stay empty and are named.
        Assert.Equal("Office profile saved (3 field(s) filled). Covers and title blocks will use it from now on.\n\n" +
            "Logo file not found: " + logo + "\n" +
            "These fields required on the permit cover are empty: chamber registration no, bureau registration no",
            run.Result.Message.En);
        Assert.False(revit.Document.IsModified);
    }

    [Fact]
    public void EmptyProfile_Fails()
    {
        // Default settings leave every field blank, which the command refuses.
        var run = CommandHarness.Open("Empty").Run(new OfficeProfileCommand());

        Assert.False(run.Result.Success);
        Assert.StartsWith("The office profile is empty.", run.Result.Message.En);
    }
}
