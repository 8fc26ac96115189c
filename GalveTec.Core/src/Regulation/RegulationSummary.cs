/*
 * Immutable summary rows for regulation reports: one per level with area figures and its deduction
 * rows, one per unit with its area breakdown and room lists. Unit rows also build a hyphen-joined
 * label.
 */
using System.Collections.Generic;
using System.Linq;

namespace GalveTec.Core.Regulation;

/// <summary>
/// Per-level summary row.
/// </summary>
public sealed record LevelRow(
    string LevelKey,
    string LevelName,
    string Block,
    LevelKind Kind,
    double GrossM2,
    double RoomsGrossSumM2,
    double EmsalIncludedM2,
    double ThirtyPercentM2,
    double? FootprintM2,
    double CommonAreaM2,
    IReadOnlyList<DeductionRow> Deductions);

/// <summary>
/// Per-unit summary row.
/// </summary>
public sealed record UnitRow(
    string UnitNo,
    string Block,
    string Entrance,
    string LevelName,
    string UnitKind,
    bool IsResidential,
    int Bedrooms,
    string RoomLabel,
    double NetM2,
    double GrossM2,
    double AnnexNetM2,
    double AnnexGrossM2,
    double TotalGrossM2,
    double CommonShareM2,
    double GeneralGrossM2,
    double BalconyM2,
    IReadOnlyList<string> RoomKeys,
    IReadOnlyList<string> BedroomRooms)
{
    /// <summary>
    /// Recomputed on each access, so a copy made with a `with` expression gets a matching label.
    /// </summary>
    public string Label => LabelOf(Block, Entrance, UnitNo);

    /// <summary>
    /// Empty parts are dropped before joining, so ("A", "", "5") gives "A-5", and all-empty parts
    /// give an empty string.
    /// </summary>
    public static string LabelOf(string block, string entrance, string unitNo) =>
        string.Join("-", new[] { block, entrance, unitNo }.Where(p => p.Length > 0));
}
