/*
 * Snapshot of the project's rooms, selected room keys, unplaced room count and active view state.
 */
using System.Collections.Generic;

namespace GalveTec.Core.RoomFinishes
{
    public sealed record RoomFinishProject(
        IReadOnlyList<RoomInput> Rooms,
        ISet<string> SelectedKeys,
        int UnplacedCount,
        string ActiveViewName,
        bool ActiveViewIsFloorPlan);
}
