using System.Collections.Generic;

namespace GalveTec.Core.InteriorDimensioning
{
    public enum InteriorDimensionMode
    {
        RoomsOnly,
        ChainsOnly,
        Both,
    }

    /// <summary>Which wall face the interior dimensions measure to.</summary>
    public enum InteriorFaceKind
    {
        WallFace,
        FinishFace,
    }

    /// <summary>The direction a wall runs in plan: Horizontal along X, Vertical along Y.</summary>
    public enum WallAxis
    {
        Horizontal,
        Vertical,
    }

    /// <summary>What a detail point marks; at one position the default (Opening) is kept.</summary>
    public enum DetailPointKind
    {
        Opening,
        WallEnd,
    }

    public enum InteriorDimensionKind
    {
        RoomWidth,
        RoomDepth,
        OpeningDetail,
        Chain,
        ChainDetail,
    }

    public enum InteriorSkipReason
    {
        NoWallFound,
    }

    /// <summary>One planned dimension: its faces in order along the line at LineMm.</summary>
    public sealed record InteriorDimension(
        InteriorDimensionKind Kind,
        string RoomKey,
        string RoomName,
        bool MeasuresAlongX,
        double LineMm,
        IReadOnlyList<FaceHit> Faces)
    {
        /// <summary>From the first face to the last; 0 with fewer than two faces.</summary>
        public double TotalMm => Faces.Count < 2 ? 0 : Faces[^1].PositionMm - Faces[0].PositionMm;
    }

    /// <summary>A room that got no dimension, and why.</summary>
    public sealed record InteriorSkip(string RoomName, InteriorSkipReason Reason);

    public sealed record InteriorDimensionPlan(
        IReadOnlyList<InteriorDimension> Dimensions,
        IReadOnlyList<InteriorSkip> Skipped);
}
