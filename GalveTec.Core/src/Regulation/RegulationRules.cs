/*
 * Mutable settings classes whose properties start with default values. AreaKind classifies an area
 * through a status, several flags and a keyword list. The parking, shelter and water-tank classes
 * hold per-unit factors, and the parking and shelter rules keep them in lists of residential
 * tiers.
 */
using System.Collections.Generic;

namespace GalveTec.Core.Regulation;

public sealed class AreaKind
{
    public string Key { get; set; } = "";
    public string Label { get; set; } = "";
    /// <summary>
    /// A kind built without setting these gets Haric as its status and counts towards the thirty
    /// percent.
    /// </summary>
    public EmsalStatus Emsal { get; set; } = EmsalStatus.Haric;
    public bool CountsTowardsThirtyPercent { get; set; } = true;
    public bool ExcludedFromFootprint { get; set; }
    public bool IsUnitAnnex { get; set; }
    public bool IsBalcony { get; set; }
    public bool IsShelter { get; set; }
    public bool IsOutbuilding { get; set; }
    /// <summary>
    /// Keywords starts as an empty list, not null, so callers can add to it straight away.
    /// </summary>
    public List<string> Keywords { get; set; } = new();
}

public sealed class ParkingTier
{
    public double? MaxGrossM2 { get; set; }
    public double UnitsPerSpace { get; set; } = 1;
}

public sealed class ParkingRule
{
    /// <summary>
    /// Residential starts empty, so enumerating it needs no null check and yields no tiers until
    /// some are added.
    /// </summary>
    public List<ParkingTier> Residential { get; set; } = new();
    public double CommercialM2PerSpace { get; set; } = 50;
    public bool RoundUpTotal { get; set; } = true;
}

public sealed class ShelterTier
{
    public int Bedrooms { get; set; }
    public double M2PerUnit { get; set; }
}

public sealed class ShelterRule
{
    /// <summary>
    /// The shelter tiers also start as an empty list, while the commercial divisor defaults to 20.
    /// </summary>
    public List<ShelterTier> Residential { get; set; } = new();
    public double CommercialM2Divisor { get; set; } = 20;
}

public sealed class WaterTankRule
{
    /// <summary>
    /// Unless configured, the threshold is 10 units, with 0.5 per unit above it and a base of 3.
    /// </summary>
    public int UnitThreshold { get; set; } = 10;
    public double M3PerUnitAbove { get; set; } = 0.5;
    public double BaseM3 { get; set; } = 3;
}
