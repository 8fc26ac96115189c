/*
 * Places a text note beside a building outline on a site plan. Place looks for a plan view whose
 * name contains one of the site names, falls back to the active view only if that is a plan, and
 * then takes the document's default text note type. If both are found, it puts the note to the
 * right of the outline's extent, scaled by the view's scale. Otherwise the returned Placement has
 * no note. TextNote.Create changes the document, so Place must run inside an open transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace GalveTec.Revit.Adapter.Services;

public static class SitePlanNote
{
    /// <summary>
    /// The order of these names sets the priority: Rank returns the array index, so a plan whose
    /// name contains "vaziyet" sorts before one whose name contains "site".
    /// </summary>
    private static readonly string[] SiteViewNames = ["vaziyet", "site"];

    /// <summary>
    /// TextNote yalnızca bir plan görünümüne bağlanır. Adında vaziyet/site geçen bir
    /// plan yoksa etkin görünüm plan ise o kullanılır; o da değilse not konmaz.
    /// </summary>
    public static Placement Place(Document document, View activeView, IReadOnlyList<XYZ> outlineFeet,
        string text)
    {
        var view = FindSiteView(document) ?? (activeView is ViewPlan ? activeView : null);
        if (view is null)
            return new Placement(default, null);

        var typeId = document.GetDefaultElementTypeId(ElementTypeGroup.TextNoteType);
        if (typeId == ElementId.InvalidElementId)
            return new Placement(default, view);

        // An empty outline makes Max throw. maxX and maxY can come from different points, so the
        // anchor is the corner of the outline's bounding box.
        var maxX = outlineFeet.Max(p => p.X);
        var maxY = outlineFeet.Max(p => p.Y);
        // The offset is 30 mm on paper, scaled to the model. At a scale of 200 it is 6000 mm, or
        // about 19.69 ft. The Max keeps the factor at least 1.
        var offset = UnitConversion.MmToFeet(30.0 * Math.Max(view.Scale, 1));
        var position = new XYZ(maxX + offset, maxY, 0);

        var note = TextNote.Create(document, view.Id, position, text, typeId);
        return new Placement(note, view);
    }

    private static View FindSiteView(Document document)
    {
        return new FilteredElementCollector(document)
            .OfClass(typeof(ViewPlan))
            .OfType<ViewPlan>()
            .Where(view => !view.IsTemplate)
            .OrderBy(view => Rank(view.Name))
            .FirstOrDefault(view => Rank(view.Name) < SiteViewNames.Length);
    }

    /// <summary>
    /// Case-insensitive: "Site Plan" gets 1, and a name with no match gets 2.
    /// </summary>
    private static int Rank(string name)
    {
        for (var i = 0; i < SiteViewNames.Length; i++)
            if (name.Contains(SiteViewNames[i], StringComparison.OrdinalIgnoreCase))
                return i;
        return SiteViewNames.Length;
    }

    public sealed record Placement(TextNote Note, View View);
}
