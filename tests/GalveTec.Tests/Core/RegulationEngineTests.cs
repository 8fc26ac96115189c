/*
 * Runs RegulationEngine.Calculate on a small ground floor built by the Loop, Room and Input
 * helpers. It checks areas, unit shares, parking, shelter, trees, limits and findings. Other tests
 * cover common-area sharing, OffsetPolygon gross areas and RegulationProfileStore's file handling.
 * Sizes go in as millimetres and come out as m².
 */
using GalveTec.Contracts.Geometry;
using GalveTec.Core.Regulation;

namespace GalveTec.Tests;

public sealed class RegulationEngineTests
{
    /// <summary>
    /// Four edges around a w × h mm rectangle from the origin, each ending where the next starts,
    /// all with the same offset.
    /// </summary>
    private static RoomEdge[] Loop(double w, double h, double offset = 0) =>
    [
        new(new Point2D(0, 0), new Point2D(w, 0), offset), new(new Point2D(w, 0), new Point2D(w, h), offset),
        new(new Point2D(w, h), new Point2D(0, h), offset), new(new Point2D(0, h), new Point2D(0, 0), offset),
    ];

    /// <summary>
    /// Area is w·h/1e6 m², so 6000 × 10000 mm gives 60 m².
    /// </summary>
    private static RegulationRoom Room(string key, string name, string unit, string kind, double w, double h,
        string? block = null, string? entrance = null) =>
        new(key, name, "z", unit, kind, "", w * h / 1e6, Loop(w, h), Block: block, Entrance: entrance);

    /// <summary>
    /// Defaults are a 500 m² parcel with TAKS 0.4 and KAKS 1.0, and one ground level. It holds unit
    /// 1 of 60 + 20 m², an 80 m² shop as unit 2, a 20 m² stair and a 7 m² shelter, with two parking
    /// spaces.
    /// </summary>
    private static RegulationInput Input(
        RegulationParcel? parcel = null, LevelKind kind = LevelKind.Ground, int? parking = 2, params RegulationRoom[] extra) =>
        new(parcel ?? new RegulationParcel(500, 0.4, 1.0),
            [new RegulationLevel("z", "Zemin", kind, 0, null)],
            [
                Room("r1", "SALON", "1", "mesken", 6000, 10000),
                Room("r2", "YATAK ODASI", "1", "mesken", 4000, 5000),
                Room("r3", "DÜKKAN", "2", "dukkan", 8000, 10000),
                Room("r4", "MERDİVEN", "", "", 4000, 5000),
                Room("r5", "SIĞINAK", "", "", 2000, 3500),
                .. extra,
            ],
            parking);

    [Fact]
    public void Calculate_WorksOutAreasUnitsSharesAndLimits()
    {
        var report = RegulationEngine.Calculate(Input(), RegulationProfile.Default());

        var level = Assert.Single(report.Levels);
        // Gross 187 covers all five rooms. The 160 counted toward KAKS is 60 + 20 + 80, and the
        // stair and shelter make the 27 m² common area.
        Assert.Equal([187d, 160, 20, 27], [level.GrossM2, level.EmsalIncludedM2, level.ThirtyPercentM2, level.CommonAreaM2]);
        Assert.Equal(187, report.FootprintM2);
        // Each unit is 80 m² and takes half of the 27 m² common area: 80 + 13.5 = 93.5.
        Assert.Equal([("1", "1+1", 80d, 93.5), ("2", "0+1", 80d, 93.5)],
            report.Units.Select(u => (u.Label, u.RoomLabel, u.TotalGrossM2, u.GeneralGrossM2)));
        Assert.False(report.Units[1].IsResidential);
        // 1/3 space for a small flat plus 80/50 for the shop, rounded up.
        Assert.Equal(2, report.Parking.RequiredSpaces);
        Assert.Equal((7d, 7d), (report.Shelter.RequiredM2, report.Shelter.ProvidedM2));
        Assert.Equal(11, report.Trees.RequiredTrees);
        // Both limits have room: footprint 187 against 500 × 0.4 = 200, and 160 against 500 × 1.0
        // = 500.
        Assert.All(report.Checks, c => Assert.True(c.Passes));
        Assert.False(report.HasErrors);
        Assert.Equal("pafta-karsilastir", Assert.Single(report.Findings).Code);
    }

    [Theory]
    [InlineData("parsel-alani-yok")]
    [InlineData("zemin-kat-yok")]
    [InlineData("emsal-asim")]
    [InlineData("otopark-asim")]
    [InlineData("balkon-asim")]
    public void Calculate_RaisesErrorFindings(string code)
    {
        // KAKS 0.3 allows only 150 m², below the 160 counted, and one parking space is short of
        // two. The balcony row doubles the parcel so TAKS and KAKS keep room for the extra 20 m²,
        // leaving only the balcony's own ratio able to fail.
        var input = code switch
        {
            "parsel-alani-yok" => Input(new RegulationParcel(null, 0.4, 1.0)),
            "zemin-kat-yok" => Input(kind: LevelKind.Normal),
            "emsal-asim" => Input(new RegulationParcel(500, 0.4, 0.3)),
            "otopark-asim" => Input(parking: 1),
            _ => Input(new RegulationParcel(1000, 0.4, 1.0), extra: Room("r6", "BALKON", "1", "mesken", 4000, 5000)),
        };

        var report = RegulationEngine.Calculate(input, RegulationProfile.Default());

        Assert.Contains(report.Findings, f => f.Code == code && f.Severity == FindingSeverity.Error);
        Assert.True(report.HasErrors);
    }

