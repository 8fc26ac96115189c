/*
 * Tests ParcelGeoJsonReader, TurkishTransverseMercator and ParcelMerger. Read parses GeoJSON,
 * projects the ring into a 3° transverse Mercator zone, and returns a ParcelPlan: an outline in
 * local millimetres around a survey point in metres, a zone and EPSG code, a projected area and
 * attributes. Merge joins adjacent plans in one zone into a single plan or reports why it cannot.
 * SignedAreaM2 checks both the area and the winding.
 */
using GalveTec.Contracts.Geometry;
using GalveTec.Core.Parcel;

namespace GalveTec.Tests;

public sealed class ParcelTests
{
    /// <summary>
    /// The ring runs north, then east, then south, which is clockwise. The attribute keys use mixed
    /// case, the blank "Parsel" is passed over in favour of "parselNo", and the area "400,25" uses
    /// a decimal comma.
    /// </summary>
    private const string Square = """
        { "type": "FeatureCollection", "features": [ {
            "type": "Feature",
            "properties": { "ilAd": "İstanbul", "ILCE": "Kadıköy", "adaNo": 101, "Parsel": " ", "parselNo": "5", "Alan": "400,25" },
            "geometry": { "type": "Polygon", "coordinates": [ [
                [29.0, 41.0], [29.0, 41.00018], [29.00024, 41.00018], [29.00024, 41.0], [29.0, 41.0] ] ] } } ] }
        """;

    /// <summary>
    /// Shoelace formula: half the sum of the cross products of consecutive vertices, divided by 1e6
    /// to turn mm² into m². It is positive for counter-clockwise rings.
    /// </summary>
    private static double SignedAreaM2(IReadOnlyList<Point2D> p) =>
        p.Select((a, i) => a.X * p[(i + 1) % p.Count].Y - p[(i + 1) % p.Count].X * a.Y).Sum() / 2 / 1e6;

    [Fact]
    public void Read_ProjectsRingIntoItsZone_CounterClockwiseAroundTheCentroid_WithAttributes()
    {
        var result = ParcelGeoJsonReader.Read(Square);

        Assert.True(result.IsValid);
        var plan = result.Plan!;
        // Longitude 29 falls in the zone with central meridian 30 and EPSG 5254. The repeated
        // closing position is dropped, leaving 4 corners.
        Assert.Equal((30, 5254), (plan.CentralMeridian, plan.Epsg));
        Assert.Equal(4, plan.Outline.Count);
        // The clockwise ring is turned; about 20.2 m × 20.0 m.
        Assert.Equal(plan.ProjectedAreaM2, SignedAreaM2(plan.Outline), 3);
        Assert.InRange(plan.ProjectedAreaM2, 400, 406);
        // Survey point plus local outline gives back the projected corner.
        var (x, y) = TurkishTransverseMercator.ToProjected(29.0, 41.0, 30);
        // The outline is in millimetres and the survey point in metres, so X and Y are divided by
        // 1000 before being added.
        Assert.Contains(plan.Outline, p => Math.Abs(plan.SurveyEastingM + p.X / 1000 - x) < 1e-3 && Math.Abs(plan.SurveyNorthingM + p.Y / 1000 - y) < 1e-3);
        Assert.Equal(("İstanbul", "Kadıköy", "101/5", 400.25), (plan.Attributes.Il, plan.Attributes.Ilce, plan.Attributes.AdaParsel, plan.Attributes.DeclaredAreaM2));
    }

    /// <summary>
    /// Cases in order: broken JSON; an empty feature list; a bare object whose Point geometry is
    /// reached and refused; a three-position ring that closes on itself; latitude and longitude
    /// swapped; longitude 20; a MultiPolygon whose points all lie on one line.
    /// </summary>
    [Theory]
    [InlineData("{ bozuk", ParcelReadError.InvalidJson)]
    [InlineData("""{ "features": [] }""", ParcelReadError.NoFeature)]
    [InlineData("""{ "geometry": { "type": "Point", "coordinates": [29, 41] } }""", ParcelReadError.UnsupportedGeometry)]
    [InlineData("""{ "geometry": { "type": "Polygon", "coordinates": [[[29, 41], [29.001, 41], [29, 41]]] } }""", ParcelReadError.TooFewPoints)]
    [InlineData("""{ "geometry": { "type": "Polygon", "coordinates": [[[41, 29], [41, 29.001], [41.001, 29]]] } }""", ParcelReadError.OutsideTurkey)]
    [InlineData("""{ "geometry": { "type": "Polygon", "coordinates": [[[20, 41], [20, 41.001], [20.001, 41]]] } }""", ParcelReadError.OutsideTurkey)]
    [InlineData("""{ "geometry": { "type": "MultiPolygon", "coordinates": [[[[29, 41], [29.001, 41], [29.002, 41]]]] } }""", ParcelReadError.DegenerateOutline)]
    public void Read_Refuses(string json, ParcelReadError error)
    {
        var result = ParcelGeoJsonReader.Read(json);

        Assert.Equal(error, result.Error);
        Assert.Null(result.Plan);
    }

