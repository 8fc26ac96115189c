namespace GalveTec.Contracts.Commands;

/// <summary>
/// Revit-free view groups a command can be limited to; the adapter maps each Revit view type onto
/// one of them (plans of all kinds fall into PlanLike).
/// </summary>
public enum ViewKind
{
    Any,
    PlanLike,
    Section,
    Elevation,
    ThreeDView,
    Drafting,
    Schedule,
    Sheet,
    Other,
}
