/*
 * Checks how project info texts become numbers and findings. ProjectInfoSettings keeps the raw
 * texts, and its Zoning, Shares and Contract methods derive the results. Each theory row passes
 * one faulty input straight to a calculator and expects exactly one warning or problem back. The
 * last test round-trips shareholder rows through ShareholderText.Write and Read.
 */
using GalveTec.Core.ProjectInfo;

namespace GalveTec.Tests;

public sealed class ProjectInfoTests
{
    [Fact]
    public void Settings_WorkOutZoningSharesAndContractFromTheirTexts()
    {
        // The area text carries a word, a unit, a thousands dot and a decimal comma, yet it reads
        // as 1250.5. TAKS 30 comes back as 0.30, and the shares 1/3 + 4/6 add to exactly 1.
        var settings = new ProjectInfoSettings
        {
            ParselAlani = "yaklaşık 1.250,50 m²",
            Taks = "30",
            Kaks = "1,5",
            Hissedarlar = ShareholderText.Read("Ali Veli (Gerçek, 100 000 001 46) 1/3; ABC Ltd. (Tüzel, 1234567890) 4/6").ToList(),
            SozlesmeTuru = ContractKind.FlatForLand,
            ArsaSahibiPayi = "%40",
            MuteahhitPayi = "3/5",
        };

        var zoning = settings.Zoning();
        var shares = settings.Shares();
        var contract = settings.Contract();

        Assert.Equal((1250.5, 0.30, 1.5), (zoning.ParcelAreaM2!.Value, zoning.Taks!.Value, zoning.Kaks!.Value));
        // Footprint is area × TAKS: 1250.5 × 0.30 = 375.15. Total is area × KAKS: 1250.5 × 1.5 =
        // 1875.75. Storeys are 1.5 / 0.30 = 5.
        Assert.Equal(375.15, zoning.AllowedFootprintM2!.Value, 6);
        Assert.Equal(1875.75, zoning.AllowedTotalM2!.Value, 6);
        Assert.Equal(5, zoning.ImpliedStoreys!.Value, 6);
        Assert.Empty(zoning.Warnings);
        Assert.True(shares.IsWhole);
        Assert.Empty(shares.Problems);
        // %40 is reduced to 2/5, and 2/5 + 3/5 shows as 1/1.
        Assert.Equal(("2/5", "3/5", "1/1"), (contract.ArsaSahibiText, contract.MuteahhitText, contract.ToplamText));
        Assert.Empty(contract.Problems);
    }

    /// <summary>
    /// The TAKS 1,5 row also has KAKS 1 below TAKS, but it expects only TaksOutOfRange.
    /// </summary>
    [Theory]
    [InlineData("", "0,3", "1", ZoningWarning.ParcelAreaMissing)]
    [InlineData("500", "1,5", "1", ZoningWarning.TaksOutOfRange)]
    [InlineData("500", "0,3", "0", ZoningWarning.KaksNotPositive)]
    [InlineData("500", "0,4", "0,3", ZoningWarning.KaksBelowTaks)]
    public void Zoning_Warns(string area, string taks, string kaks, ZoningWarning warning) =>
        Assert.Equal([warning], ZoningCalculator.Calculate(area, taks, kaks).Warnings);

    /// <summary>
    /// Gercek needs eleven digits and accepts spaces and a hyphen between them; a leading zero or a
    /// wrong last digit fails the checksum. Tuzel takes ten digits, so an eleven-digit number is
    /// WrongLength there.
    /// </summary>
    [Theory]
    [InlineData("100 000 001-46", PersonKind.Gercek, IdNumberState.Valid)]
    [InlineData(" ", PersonKind.Gercek, IdNumberState.Empty)]
    [InlineData("1000000014a", PersonKind.Gercek, IdNumberState.NotDigits)]
    [InlineData("1234567890", PersonKind.Gercek, IdNumberState.WrongLength)]
    [InlineData("01000000146", PersonKind.Gercek, IdNumberState.ChecksumFailed)]
    [InlineData("10000000147", PersonKind.Gercek, IdNumberState.ChecksumFailed)]
    [InlineData("1234567890", PersonKind.Tuzel, IdNumberState.Valid)]
    [InlineData("10000000146", PersonKind.Tuzel, IdNumberState.WrongLength)]
    public void IdNumber_CheckedByPersonKind(string text, PersonKind kind, IdNumberState state) =>
        Assert.Equal(state, TurkishIdNumber.Check(text, kind));

