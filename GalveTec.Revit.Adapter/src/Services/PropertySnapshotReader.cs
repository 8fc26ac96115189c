/*
 * Builds a snapshot of the Revit selection for a property panel, and changes the type of the
 * selected elements. Read picks what to show: the active view when nothing is selected, otherwise
 * the resolved selected elements up to a limit. ReadTypes collects the shared current type and the
 * valid replacement types, each with a small PNG preview kept in a static cache. ReadGroups keeps
 * only the parameters found on every element, buckets them by parameter group and marks values
 * that differ. ChangeType takes a type key in the form ToOption produces and applies it in a
 * single transaction.
 */
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.ElementProperties;
using GalveTec.Contracts.Localization;
using GalveTec.Core.ElementProperties;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace GalveTec.Revit.Adapter.Services;

public static class PropertySnapshotReader
{
    /// <summary>
    /// Selections larger than this produce only a message, which caps how many elements the
    /// per-parameter comparison in ReadGroups walks through.
    /// </summary>
    public const int MaxElements = 500;
    private const int PreviewSize = 40;
    /// <summary>
    /// A null value is cached too, so a type with no preview, or one whose preview failed, is not
    /// rendered again.
    /// </summary>
    private static readonly Dictionary<(string Project, long TypeId), byte[]?> PreviewCache = [];

    public static PropertySnapshot Read(UIDocument uiDocument, ParameterDictionary dictionary, AppLanguage language, Action<string, string, string>? reportUnknown = null)
    {
        var document = uiDocument?.Document;
        if (document is null) return PropertySnapshot.WithMessage(Text(language, "Önce bir proje açın.", "Open a project first."));
        var ids = uiDocument!.Selection.GetElementIds();
        List<Element> elements;
        string title;
        // With an empty selection the active view itself becomes the single element, so the panel
        // shows view properties.
        if (ids.Count == 0)
        {
            if (uiDocument.ActiveView is null) return PropertySnapshot.WithMessage(Text(language, "Etkin görünüm yok.", "No active view."));
            elements = [uiDocument.ActiveView];
            title = $"{ViewKindTitle(document, uiDocument.ActiveView, dictionary)}: {uiDocument.ActiveView.Name}";
        }
        else
        {
            if (ids.Count > MaxElements) return PropertySnapshot.WithMessage(Text(language, $"{ids.Count} eleman seçili. Ortak özellikler en fazla {MaxElements} eleman için gösterilir.", $"{ids.Count} elements selected. Common properties are shown for up to {MaxElements} elements."));
            // Ids that no longer resolve to an element are dropped; if none are left, a message is
            // returned instead.
            elements = ids.Select(document.GetElement).Where(e => e is not null).ToList();
            if (elements.Count == 0) return PropertySnapshot.WithMessage(Text(language, "Seçim okunamadı.", "Selection could not be read."));
            var categories = elements.Select(e => e.Category?.Name ?? "").Distinct().ToList();
            // For example, three walls give the translated category name with "(3)". Mixed
            // categories, or a single unnamed or null category, give "Common (3)".
            title = categories.Count == 1 && categories[0].Length > 0 ? $"{dictionary.Text(categories[0])} ({elements.Count})" : Text(language, $"Ortak ({elements.Count})", $"Common ({elements.Count})");
        }
        var (type, types) = ReadTypes(document, elements, dictionary);
        var groups = ReadGroups(document, elements, dictionary, language, reportUnknown);
        return new PropertySnapshot(title, type, types, groups);
    }

    public static bool ChangeType(Document document, ICollection<ElementId> elementIds, string typeKey, string transactionName)
    {
        // The key is the decimal id string from ToOption. An unparsable key, an empty id set or a
        // type not valid for these elements returns false before any transaction starts.
        if (!long.TryParse(typeKey, out var raw)) return false;
        var type = new ElementId(raw);
        if (elementIds.Count == 0 || !Element.IsValidType(document, elementIds, type)) return false;
        return TransactionRunner.RunSingle(document, transactionName, () =>
        {
            Element.ChangeTypeId(document, elementIds, type);
            return ExecutionResult.Ok(new LocalizedText("", ""));
        }).Success;
    }

