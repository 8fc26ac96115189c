using System.Collections.Generic;
using GalveTec.Contracts.Geometry;

namespace GalveTec.Core.ColumnNumbering;

/// <summary>Numaralanacak kolon: anahtar, mevcut mark, plan konumu ve kat bilgisi.</summary>
public sealed record ColumnInput(
    string Key,
    string CurrentMark,
    Point2D Location,
    string LevelName,
    double LevelElevationMm);

/// <summary>Bir kolona verilen yeni mark.</summary>
public sealed record ColumnAssignment(
    string Key,
    string LevelName,
    string CurrentMark,
    string NewMark);

/// <summary>Kat adında geçen anahtar kelimelere karşılık gelen kat kodu.</summary>
public sealed record FloorCodeRule(IReadOnlyList<string> Keywords, string Code);
