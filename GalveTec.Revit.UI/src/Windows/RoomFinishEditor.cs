using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Core.RoomFinishes;

namespace GalveTec.Revit.UI.Windows;

/// <summary>
/// Editor for the room finish settings: the rules, the table and the materials in one window.
/// </summary>
internal sealed class RoomFinishEditor : ICommandEditor
{
    /// <summary>
    /// Any other settings type returns false without opening a window, the same result as a cancel.
    /// </summary>
    public bool Show(object? settings, LocalizedText title, AppLanguage language, nint ownerWindow) =>
        settings is RoomFinishSettings model
        && RoomFinishWindow.ShowFor(model, title, language, ownerWindow);
}
