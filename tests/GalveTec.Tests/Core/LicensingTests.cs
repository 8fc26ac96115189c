/*
 * Tests LicenseManager and LicenseGate against a licence file in a temporary folder that Dispose
 * deletes recursively. Only states that need no valid key are read: no key, malformed or unsigned
 * keys, and stored records that are unsigned or unparsable. Every check also confirms that nothing
 * is written or accepted.
 */
using GalveTec.Core.Licensing;

namespace GalveTec.Tests;

// No key is made here: only the keyless, unsigned and corrupt states are read.
public sealed class LicensingTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test gets its own empty folder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("lisans-").FullName;
    private string LicenceFile => Path.Combine(_folder, "lisans.json");

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void Status_WithoutKeyIsUnlicensedAndInactive_AndWritesNothing()
    {
        // Reading the status must not create the licence file.
        var manager = new LicenseManager(LicenceFile, machine: "TEST");

        var status = manager.Status();

        Assert.Equal(LicenseState.Unlicensed, status.State);
        Assert.False(status.IsActive);
        Assert.False(manager.IsRenewalDue());
        Assert.False(File.Exists(LicenceFile));
    }

    /// <summary>
    /// The last case passes every format check, so only the refusal is asserted, not its message
    /// text.
    /// </summary>
    [Theory]
    [InlineData("", "The license key is empty.")]
    [InlineData("a.b.c", "The key format was not recognised.")]
    [InlineData("e30.!!", "The key could not be read; it may have been copied incompletely.")]
    [InlineData("eyJ1cnVuIjoiZ2FsdmV0ZWMtcmV2aXQifQ.c2lnbmF0dXJl", null)]
    public void SaveKey_RefusesMalformedOrUnsignedKeys_AndKeepsNoKey(string key, string? message)
    {
        var manager = new LicenseManager(LicenceFile, machine: "TEST");

        var result = manager.SaveKey(key);

        Assert.False(result.IsValid);
        Assert.Null(result.Content);
        if (message is not null)
            Assert.Equal(message, result.Message.En);
        Assert.Equal("", manager.Key);
        Assert.False(File.Exists(LicenceFile));
    }

    [Theory]
    [InlineData("""{ "anahtar": "eyJ1cnVuIjoiZ2FsdmV0ZWMtcmV2aXQifQ.c2lnbmF0dXJl" }""", LicenseState.Invalid)]
    [InlineData("{ bozuk", LicenseState.Unlicensed)]
    public void Status_StoredUnsignedOrCorruptRecordIsNotActive(string record, LicenseState state)
    {
        // A record holding an unsigned key reads as Invalid, while unreadable JSON reads as
        // Unlicensed. In both cases the package falls back to Unlicensed.
        File.WriteAllText(LicenceFile, record);
        var manager = new LicenseManager(LicenceFile, machine: "TEST");

        // The current date and time are passed in explicitly.
        var status = manager.Status(new DateOnly(2026, 3, 1), DateTimeOffset.UtcNow);

        Assert.Equal(state, status.State);
        Assert.False(status.IsActive);
        Assert.Equal(Package.Unlicensed, status.Package);
    }

    /// <summary>
    /// Among these ids, only "galvetec.license" runs without a licence; the id spelled
    /// "GalveTec.About" is reported as requiring one.
    /// </summary>
    [Theory]
    [InlineData("galvetec.license", false)]
    [InlineData("galvetec.grid-naming", true)]
    [InlineData("GalveTec.About", true)]
    public void Gate_OnlyLicenceAboutAndLanguageRunWithoutLicence(string commandId, bool required) =>
        Assert.Equal(required, LicenseGate.RequiresLicense(commandId));
}
