/*
 * Checks the language pack tools against a temporary root. Qm writes and reads translation
 * records, Sozluk loads JSON tables and checks translations, MenuYazisi splits menu texts, and
 * SurumKilidi gates versions. Uretici and SemaDeposu build, install, remove and roll back
 * translated schema files, and DilSecimi edits the language choice in an ini file. Yaz and Sema
 * build the input files each test needs.
 */
using System.Text;
using System.Text.Json;
using GalveTec.DilPaketi;

namespace GalveTec.Tests;

public sealed class DilPaketiTests : IDisposable
{
    private readonly string _kok = Directory.CreateTempSubdirectory("dilpaketi-").FullName;

    public void Dispose() => Directory.Delete(_kok, true);

    /// <summary>
    /// Writes text at a path under the root, creating its folders first, and returns the full path.
    /// </summary>
    private string Yaz(string goreli, string icerik)
    {
        var yol = Path.Combine(_kok, goreli);
        Directory.CreateDirectory(Path.GetDirectoryName(yol)!);
        File.WriteAllText(yol, icerik);
        return yol;
    }

    /// <summary>
    /// Builds a minimal schema file with the given origin, locale en-us and one name constant
    /// holding the given value; $$ keeps single braces literal.
    /// </summary>
    private static string Sema(string ad, string origin = "o") =>
        $$"""{"origin":"{{origin}}","locale":"en-us","constants":[{"id":"name","value":"{{ad}}"}]}""";

    [Fact]
    public void Qm_WrittenRecordsReadBack_AndFileWithoutSignatureIsRefused()
    {
        var yol = Path.Combine(_kok, "AdUICore.qm");
        // The record with an empty translation is skipped, so three in give two written. Both read
        // back in order with their third field intact.
        var yazilan = Qm.Yaz(yol, [
            new QmKaydi("Ana", "Open", "", "Aç"),
            new QmKaydi("Ana", "Close", "menu", "Kapat"),
            new QmKaydi("Ana", "Skip", "", "")]);

        Assert.Equal(2, yazilan);
        Assert.Equal([new QmKaydi("Ana", "Open", "", "Aç"), new QmKaydi("Ana", "Close", "menu", "Kapat")], Qm.Oku(yol));

        // A file without the qm signature is refused with KaynakHatasi.
        var sahte = Yaz("sahte.qm", "this is not a qm file at all");
        Assert.Throws<KaynakHatasi>(() => Qm.Oku(sahte));
    }

    [Fact]
    public void Sozluk_LoadsTablesAndLooksUpPerFileBeforeShared()
    {
        // Trailing commas and a // comment are tolerated. Both ortak tables feed the shared table,
        // and the tohum table counts for its file just like the plain per-file table.
        Yaz("sozluk/sema.tr.json", """{"parameter.group": {"walls": "Duvarlar"}, } // yorum""");
        Yaz("sozluk/qt.tr.json", """{"Open": "Aç"}""");
        Yaz("sozluk/ortak.tr.json", """{"Cancel": "İptal"}""");
        Yaz("sozluk/ortak-ek.tr.json", """{"Close": "Kapat"}""");
        Yaz("sozluk/Revit.dll.tr.json", """{"Cancel": "Vazgeç"}""");
        Yaz("sozluk/Revit.dll.tohum.tr.json", """{"Delete": "Sil"}""");

        var sozluk = Sozluk.Yukle(Path.Combine(_kok, "sozluk"));

        // The per-file table wins over the shared one, and file names match regardless of case.
        // Other files fall back to the shared table, and an unknown text gives null.
        Assert.Equal("Vazgeç", sozluk.Bul("Revit.dll", "Cancel"));
        Assert.Equal("Sil", sozluk.Bul("REVIT.dll", "Delete"));
        Assert.Equal("İptal", sozluk.Bul("Diger.dll", "Cancel"));
        Assert.Equal("Kapat", sozluk.Bul("Diger.dll", "Close"));
        Assert.Null(sozluk.Bul("Revit.dll", "Missing"));
        Assert.Equal("Aç", sozluk.Qt["Open"]);
        Assert.Equal("Duvarlar", sozluk.Sema["parameter.group"]["walls"]);
    }

