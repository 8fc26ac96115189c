/*
 * Connects the generic command-editor call to the roll layout window, opening it only for roll
 * layout settings.
 */
using System;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Core.RollSheet;

namespace GalveTec.Revit.UI.Windows;

internal sealed class RollLayoutEditor : ICommandEditor
{
    public bool Show(object settings, LocalizedText title, AppLanguage language, IntPtr ownerWindow)
    {
        // Null or any other settings type returns false without opening the window; otherwise
        // ShowFor's result is returned.
        return settings is RollLayoutSettings typed && RollLayoutWindow.ShowFor(typed, title, language, ownerWindow);
    }
}
