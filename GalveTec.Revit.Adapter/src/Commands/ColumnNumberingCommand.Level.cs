using Autodesk.Revit.DB;

namespace GalveTec.Revit.Adapter.Commands;

public sealed partial class ColumnNumberingCommand
{
    /// <summary>
    /// The column's base level: its own level id, else its base level parameter; null when
    /// neither names a level.
    /// </summary>
    private static Level? ResolveLevel(Document document, Element element)
        => document.GetElement(element.LevelId) as Level
            ?? (element.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM)?.AsElementId() is { } baseLevelId
                ? document.GetElement(baseLevelId) as Level
                : null);
}
