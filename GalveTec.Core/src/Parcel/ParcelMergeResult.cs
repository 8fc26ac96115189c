using System;
using System.Collections.Generic;

namespace GalveTec.Core.Parcel;

/// <summary>
/// A GAP: a spatial discontinuity — two merged parcels that do NOT form one seamless
/// surface (their boundaries don't share an edge vertex-for-vertex). Reported with the
/// gap width (the distance), and surfaced to the UI for marker-visual highlighting + a
/// manual close before save.
/// </summary>
public sealed record ParcelGap(string First, string Second, double DistanceM);

/// <summary>
/// Outcome of <see cref="ParcelMerger.Merge"/>. When TWO or more parcels are selected,
/// the merged surface is ALWAYS produced — gaps are REPORTED, NOT refused. A surveyor legitimately
/// merges parcels with remainder / right-of-way / non-contiguous areas, so the system's job is to
/// DETECT and surface the spatial gaps, NOT to block the merge.
/// Only structural failures (&lt;2 parcels, duplicate id, non-areal) block.
/// </summary>
public sealed record ParcelMergeResult(
    ParcelPlan? Plan,
    ParcelMergeError Error,
    string? Detail,
    int RemovedSharedEdges = 0)
{
    /// <summary>
    /// Detected SPATIAL GAPS in the merged plan. Surfaced as MARKERS only, not as line objects.
    /// A renderer/validator reads this list; the user closes/dismisses each gap's marker.
    /// </summary>
    public IReadOnlyList<ParcelGap> Gaps { get; init; } = Array.Empty<ParcelGap>();

    /// <summary>True iff a plan was produced and no error was reported; gaps are ignored.</summary>
    public bool IsValid => Error == ParcelMergeError.None && Plan is not null;

    /// <summary>
    /// Builds a result with no plan, so IsValid is false for any failure. RemovedSharedEdges falls
    /// back to 0 and Gaps stays the empty array, so a failed result never reports gaps. Passing
    /// ParcelMergeError.None here would still give an invalid result, because IsValid also requires
    /// a plan. Detail is optional and may be null when the error code says enough.
    /// </summary>
    internal static ParcelMergeResult Failed(ParcelMergeError error, string? detail = null) =>
        new(null, error, detail);
}
