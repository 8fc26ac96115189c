using System.Collections.Generic;
using GalveTec.Contracts.Localization;

namespace GalveTec.Core.Regulation;

/// <summary>Denetim bulgusu: <see cref="Code"/> makine için, <see cref="Message"/> çok dilli metin, <see cref="Basis"/> varsa dayanak.</summary>
public sealed record Finding(
    FindingSeverity Severity,
    string Code,
    LocalizedText Message,
    string? Basis,
    IReadOnlyList<string>? ElementKeys = null);

/// <summary>Hesabın oda başına sonucu.</summary>
public sealed record RoomDetail(
    string? RoomKey,
    string? RoomName,
    string? LevelName,
    string? UnitNo,
    string KindLabel,
    double NetM2,
    double GrossM2,
    bool HasGeometry);

/// <summary>Emsal dökümündeki tek satır.</summary>
public sealed record DeductionRow(
    string KindKey,
    string KindLabel,
    EmsalStatus Emsal,
    bool CountsTowardsThirtyPercent,
    double AreaM2,
    IReadOnlyList<string> RoomKeys);
