namespace GalveTec.Contracts.Commands;

/// <summary>
/// Revit-independent command availability hints.
///
/// Keep this deliberately broad: every command can choose to ignore flags.
/// </summary>
public sealed record CommandAvailability(
    bool RequiresActiveDocument = true,
    bool RequiresSelection = false,
    ViewKind AllowedViews = ViewKind.Any,
    bool ModifiesDocument = true,
    bool SuppressRevitWarnings = false);

/// <summary>
/// Explicit empty settings marker for commands without UI/settings.
/// </summary>
public sealed class EmptySettings
{
    /// <summary>
    /// A single shared instance stands in for commands that take no settings, so no per-call
    /// allocation is needed.
    /// </summary>
    public static readonly EmptySettings Instance = new();
}