    /// <summary>
    /// The duplicate row writes one number with spaces and once without, so numbers are compared by
    /// their digits. The last row's odd denominators differ by 2, so they share no factor. Their
    /// product, about 1.6·10^19, must be reported rather than added.
    /// </summary>
    [Theory]
    [InlineData("A 1/3; B 1/3", ShareProblem.TotalBelowWhole)]
    [InlineData("A 2/3; B 2/3", ShareProblem.TotalAboveWhole)]
    [InlineData("(Gerçek) 1/2; B 1/2", ShareProblem.NameMissing)]
    [InlineData("A 1/0; B 1/1", ShareProblem.DenominatorInvalid)]
    [InlineData("A 0/2; B 1/1", ShareProblem.NumeratorInvalid)]
    [InlineData("A (Gerçek, 123) 1/2; B 1/2", ShareProblem.IdNumberInvalid)]
    [InlineData("A (Gerçek, 100 000 001 46) 1/2; B (Gerçek, 10000000146) 1/2", ShareProblem.IdNumberDuplicated)]
    [InlineData("A 1/4000000007; B 1/4000000009", ShareProblem.TooLargeToAdd)]
    public void Shares_ReportProblem(string text, ShareProblem problem) =>
        Assert.Equal([problem], ShareMath.Total(ShareholderText.Read(text)).Problems);

    /// <summary>
    /// Only FlatForLand requires shares. 1/2 + %40 = 0.9 is not whole, while 0,375 + 0,625 is
    /// exactly 1.
    /// </summary>
    [Theory]
    [InlineData(ContractKind.FlatForLand, "", " ", ContractProblem.SharesMissing)]
    [InlineData(ContractKind.FlatForLand, "yarısı", "1/2", ContractProblem.ShareUnreadable)]
    [InlineData(ContractKind.FlatForLand, "1/2", "%40", ContractProblem.TotalNotWhole)]
    [InlineData(ContractKind.BuildAndSell, "", "", null)]
    [InlineData(ContractKind.FlatForLand, "0,375", "0,625", null)]
    public void Contract_Problems(ContractKind kind, string owner, string contractor, ContractProblem? problem) =>
        Assert.Equal(problem is { } p ? [p] : [], ContractShareCalculator.Calculate(kind, owner, contractor).Problems);

    [Fact]
    public void ShareholderText_WritesRowsThatReadBack_AndKeepsUnknownBrackets()
    {
        // Write joins rows with "; " and drops the semicolon inside a name so it cannot split the
        // row. It skips Shareholder.Empty and writes the ID number, digits only, just when one is
        // given.
        var written = ShareholderText.Write(
        [
            new Shareholder("Ayşe; Yılmaz", PersonKind.Gercek, 1, 2, "100 000 001 46"),
            new Shareholder("Ali (Jr)", PersonKind.Gercek, 1, 4),
            Shareholder.Empty,
            new Shareholder("XYZ A.Ş.", PersonKind.Tuzel, 1, 4, "12(34),567890"),
        ]);

        var read = ShareholderText.Read(written + "; Yalnız Ad");

        Assert.Equal("Ayşe Yılmaz (Gerçek, 100 000 001 46) 1/2; Ali (Jr) (Gerçek) 1/4; XYZ A.Ş. (Tüzel, 1234567890) 1/4", written);
        // "Ali (Jr)" keeps its bracket because the bracket holds no person kind. The appended
        // name-only row reads back without a usable share.
        Assert.Equal(["Ayşe Yılmaz", "Ali (Jr)", "XYZ A.Ş.", "Yalnız Ad"], read.Select(s => s.Ad));
        Assert.Equal(PersonKind.Tuzel, read[2].Tur);
        Assert.Equal("1234567890", read[2].KimlikNo);
        Assert.False(read[3].HasUsableShare);
    }
}
