using Autodesk.Revit.DB;
using GalveTec.Contracts.Library;
using GalveTec.Contracts.Localization;

namespace GalveTec.Revit.Adapter.Services;

/// <summary>
/// Reads the host's OWN valid element types (duvar tipleri, kapı, pencere,
/// kolon ailesi tipleri). Built-in Revit types are used EXACTLY as they ship;
/// nothing is invented or renamed.
/// </summary>
public static class LibraryCatalog
{
    public static IReadOnlyList<LibraryItem> GetItems(Document document, string categoryKey,
        AppLanguage language)
    {
        // An unknown category key yields an empty list rather than an error, so callers can pass
        // any key.
        return categoryKey switch
        {
            "walls" => WallTypes(document, language),
            "doors" => Symbols(document, BuiltInCategory.OST_Doors, categoryKey, language),
            "windows" => Symbols(document, BuiltInCategory.OST_Windows, categoryKey, language),
            "columns" => Columns(document, language),
            _ => new List<LibraryItem>()
        };
    }

    public static ElementType? Resolve(Document document, LibraryItem item)
    {
        // A key that is not a whole number resolves to null; a parsed id of an element that is not
        // an ElementType also gives null through the cast.
        if (!long.TryParse(item.ElementKey, out var id)) return null;
        return document.GetElement(new ElementId(id)) as ElementType;
    }

    private static List<LibraryItem> WallTypes(Document document, AppLanguage language)
    {
        // Only Basic walls are listed; curtain and stacked kinds are left out.
        return new FilteredElementCollector(document)
            .OfClass(typeof(WallType))
            .Cast<WallType>()
            .Where(type => type.Kind == WallKind.Basic)
            .OrderBy(type => type.Name, StringComparer.CurrentCulture)
            .Select(type => new LibraryItem(
                "walls", type.Id.Value.ToString(), type.Name, WallDetail(type, language)))
            .ToList();
    }

    private static string WallDetail(WallType type, AppLanguage language)
    {
        // Thickness and layer count read from the host's own compound
        // structure; nothing here is invented for the listing.
        var structure = type.GetCompoundStructure();
        // A wall type with no compound structure gets an empty detail string instead of a width.
        if (structure is null) return "";
        // Feet to mm, then divided by 10 for cm: a 0.5 ft wall is 152.4 mm, shown as "15.24 cm".
        var cm = UnitConversion.FeetToMm(structure.GetWidth()) / 10;
        var layers = structure.LayerCount;
        return language == AppLanguage.English
            ? $"{cm:0.##} cm · {layers} layers"
            : $"{cm:0.##} cm · {layers} katman";
    }

    private static List<LibraryItem> Columns(Document document, AppLanguage language)
    {
        var architectural = Symbols(
            document, BuiltInCategory.OST_Columns, "columns", language);
        var structural = Symbols(
            document, BuiltInCategory.OST_StructuralColumns, "columns", language);
        // Structural and architectural columns share the "columns" key and are merged, then
        // re-sorted by the combined display name so the two sources interleave.
        return structural.Concat(architectural)
            .OrderBy(item => item.Name, StringComparer.CurrentCulture)
            .ToList();
    }

    private static List<LibraryItem> Symbols(Document document, BuiltInCategory category,
        string categoryKey, AppLanguage language)
    {
        // Sorted by family then type, so the display name "Family · Type" groups types under their
        // family.
        return new FilteredElementCollector(document)
            .OfCategory(category)
            .OfClass(typeof(FamilySymbol))
            .Cast<FamilySymbol>()
            .OrderBy(symbol => symbol.FamilyName, StringComparer.CurrentCulture)
            .ThenBy(symbol => symbol.Name, StringComparer.CurrentCulture)
            .Select(symbol => new LibraryItem(
                categoryKey,
                symbol.Id.Value.ToString(),
                $"{symbol.FamilyName} · {symbol.Name}",
                SymbolDetail(symbol, language)))
            .ToList();
    }

    private static string SymbolDetail(FamilySymbol symbol, AppLanguage language)
    {
        // Width and height from the door, window or generic size the type carries; a side with no
        // positive value is left out, and neither gives an empty detail as for walls.
        var english = language == AppLanguage.English;
        var parts = new List<string>();
        if (ReadCm(symbol, BuiltInParameter.DOOR_WIDTH, BuiltInParameter.WINDOW_WIDTH, BuiltInParameter.GENERIC_WIDTH) is { } width)
            parts.Add((english ? "W " : "G ") + width.ToString("0.##"));
        if (ReadCm(symbol, BuiltInParameter.DOOR_HEIGHT, BuiltInParameter.WINDOW_HEIGHT, BuiltInParameter.GENERIC_HEIGHT) is { } height)
            parts.Add((english ? "H " : "Y ") + height.ToString("0.##"));
        return parts.Count == 0 ? "" : string.Join(" × ", parts) + " cm";
    }

    private static double? ReadCm(FamilySymbol symbol, params BuiltInParameter[] parameters)
    {
        // Built-in family-type sizes are feet-native values; the one
        // conversion point is UnitConversion.
        foreach (var p in parameters)
        {
            var parameter = symbol.get_Parameter(p);
            // Parameters that are missing, not numeric or unset are skipped, and the next listed
            // parameter is tried.
            if (parameter is null || parameter.StorageType != StorageType.Double ||
                !parameter.HasValue) continue;
            var cm = UnitConversion.FeetToMm(parameter.AsDouble()) / 10;
            // Zero or negative sizes are treated as absent, so the first positive value wins; null
            // means none of the parameters gave one.
            if (cm > 0) return cm;
        }
        return null;
    }
}
