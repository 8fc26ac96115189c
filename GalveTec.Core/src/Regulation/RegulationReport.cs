/*
 * Immutable result of a regulation check. It holds the allowed limits, which are null when not
 * given, along with level, unit, block and room rows and the computed area totals. It also carries
 * the parking, shelter, water tank and tree results, the limit checks and the findings.
 */
namespace GalveTec.Core.Regulation;

public sealed record RegulationReport(
    RegulationProfile Profile,
    double? AllowedFootprintM2,
    double? AllowedTotalM2,
    double? AllowedThirtyPercentM2,
    IReadOnlyList<LevelRow> Levels,
    IReadOnlyList<UnitRow> Units,
    IReadOnlyList<BlockSummary> Blocks,
    IReadOnlyList<RoomDetail> Rooms,
    double TotalConstructionM2,
    double FootprintM2,
    double EmsalIncludedM2,
    double ThirtyPercentM2,
    double TotalCommonM2,
    double CommonSharePerUnitM2,
    double OutbuildingM2,
    ParkingResult Parking,
    ShelterResult Shelter,
    WaterTankResult WaterTank,
    TreeResult Trees,
    IReadOnlyList<LimitCheck> Checks,
    IReadOnlyList<Finding> Findings)
{
    /// <summary>
    /// True when at least one finding has Error severity; findings of any other severity leave it
    /// false.
    /// </summary>
    public bool HasErrors => Findings.Any(f => f.Severity == FindingSeverity.Error);
}
