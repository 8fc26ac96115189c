namespace GalveTec.Core.Regulation;

using GalveTec.Contracts.Localization;

/// <summary>Generic compliance row: limit vs actual vs pass/fail vs why.</summary>
/// <remarks><see cref="Title"/> is a <see cref="LocalizedText"/> so a
/// localising viewer can render it in the user's language.</remarks>
public sealed record LimitCheck(
    string Code,
    LocalizedText Title,
    double? AllowedValue,
    double ActualValue,
    bool? Passes,
    bool AtLeast = false,
    string? Unit = "m²");

/// <summary>Per-block construction summary.</summary>
public sealed record BlockSummary(
    string Block,
    int UnitCount,
    double ConstructionM2,
    double EmsalIncludedM2,
    double ThirtyPercentM2,
    double FootprintM2,
    double CommonM2);

/// <summary>Per-block parking result; <see cref="ProvidedSpaces"/> null = not provided.</summary>
public sealed record ParkingResult(
    double ResidentialSpaces,
    double CommercialSpaces,
    int RequiredSpaces,
    int? ProvidedSpaces);

/// <summary>Shelter calculation result.</summary>
public sealed record ShelterResult(
    double ResidentialM2,
    double CommercialM2,
    double RequiredM2,
    double ProvidedM2);

/// <summary>Water-tank volume calculation result.</summary>
public sealed record WaterTankResult(int UnitCount, double RequiredM3);

/// <summary>Required-tree-count result.</summary>
public sealed record TreeResult(double FreeAreaM2, int RequiredTrees);
