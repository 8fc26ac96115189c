/*
 * Plain records that carry a regulation check's input: a parcel with optional area and two
 * optional ratios, its levels, rooms and an optional count of provided parking spaces. Rooms hold
 * a LevelKey string and an outer loop of edges.
 */
using System.Collections.Generic;
using GalveTec.Contracts.Geometry;

namespace GalveTec.Core.Regulation;

public sealed record RegulationParcel(
    double? ParcelAreaM2,
    double? Taks,
    double? Kaks);

/// <summary>
/// GrossByBlock defaults to null, so levels without per-block figures need not pass it.
/// </summary>
public sealed record RegulationLevel(
    string Key,
    string Name,
    LevelKind Kind,
    int Order,
    double? GrossAreaM2,
    IReadOnlyDictionary<string, double>? GrossByBlock = null);

public sealed record RoomEdge(
    Point2D Start,
    Point2D End,
    double OffsetMm);

/// <summary>
/// The last three values default to null, so a room can be built from the first eight values alone.
/// </summary>
public sealed record RegulationRoom(
    string Key,
    string Name,
    string LevelKey,
    string UnitNo,
    string UnitKind,
    string KindKey,
    double NetAreaM2,
    IReadOnlyList<RoomEdge> OuterLoop,
    int? BedroomOverride = null,
    string? Block = null,
    string? Entrance = null);

public sealed record RegulationInput(
    RegulationParcel Parcel,
    IReadOnlyList<RegulationLevel> Levels,
    IReadOnlyList<RegulationRoom> Rooms,
    int? ParkingSpacesProvided = null);