    /// <summary>
    /// Placeholders may change order but not set, so a dropped {0} fails, as does %d turned into
    /// %s. A different number of lines also fails.
    /// </summary>
    [Theory]
    [InlineData("%1 of %2", "%2 / %1", true)]
    [InlineData("{0} files", "{0} dosya", true)]
    [InlineData("{0} files", "dosyalar", false)]
    [InlineData("%d items", "%s öğe", false)]
    [InlineData("One\nTwo", "Bir iki", false)]
    public void Sozluk_Guvenli_RequiresSamePlaceholdersAndLines(string kaynak, string hedef, bool guvenli) =>
        Assert.Equal(guvenli, Sozluk.Guvenli(kaynak, hedef));

    /// <summary>
    /// The &amp; mark stays in the body, the shortcut keeps its tab, and a trailing ... or : is
    /// split off, so joining the three parts restores the text exactly.
    /// </summary>
    [Theory]
    [InlineData("&Delete\tDel", "&Delete", "\tDel", "")]
    [InlineData("Save &As...\tCtrl+Shift+S", "Save &As", "\tCtrl+Shift+S", "...")]
    [InlineData("File name:", "File name", "", ":")]
    public void MenuYazisi_SplitsOffShortcutAndTrailingMarks(string yazi, string govde, string kisayol, string artik)
    {
        Assert.Equal((govde, kisayol, artik), MenuYazisi.Ayir(yazi));
        Assert.Equal(yazi, MenuYazisi.Birlestir(govde, kisayol, artik));
    }

    /// <summary>
    /// A leading 27 is accepted as validated and 25 as supported but untried. 23, a non-numeric
    /// text and null are refused, each with its own message.
    /// </summary>
    [Theory]
    [InlineData("27.2.10.64", true, "doğrulanmış")]
    [InlineData("25.9.0.1", true, "henüz denenmedi")]
    [InlineData("23.1.0", false, "desteklenmiyor")]
    [InlineData("revit", false, "anlaşılamadı")]
    [InlineData(null, false, "okunamadı")]
    public void SurumKilidi_AcceptsValidatedAndSupportedYearsOnly(string? surum, bool kabul, string mesajParcasi)
    {
        var (k, mesaj) = SurumKilidi.Denetle(surum);
        Assert.Equal(kabul, k);
        Assert.Contains(mesajParcasi, mesaj);
    }