    [Theory]
    [InlineData(CommonAreaSharing.Equal, 22, 22)]
    [InlineData(CommonAreaSharing.Tiered, 27, 17)]
    public void Calculate_SharesCommonAreaByBlockEntranceAndParcel(CommonAreaSharing sharing, double first, double second)
    {
        // Common rooms total 44 m²: a 10 m² stair at entrance 1, a 20 m² hall for block A, and 8 +
        // 6 m² in the parcel pool. Equal sharing gives 22 each. Tiered sharing gives unit 1 the
        // stair 10 + half the hall 10 + half the pool 7 = 27, and unit 2 gets 10 + 7 = 17.
        var input = new RegulationInput(new RegulationParcel(1000, 0.4, 1.0),
            [new RegulationLevel("z", "Zemin", LevelKind.Ground, 0, null)],
            [
                Room("a1", "SALON", "1", "mesken", 5000, 10000, "A", "1"),
                Room("a2", "SALON", "2", "mesken", 5000, 10000, "A", "2"),
                Room("m", "MERDİVEN", "", "", 2000, 5000, "A", "1"),
                Room("g", "GİRİŞ HOLÜ", "", "", 4000, 5000, "A"),
                // Block B has no units, so its common area joins the parcel pool.
                Room("k", "KAPICI", "", "", 2000, 4000, "B"),
                Room("o", "OTOPARK", "", "", 2000, 3000),
            ]);
        var profile = RegulationProfile.Default();
        profile.CommonAreaSharing = sharing;

        var report = RegulationEngine.Calculate(input, profile);

        Assert.Equal(["A-1-1", "A-2-2"], report.Units.Select(u => u.Label));
        Assert.Equal(first, report.Units[0].CommonShareM2, 6);
        Assert.Equal(second, report.Units[1].CommonShareM2, 6);
    }

    [Fact]
    public void OffsetPolygon_GrossAddsEachEdgesOffset_WhateverTheWinding()
    {
        // Reversing the edge order and swapping each edge's ends traverses the same rectangle the
        // other way.
        var clockwise = Enumerable.Reverse(Loop(5000, 4000, 100)).Select(e => new RoomEdge(e.End, e.Start, e.OffsetMm)).ToList();
        // An edge shared with another room takes no offset.
        var shared = Loop(5000, 4000, 100);
        shared[1] = shared[1] with { OffsetMm = 0 };

        Assert.Equal(20, OffsetPolygon.NetAreaM2(clockwise), 6);
        // Pushing all four edges out by 100 mm turns 5 × 4 m into 5.2 × 4.2. With the right-hand
        // edge at zero, only the width grows, by 100 mm, to 5.1.
        Assert.Equal(5.2 * 4.2, OffsetPolygon.GrossAreaM2(clockwise), 6);
        Assert.Equal(5.1 * 4.2, OffsetPolygon.GrossAreaM2(shared), 6);
    }

    [Fact]
    public void ProfileStore_WritesDefaultsOnce_ReadsEdits_AndKeepsABrokenFile()
    {
        var directory = Directory.CreateTempSubdirectory("yonetmelik-").FullName;
        try
        {
            var created = RegulationProfileStore.LoadOrCreate(directory, out var none);
            var path = Path.Combine(directory, RegulationProfileStore.FileNameOf(created.Id));
            // Relies on the written JSON holding exactly this text, with a space after the colon.
            // If the formatting differs, Replace changes nothing and the 0.25 assertion fails.
            File.WriteAllText(path, File.ReadAllText(path).Replace("\"BalconyMaxRatioOfNet\": 0.2", "\"BalconyMaxRatioOfNet\": 0.25"));
            var edited = RegulationProfileStore.LoadOrCreate(directory, out _);
            File.WriteAllText(path, "{ bozuk");
            // A broken file loads as the default 0.20 profile, with a problem message that starts
            // with its path, and the file is left as written.
            var fallback = RegulationProfileStore.LoadOrCreate(directory, out var problem);

            Assert.Null(none);
            Assert.Equal(0.25, edited.BalconyMaxRatioOfNet);
            Assert.StartsWith(path, problem);
            Assert.Equal(0.20, fallback.BalconyMaxRatioOfNet);
            Assert.Equal("{ bozuk", File.ReadAllText(path));
        }
        finally
        {
            Directory.Delete(directory, true);
        }
    }
}
