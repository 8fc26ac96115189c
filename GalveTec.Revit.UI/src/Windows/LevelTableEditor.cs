using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Core.Levels;

namespace GalveTec.Revit.UI.Windows;

/// <summary>
/// Shell-side editor for the level table settings ("level-table"): one table form for the whole batch.
/// </summary>
internal sealed class LevelTableEditor : ICommandEditor
{
    public bool Show(object? settings, LocalizedText title, AppLanguage language, nint ownerWindow)
    {
        // Any other settings type opens no window and returns false, the same result as a
        // cancelled dialog.
        return settings is LevelTableSettings table && LevelTableWindow.ShowFor(table, title, language, ownerWindow);
    }
}