    [Fact]
    public void SemaUret_TranslatesSchemaTree_AndSemaDeposuInstallsAndRemovesIt()
    {
        var depo = Path.Combine(_kok, "Localization");
        Yaz("Localization/parameter/en-us/group/walls-2.json", Sema("Walls", "p1"));
        Yaz("Localization/revit/group/en-us/misc.json", Sema("Misc"));
        Yaz("Localization/revit/category/family/en-us/doors.json", Sema("Doors"));
        Yaz("Localization/spec/en-us/length/meters.json", Sema("Meters"));
        // walls-2 is found under its parameter.group key walls, meters under spec length/meters,
        // and doors by its English value in the shared table. misc has no entry, giving 3
        // translated out of 4.
        Yaz("sozluk/sema.tr.json", """{"parameter.group": {"walls": "Duvarlar"}, "spec": {"length/meters": "Metre"}}""");
        Yaz("sozluk/ortak.tr.json", """{"Doors": "Kapılar"}""");
        var uretilen = Path.Combine(_kok, "uretilen");

        var sonuc = new Uretici(Path.Combine(_kok, "revit"), Sozluk.Yukle(Path.Combine(_kok, "sozluk"))).SemaUret(depo, uretilen);

        Assert.Equal((3, 4), (sonuc.Cevrilen, sonuc.Toplam));
        // All four files are written, including the untranslated one. The en-us folder becomes
        // nl-NL at the same depth, and each name gains the zz-galvetec- prefix. The written locale
        // is lower case, and origin is kept.
        Assert.Equal([
            "parameter/nl-NL/group/zz-galvetec-walls-2.json",
            "revit/group/nl-NL/zz-galvetec-misc.json",
            "revit/category/family/nl-NL/zz-galvetec-doors.json",
            "spec/nl-NL/length/zz-galvetec-meters.json"], sonuc.Dosyalar);
        using (var belge = JsonDocument.Parse(File.ReadAllText(Path.Combine(uretilen, "parameter/nl-NL/group/zz-galvetec-walls-2.json"))))
        {
            Assert.Equal("p1", belge.RootElement.GetProperty("origin").GetString());
            Assert.Equal("nl-nl", belge.RootElement.GetProperty("locale").GetString());
            Assert.Equal("Duvarlar", belge.RootElement.GetProperty("constants")[0].GetProperty("value").GetString());
        }

        // EkleriKur returns the installed files in ordinal order, together with the folders it had
        // to create.
        var kayit = SemaDeposu.EkleriKur(uretilen, depo);
        Assert.Equal(sonuc.Dosyalar.Order(StringComparer.Ordinal), kayit.Dosyalar);
        Assert.All(kayit.Dosyalar, f => Assert.True(File.Exists(Path.Combine(depo, f))));
        Assert.Contains("spec/nl-NL/length", kayit.YeniKlasorler);

        // A vendor file placed later in a folder the install opened keeps that folder.
        Yaz("Localization/spec/nl-NL/length/meters.json", Sema("Meters"));
        // All four prefixed files are removed, and created folders that end up empty, such as
        // parameter/nl-NL, are deleted.
        Assert.Equal(4, SemaDeposu.EkleriKaldir(depo, kayit.Dosyalar, kayit.YeniKlasorler));
        Assert.Empty(Directory.EnumerateFiles(depo, "zz-galvetec-*", SearchOption.AllDirectories));
        Assert.False(Directory.Exists(Path.Combine(depo, "parameter/nl-NL")));
        Assert.True(File.Exists(Path.Combine(depo, "spec/nl-NL/length/meters.json")));
    }

    [Fact]
    public void SemaDeposu_RefusesUnprefixedFile()
    {
        // A generated file without the prefix stops the install before anything is copied.
        Yaz("uretilen/parameter/nl-NL/group/walls.json", Sema("Duvarlar"));
        Directory.CreateDirectory(Path.Combine(_kok, "depo"));

        Assert.Throws<InvalidOperationException>(() =>
            SemaDeposu.EkleriKur(Path.Combine(_kok, "uretilen"), Path.Combine(_kok, "depo")));
        Assert.Empty(Directory.EnumerateFiles(Path.Combine(_kok, "depo"), "*", SearchOption.AllDirectories));
    }

