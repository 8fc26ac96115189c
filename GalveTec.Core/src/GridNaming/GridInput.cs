/*
 * Immutable input for one grid: its key, its current name and its 2D line.
 */
using GalveTec.Contracts.Geometry;

namespace GalveTec.Core.GridNaming;

public sealed record GridInput(string Key, string CurrentName, Line2D Line);
