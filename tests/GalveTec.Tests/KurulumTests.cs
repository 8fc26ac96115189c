/*
 * Checks three Ortam helpers inside a fresh temporary root: quoting of command-line arguments,
 * finding user profiles under a faked HOME, and recursive folder copying. Dispose deletes the root
 * recursively after each test.
 */
using GalveTec.Kurulum;

namespace GalveTec.Tests;

// HOME (the user profile here) is process-wide, so this class runs apart from the others.
[CollectionDefinition(nameof(KurulumTests), DisableParallelization = true)]
public sealed class KurulumTestleriKoleksiyonu;

[Collection(nameof(KurulumTests))]
public sealed class KurulumTests : IDisposable
{
    private readonly string _kok = Directory.CreateTempSubdirectory("kurulum-").FullName;

    public void Dispose() => Directory.Delete(_kok, true);

    /// <summary>
    /// A plain argument stays bare and an empty one becomes two quotes. A space forces quoting, an
    /// inner quote gets a backslash, and a trailing backslash is doubled so it cannot escape the
    /// closing quote.
    /// </summary>
    [Theory]
    [InlineData("--sessiz", "--sessiz")]
    [InlineData("", "\"\"")]
    [InlineData("C:\\Program Files\\Revit", "\"C:\\Program Files\\Revit\"")]
    [InlineData("a\"b", "\"a\\\"b\"")]
    [InlineData("C:\\dir x\\", "\"C:\\dir x\\\\\"")]
    public void KomutSatiriArgumani_QuotesOnlyWhatNeedsIt(string arguman, string beklenen) =>
        Assert.Equal(beklenen, Ortam.KomutSatiriArgumani(arguman));

    [Fact]
    public void KullaniciProfilleri_FindsCurrentAndSiblingsWithRevitIniFolder()
    {
        var ben = Path.Combine(_kok, "ben");
        var ayse = Path.Combine(_kok, "ayse");
        var mehmet = Path.Combine(_kok, "mehmet");
        Directory.CreateDirectory(Ortam.ManifestKlasoru(ben));
        Directory.CreateDirectory(Path.GetDirectoryName(Ortam.RevitIni(ayse))!);
        // A manifest folder alone does not make a sibling profile count.
        Directory.CreateDirectory(Ortam.ManifestKlasoru(mehmet));
        // HOME is restored in finally so a failed assertion cannot leak the faked profile into
        // later tests.
        var eski = Environment.GetEnvironmentVariable("HOME");
        Environment.SetEnvironmentVariable("HOME", ben);
        try
        {
            // The current profile comes first, then ayse; mehmet is left out because it lacks the
            // Revit ini folder.
            Assert.Equal([ben, ayse], Ortam.KullaniciProfilleri());
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", eski);
        }
    }

    [Fact]
    public void KlasoruKopyala_CopiesTreeAndOverwrites()
    {
        var kaynak = Path.Combine(_kok, "kaynak");
        var hedef = Path.Combine(_kok, "hedef");
        Directory.CreateDirectory(Path.Combine(kaynak, "alt", "derin"));
        File.WriteAllText(Path.Combine(kaynak, "a.txt"), "yeni");
        File.WriteAllText(Path.Combine(kaynak, "alt", "derin", "b.txt"), "b");
        Directory.CreateDirectory(hedef);
        // A stale a.txt in the target checks that copying overwrites existing files.
        File.WriteAllText(Path.Combine(hedef, "a.txt"), "eski");

        Ortam.KlasoruKopyala(kaynak, hedef);

        Assert.Equal("yeni", File.ReadAllText(Path.Combine(hedef, "a.txt")));
        Assert.Equal("b", File.ReadAllText(Path.Combine(hedef, "alt", "derin", "b.txt")));
    }
}