    [Fact]
    public void SemaDeposu_RollbackPlan_RestoresUntouchedSiblings_AndDeletesOnlySameOriginNewFiles()
    {
        // Backup: two locale files with their English siblings.
        Yaz("yedek/parameter/en-us/group/a.json", Sema("A"));
        Yaz("yedek/parameter/nl-NL/group/a.json", Sema("A-nl"));
        Yaz("yedek/revit/group/en-us/b.json", Sema("B"));
        Yaz("yedek/revit/group/nl-NL/b.json", Sema("B-nl"));
        // Store: a.json changed with its sibling untouched; b.json changed together with its sibling.
        Yaz("depo/parameter/en-us/group/a.json", Sema("A"));
        Yaz("depo/parameter/nl-NL/group/a.json", Sema("A-bozuk"));
        Yaz("depo/revit/group/en-us/b.json", Sema("B-yeni"));
        Yaz("depo/revit/group/nl-NL/b.json", Sema("B-yeni-nl"));
        // New locale files in a folder the backup never had: only the one sharing its sibling's origin goes.
        Yaz("depo/spec/en-us/c.json", Sema("C", "oc"));
        Yaz("depo/spec/nl-NL/c.json", Sema("C-nl", "oc"));
        Yaz("depo/spec/en-us/d.json", Sema("D", "od"));
        Yaz("depo/spec/nl-NL/d.json", Sema("D-nl", "baska"));
        Yaz("depo/spec/nl-NL/zz-galvetec-e.json", Sema("E"));
        string depo = Path.Combine(_kok, "depo"), yedek = Path.Combine(_kok, "yedek");

        // a.json is restored because its English sibling still matches the backup, while b.json is
        // skipped because its sibling changed too. Of the new files only c, whose origin matches
        // its sibling's, is deleted. d has a different origin, and the prefixed e appears in none
        // of the lists.
        var plan = SemaDeposu.GeriDonusPlaniHazirla(depo, yedek);

        Assert.Equal(["parameter/nl-NL/group/a.json"], plan.GeriKonacak);
        Assert.Equal(["revit/group/nl-NL/b.json"], plan.Atlanan);
        Assert.Equal(["spec/nl-NL/c.json"], plan.Silinecek);
        SemaDeposu.GeriDon(depo, yedek, plan);
        Assert.Equal(Sema("A-nl"), File.ReadAllText(Path.Combine(depo, "parameter/nl-NL/group/a.json")));
        Assert.False(File.Exists(Path.Combine(depo, "spec/nl-NL/c.json")));
        Assert.True(File.Exists(Path.Combine(depo, "spec/nl-NL/d.json")));
        // A backup folder that does not exist yields an empty plan.
        Assert.True(SemaDeposu.GeriDonusPlaniHazirla(depo, Path.Combine(_kok, "yok")).Bos);
    }

    [Fact]
    public void DilSecimi_SwitchesRevitIniToTurkishSlot_KeepingEncodingAndDirectories()
    {
        var ini = Path.Combine(_kok, "Revit.ini");
        // Encoding.Unicode writes UTF-16 little-endian with the FF FE mark checked below, and the
        // lines end in CRLF.
        File.WriteAllText(ini, "[Language]\r\nSelect=ENU\r\n\r\n[DirectoriesENU]\r\nProjectPath=C:\\Projeler\r\n\r\n[Other]\r\nX=1\r\n", Encoding.Unicode);

        // With turkce and paketHazir true, yeniEtkin false and ENU stored, the choice becomes NLD.
        var tercih = DilSecimi.LisansaGoreDil(true, false, true, DilSecimi.AyardanOku(ini));
        Assert.Equal("NLD", tercih);
        DilSecimi.DizinBolumunuKopyala(ini, "ENU", "NLD");
        // AyariKur reports true when it changes the setting, and false when NLD is already set.
        Assert.True(DilSecimi.AyariKur(ini, tercih!));
        Assert.False(DilSecimi.AyariKur(ini, "NLD"));

        Assert.Equal("NLD", DilSecimi.AyardanOku(ini));
        Assert.Equal([0xFF, 0xFE], File.ReadAllBytes(ini)[..2]);
        // The copied section keeps ProjectPath and is followed by its blank line and [Other].
        Assert.Contains("[DirectoriesNLD]\r\nProjectPath=C:\\Projeler\r\n\r\n[Other]", File.ReadAllText(ini));
    }

    /// <summary>
    /// With NLD stored, the result falls back to ENU when turkce or paketHazir is false. With
    /// turkce and paketHazir true and yeniEtkin false, NLD or DEU stored gives null. With all three
    /// true, DEU becomes NLD.
    /// </summary>
    [Theory]
    [InlineData(false, false, true, "NLD", "ENU")]
    [InlineData(true, false, false, "NLD", "ENU")]
    [InlineData(true, false, true, "NLD", null)]
    [InlineData(true, false, true, "DEU", null)]
    [InlineData(true, true, true, "DEU", "NLD")]
    [InlineData(false, true, false, "DEU", null)]
    public void DilSecimi_LisansaGoreDil(bool turkce, bool yeniEtkin, bool paketHazir, string? kayitli, string? beklenen) =>
        Assert.Equal(beklenen, DilSecimi.LisansaGoreDil(turkce, yeniEtkin, paketHazir, kayitli));
}