    private static (TypeOption? Current, IReadOnlyList<TypeOption> Types) ReadTypes(Document document, IReadOnlyList<Element> elements, ParameterDictionary dictionary)
    {
        // A current type is reported only when every element shares one valid type id; two walls
        // of different types give a null current, but the list of choices is still built.
        var currentIds = elements.Select(e => e.GetTypeId()).Distinct().ToList();
        var current = currentIds.Count == 1 && currentIds[0] != ElementId.InvalidElementId ? document.GetElement(currentIds[0]) as ElementType : null;
        ICollection<ElementId> valid;
        try
        {
            // A single element asks for its own valid types, while several ask for types valid for
            // all of them together. A Revit API exception leaves the list empty, so no type
            // choices are offered.
            valid = elements.Count == 1 ? elements[0].GetValidTypes() : Element.GetValidTypes(document, [.. elements.Select(e => e.Id)]);
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException)
        {
            valid = Array.Empty<ElementId>();
        }
        // Ids that are not element types are dropped, and the list is sorted by family name, then
        // type name, in the current culture.
        var types = valid.Select(document.GetElement).OfType<ElementType>()
            .Select(type => ToOption(document, type, dictionary))
            .OrderBy(o => o.FamilyName, StringComparer.CurrentCulture)
            .ThenBy(o => o.TypeName, StringComparer.CurrentCulture)
            .ToList();
        return (current is null ? null : ToOption(document, current, dictionary), types);
    }

    private static TypeOption ToOption(Document document, ElementType type, ParameterDictionary dictionary)
    {
        return new TypeOption(type.Id.Value.ToString(), dictionary.Text(type.FamilyName), type.Name, Preview(document, type));
    }

    private static byte[]? Preview(Document document, ElementType type)
    {
        // Saved documents are keyed by path and unsaved ones by title, so equal type ids in
        // different documents get separate entries.
        var key = (document.PathName.Length > 0 ? document.PathName : document.Title, type.Id.Value);
        if (PreviewCache.TryGetValue(key, out var cached)) return cached;
        byte[]? data = null;
        try
        {
            // Any exception while rendering or encoding leaves data null, and that null is still
            // cached below.
            using var bitmap = type.GetPreviewImage(new System.Drawing.Size(PreviewSize, PreviewSize));
            if (bitmap is not null)
            {
                using var stream = new MemoryStream();
                bitmap.Save(stream, ImageFormat.Png);
                data = stream.ToArray();
            }
        }
        catch (Exception)
        {
        }
        PreviewCache[key] = data;
        return data;
    }