    [Fact]
    public void TransverseMercator_ZoneEpsgAndMeridianPoint()
    {
        // A point on the central meridian projects to the false easting 500000. The northing
        // equals the UTM value divided by 0.9996, so the scale on the meridian is 1.
        var (x, y) = TurkishTransverseMercator.ToProjected(30, 40, 30);

        // 29.1 goes to 30 and 46.4 to 45. EPSG codes step by one per zone: 5254 for 30 up to 5259
        // for 45. 25.4 has no zone and 31 is not a zone meridian, so both throw.
        Assert.Equal(30, TurkishTransverseMercator.CentralMeridianFor(29.1));
        Assert.Equal(45, TurkishTransverseMercator.CentralMeridianFor(46.4));
        Assert.Equal(5259, TurkishTransverseMercator.EpsgFor(45));
        Assert.Equal(500000, x, 6);
        // The GRS80 meridian arc to 40° N (UTM northing 4 427 757.2 m at scale 0.9996).
        Assert.Equal(4427757.2 / 0.9996, y, 0);
        Assert.Throws<ArgumentOutOfRangeException>(() => TurkishTransverseMercator.CentralMeridianFor(25.4));
        Assert.Throws<ArgumentOutOfRangeException>(() => TurkishTransverseMercator.EpsgFor(31));
    }

    // A w × h metre rectangle whose lower-left corner sits x, y metres from a common origin in TM30.
    private static ParcelPlan Parcel(double x, double y, double w, double h, string parsel, int zone = 30) =>
        new([new(0, 0), new(w * 1000, 0), new(w * 1000, h * 1000), new(0, h * 1000)],
            500_000 + x, 4_400_000 + y, zone, TurkishTransverseMercator.EpsgFor(zone), w * h,
            ParcelAttributes.Empty with { Il = "Yalova", Ada = "101", Parsel = parsel, DeclaredAreaM2 = w * h });

    [Fact]
    public void Merge_SplitsSidesAtTouchingCorners_CancelsSharedSides_AndJoinsAttributes()
    {
        // A 20 × 10 parcel sits under two 10 × 10 parcels side by side. Its top side is split at x
        // 10 into two pieces that cancel against the two bottoms, and the side shared by 2 and 3
        // cancels too, giving 3 removed edges.
        var result = ParcelMerger.Merge([Parcel(0, 0, 20, 10, "1"), Parcel(0, 10, 10, 10, "2"), Parcel(10, 10, 10, 10, "3")]);

        Assert.True(result.IsValid);
        var plan = result.Plan!;
        Assert.Equal(3, result.RemovedSharedEdges);
        Assert.Equal(400, plan.ProjectedAreaM2, 6);
        // The survey point moves to the centre of the 20 × 20 result, so the outline runs from
        // -10000 to 10000 mm. The corners where the parcels touch disappear, leaving 4 corners.
        Assert.Equal((500_010d, 4_400_010d), (plan.SurveyEastingM, plan.SurveyNorthingM));
        Assert.Equal([(-10000d, -10000d), (10000, -10000), (-10000, 10000), (10000, 10000)],
            plan.Outline.Select(p => (Math.Round(p.X, 3), Math.Round(p.Y, 3))).OrderBy(p => p.Item2).ThenBy(p => p.Item1));
        // Parcel numbers are joined in order, and the declared areas add up to 200 + 100 + 100 =
        // 400.
        Assert.Equal(("Yalova", "101", "1, 2, 3", 400d), (plan.Attributes.Il, plan.Attributes.Ada, plan.Attributes.Parsel, plan.Attributes.DeclaredAreaM2));
    }

    [Theory]
    [InlineData("one", ParcelMergeError.TooFewParcels)]
    [InlineData("zones", ParcelMergeError.DifferentZones)]
    [InlineData("apart", ParcelMergeError.NotAdjacent)]
    [InlineData("hole", ParcelMergeError.BoundariesDoNotMatch)]
    public void Merge_Refuses(string fault, ParcelMergeError error)
    {
        // The "apart" pair leaves a 5 m gap between x 10 and x 15, which is reported with
        // "ada/parsel" labels.
        ParcelPlan[] parcels = fault switch
        {
            "one" => [Parcel(0, 0, 10, 10, "1")],
            "zones" => [Parcel(0, 0, 10, 10, "1"), Parcel(10, 0, 10, 10, "2", zone: 33)],
            "apart" => [Parcel(0, 0, 10, 10, "1"), Parcel(15, 0, 10, 10, "2")],
            // Four parcels around an empty courtyard: the outer boundary and the hole are two loops.
            _ => [Parcel(0, 0, 30, 10, "1"), Parcel(0, 20, 30, 10, "2"), Parcel(0, 10, 10, 10, "3"), Parcel(20, 10, 10, 10, "4")],
        };

        var result = ParcelMerger.Merge(parcels);

        Assert.Equal(error, result.Error);
        Assert.False(result.IsValid);
        if (fault == "apart")
            Assert.Equal(new ParcelGap("101/1", "101/2", 5), Assert.Single(result.Gaps));
    }
}
