using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Revit.Adapter.Framework;

/// <summary>
/// Komutun CommandAvailability ipuçlarını etkin belge ve görünüme karşı denetler;
/// komut yürütücüsü lisans kapısından sonra bunu sorar.
/// </summary>
public static class CommandAvailabilityCheck
{
    /// <summary>The reason the command may not run in this context, or null.</summary>
    public static LocalizedText? Refusal(IGalveTecCommand command, IRevitCommandContext context)
    {
        var availability = command.Availability;
        var document = context.Document;
        if (!availability.RequiresActiveDocument)
            return null;
        if (document == null)
            return new LocalizedText("Önce bir proje açın.", "Open a project first.");
        if (availability.ModifiesDocument && (document.IsFamilyDocument || document.IsReadOnly))
            return new LocalizedText("Bu komut yalnızca düzenlenebilir bir proje dosyasında çalışır.",
                "This command only runs in an editable project file.");
        if (availability.RequiresSelection && context.UiDocument?.Selection.GetElementIds().Count == 0)
            return new LocalizedText("Önce öğe seçin.", "Select elements first.");
        var viewType = document.ActiveView?.ViewType;
        return availability.AllowedViews == ViewKind.Any || viewType is { } type && ViewKindMapper.Map(type) == availability.AllowedViews
            ? null
            : new LocalizedText("Bu komut etkin görünümde çalışmaz.", "This command does not run in the active view.");
    }
}