    private static IReadOnlyList<PropertyGroup> ReadGroups(Document document, IReadOnlyList<Element> elements, ParameterDictionary dictionary, AppLanguage language, Action<string, string, string>? reportUnknown)
    {
        // The first element's ordered parameters set both the row order and the group order,
        // because groups are added as they first appear.
        var ordered = elements[0].GetOrderedParameters();
        // Each later element's parameters keyed by ParameterKey; if one element has two parameters
        // with the same key, e.g. two non-shared parameters of the same name, the first is kept.
        var maps = elements.Skip(1).Select(e => e.Parameters.Cast<Parameter>().GroupBy(ParameterKey).ToDictionary(g => g.Key, g => g.First())).ToList();
        var groups = new List<(string Key, string Title, List<PropertyRow> Rows)>();
        foreach (var parameter in ordered)
        {
            var key = ParameterKey(parameter);
            var matches = new List<Parameter>(maps.Count);
            var include = true;
            // Stops at the first element that lacks the key, so the parameter is shown only when
            // every selected element has it.
            foreach (var other in maps)
            {
                if (!other.TryGetValue(key, out var match))
                {
                    include = false;
                    break;
                }
                matches.Add(match);
            }
            if (!include) continue;
            var definition = parameter.Definition;
            var builtIn = definition is InternalDefinition i && i.BuiltInParameter != BuiltInParameter.INVALID ? i.BuiltInParameter.ToString() : null;
            var groupId = definition.GetGroupTypeId();
            var groupKey = groupId?.TypeId ?? "";
            // Parameters with no group id, or an empty one, fall under the title "Other" with an
            // empty group key.
            var groupTitle = groupId is null || groupId.Empty() ? "Other" : LabelUtils.GetLabelForGroup(groupId);
            var name = dictionary.Name(builtIn, definition.Name);
            // Called for each row whose name the dictionary does not know, with the built-in name,
            // definition name and group key.
            if (reportUnknown is not null && !dictionary.Knows(builtIn, definition.Name)) reportUnknown(builtIn!, definition.Name, groupKey);
            var (value, kind) = ReadValue(document, parameter, dictionary);
            // Compares display strings, so 3000 and 3000 match, while a single 3500 turns the row
            // into "<varies>" and sets the different flag.
            var different = matches.Any(o => ReadValue(document, o, dictionary).Value != value);
            // A missing bucket comes back as the default tuple with null Rows, which is what the
            // next line checks before appending a new group.
            var bucket = groups.FirstOrDefault(g => g.Key == groupKey);
            if (bucket.Rows is null) groups.Add(bucket = (groupKey, dictionary.Group(groupKey, groupTitle), []));
            // The row id is the built-in enum name, else the shared GUID, else the definition
            // name. The read-only flag comes from the first element only.
            bucket.Rows.Add(new PropertyRow(builtIn ?? (parameter.IsShared ? parameter.GUID.ToString() : definition.Name), name, different ? Text(language, "<farklı>", "<varies>") : value, kind, parameter.IsReadOnly, different));
        }
        var result = new List<PropertyGroup>();
        result.AddRange(groups.Select(g => new PropertyGroup(g.Key, g.Title, g.Rows)));
        return result;
    }

    private static (string Value, PropertyValueKind Kind) ReadValue(Document document, Parameter parameter, ParameterDictionary dictionary)
    {
        // Yes/No values become "1" or "0", so comparisons skip localized text; any integer other
        // than 1 reads as "0".
        if (parameter.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
            return (parameter.AsInteger() == 1 ? "1" : "0", PropertyValueKind.YesNo);
        // Integers use their formatted text or the raw number, translated. Invalid or negative ids
        // use translated formatted text, and other ids use the referenced element's name. Strings
        // are shown raw, and other storage uses the formatted value.
        return parameter.StorageType switch
        {
            StorageType.Integer => (dictionary.Text(parameter.AsValueString() ?? parameter.AsInteger().ToString()), PropertyValueKind.Text),
            StorageType.ElementId => parameter.AsElementId() is var id && (id == ElementId.InvalidElementId || id.Value < 0) ?
                (dictionary.Text(parameter.AsValueString() ?? ""), PropertyValueKind.Text) :
                (document.GetElement(id)?.Name ?? parameter.AsValueString() ?? "", PropertyValueKind.Text),
            StorageType.String => (parameter.AsString() ?? "", PropertyValueKind.Text),
            _ => (parameter.AsValueString() ?? "", PropertyValueKind.Text)
        };
    }

    private static string ParameterKey(Parameter parameter)
    {
        // Built-in, shared and plain parameters get distinct prefixes, so the same parameter
        // matches across elements while equal names of different kinds do not.
        if (parameter.Definition is InternalDefinition i && i.BuiltInParameter != BuiltInParameter.INVALID) return $"bip:{(int)i.BuiltInParameter}";
        return parameter.IsShared ? $"shared:{parameter.GUID}" : $"name:{parameter.Definition.Name}";
    }

    private static string ViewKindTitle(Document document, View view, ParameterDictionary dictionary)
    {
        var type = document.GetElement(view.GetTypeId()) as ElementType;
        // Uses the view type's family name, or the ViewType enum name when there is none, passed
        // through the dictionary.
        return dictionary.Text(string.IsNullOrEmpty(type?.FamilyName) ? view.ViewType.ToString() : type!.FamilyName);
    }

    /// <summary>
    /// Any language other than Turkish gets the English text.
    /// </summary>
    private static string Text(AppLanguage language, string tr, string en) => language == AppLanguage.Turkish ? tr : en;
}
