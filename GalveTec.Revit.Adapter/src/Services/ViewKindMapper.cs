/*
 * Maps a Revit view type onto the coarser ViewKind of the command contracts: the four plan types
 * become PlanLike, the three schedule types become Schedule, and any type not listed falls to
 * Other.
 */
using Autodesk.Revit.DB;

using GalveTec.Contracts.Commands;

namespace GalveTec.Revit.Adapter.Services;

public static class ViewKindMapper
{
    public static ViewKind Map(ViewType viewType)
    {
        return viewType switch
        {
            ViewType.FloorPlan or ViewType.CeilingPlan or ViewType.EngineeringPlan or ViewType.AreaPlan =>
                ViewKind.PlanLike,
            ViewType.Section => ViewKind.Section,
            ViewType.Elevation => ViewKind.Elevation,
            ViewType.ThreeD => ViewKind.ThreeDView,
            ViewType.DraftingView => ViewKind.Drafting,
            ViewType.Schedule or ViewType.ColumnSchedule or ViewType.PanelSchedule => ViewKind.Schedule,
            ViewType.DrawingSheet => ViewKind.Sheet,
            _ => ViewKind.Other
        };
    }
}
