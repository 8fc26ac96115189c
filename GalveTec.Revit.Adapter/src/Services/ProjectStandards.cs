using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using ApplicationException = Autodesk.Revit.Exceptions.ApplicationException;

namespace GalveTec.Revit.Adapter.Services;

/// <summary>
/// Copies the pack's standard types and view templates from a standards project into a document.
/// </summary>
public static class ProjectStandards
{
    /// <summary>Prefix of the pack's own types and families.</summary>
    public const string Prefix = "WF_";

    public const string FileName = "GalveTec-Standart.rvt";

    /// <summary>The standards project in the user's roaming library folder.</summary>
    public static string UserLibraryPath =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GalveTec", "Library", FileName);

    /// <summary>
    /// The first standards project found in the user, machine-wide and add-in content folders;
    /// null when none of them exists.
    /// </summary>
    public static string? FindSourceFile()
    {
        // The search order sets priority: the user's own copy first, then the machine-wide copy,
        // then the copy shipped with the add-in.
        return new[]
            {
                UserLibraryPath,
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "GalveTec", "Library", FileName),
                Path.Combine(Path.GetDirectoryName(typeof(ProjectStandards).Assembly.Location) ?? string.Empty,
                    "Content", FileName),
            }
            .FirstOrDefault(File.Exists);
    }

    /// <summary>
    /// The types of <paramref name="document"/> whose name or family name starts with
    /// <paramref name="prefix"/>, optionally together with every type that references one of them.
    /// </summary>
    public static List<ElementType> CollectTypes(Document document, string prefix, bool includeDependents)
    {
        var all = new FilteredElementCollector(document)
            .WhereElementIsElementType()
            .Cast<ElementType>()
            .ToList();

        var chosen = all
            .Where(type => StartsWith(SafeName(type), prefix) || StartsWith(SafeFamilyName(type), prefix))
            .ToDictionary(type => type.Id);

        if (includeDependents)
        {
            // Each pass can add types that reference types added in the pass before, so the loop
            // runs until one full pass adds nothing. For example, A references B and B has the
            // prefix: A joins in the first pass, and a type that references A joins in the second.
            bool changed = true;
            while (changed)
            {
                changed = false;
                foreach (var type in all)
                {
                    if (chosen.ContainsKey(type.Id) || !ReferencesAny(type, chosen))
                    {
                        continue;
                    }

                    chosen[type.Id] = type;
                    changed = true;
                }
            }
        }

        // Sorting by label gives a stable, culture-aware order for display, because dictionary
        // order is not defined.
        return chosen.Values.OrderBy(Label, StringComparer.CurrentCulture).ToList();
    }

    public static string Label(ElementType type)
    {
        string family = SafeFamilyName(type);
        string name = SafeName(type);
        // The family name is left out when it is empty or equal to the type name, so a label like
        // "WF_Wall · WF_Wall" never appears.
        return family.Length > 0 && !string.Equals(family, name, StringComparison.Ordinal)
            ? family + " · " + name
            : name;
    }

    /// <summary>The type a file would be checked against — same family, same name, same kind.</summary>
    public static ElementType? FindExisting(Document target, ElementType source)
    {
        string family = SafeFamilyName(source);
        string name = SafeName(source);
        // The runtime class is compared as well, so two types of different kinds that share a
        // family and type name do not match.
        Type kind = source.GetType();

        return new FilteredElementCollector(target).WhereElementIsElementType().Cast<ElementType>()
            .FirstOrDefault(type => type.GetType() == kind
                && string.Equals(SafeName(type), name, StringComparison.Ordinal)
                && string.Equals(SafeFamilyName(type), family, StringComparison.Ordinal));
    }

    /// <summary>
    /// The view templates of <paramref name="document"/> whose name starts with <paramref name="prefix"/>.
    /// </summary>
    public static List<View> CollectViewTemplates(Document document, string prefix)
    {
        return new FilteredElementCollector(document)
            .OfClass(typeof(View))
            .Cast<View>()
            .Where(v => v.IsTemplate && StartsWith(v.Name, prefix))
            .ToList();
    }

    /// <summary>
    /// A template is copied only when the file has no template of that name — the project may have
    /// been given one of its own.
    /// </summary>
    public static (List<string> Copied, List<string> Failed) CopyViewTemplates(
        Document source, IEnumerable<View> templates, Document target)
    {
        var copied = new List<string>();
        var failed = new List<string>();

        // Template names are compared ignoring case, so a template in the target whose name
        // differs only in case still blocks the copy.
        var existing = new FilteredElementCollector(target)
            .OfClass(typeof(View))
            .Cast<View>()
            .Where(v => v.IsTemplate)
            .Select(v => v.Name)
            .ToHashSet(StringComparer.CurrentCultureIgnoreCase);

        var options = new CopyPasteOptions();
        options.SetDuplicateTypeNamesHandler(new KeepDestinationTypes());

        foreach (View template in templates.Where(t => !existing.Contains(t.Name)))
        {
            try
            {
                ElementTransformUtils.CopyElements(source, new List<ElementId> { template.Id }, target, null, options);
                copied.Add("Görünüm şablonu: " + template.Name);
            }
            catch (ApplicationException error)
            {
                failed.Add("Görünüm şablonu " + template.Name + ": " + error.Message);
            }
        }

        return (copied, failed);
    }

    public static (List<string> Copied, List<string> Failed) Copy(
        Document source, IEnumerable<ElementType> types, Document target)
    {
        var copied = new List<string>();
        var failed = new List<string>();

        var options = new CopyPasteOptions();
        options.SetDuplicateTypeNamesHandler(new KeepDestinationTypes());

        // Families that appear during the paste under an existing name with a numeric suffix are
        // folded into the family they duplicate. A twin under a WF_ name is kept as it is.
        var familiesBefore = Families(target).ToDictionary(f => f.Id);

        foreach (ElementType type in types)
        {
            try
            {
                // Each type is copied on its own, so one failure is reported against that type and
                // does not abort the rest of the batch.
                ElementTransformUtils.CopyElements(source, new List<ElementId> { type.Id }, target, null, options);
                copied.Add(Label(type));
            }
            catch (ApplicationException error)
            {
                failed.Add(Label(type) + ": " + error.Message);
            }
        }

        // The merge runs once after every type has been pasted, so twins made by several copies
        // are handled in one pass.
        MergeDuplicateFamilies(target, familiesBefore);

        return (copied, failed);
    }

    private static void MergeDuplicateFamilies(Document target, Dictionary<ElementId, Family> familiesBefore)
    {
        // Family names are grouped first because two families from before the paste could share a
        // name; the first one found becomes the merge target.
        var byName = familiesBefore.Values
            .GroupBy(f => f.Name, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);

        // The new families are listed before the loop starts, because deleting twins inside the
        // loop would change the collection being walked.
        foreach (Family twin in Families(target).Where(f => !familiesBefore.ContainsKey(f.Id)).ToList())
        {
            // Only trailing digits are stripped, so "Door2" maps back to "Door"; a name that is
            // all digits strips to empty and finds no original.
            string strippedName = twin.Name.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
            // A name with no digit suffix, a name under the pack's prefix, or a stripped name with
            // no family from before the paste is left alone.
            if (strippedName.Length == twin.Name.Length || StartsWith(twin.Name, Prefix)
                || !byName.TryGetValue(strippedName, out Family original))
            {
                continue;
            }

            try
            {
                var symbolMap = SymbolMap(target, twin, original);
                // With an empty map there is nothing to repoint, and deleting the twin could leave
                // references pointing at a deleted family.
                if (symbolMap.Count == 0)
                {
                    continue;
                }

                // Every type parameter that points at a twin symbol moves to its counterpart, then the twin goes.
                foreach (Element element in new FilteredElementCollector(target).WhereElementIsElementType())
                {
                    foreach (Parameter parameter in element.Parameters)
                    {
                        // Read-only ElementId parameters are skipped, so those references still
                        // point at the twin, and the delete below may then throw.
                        if (parameter.StorageType == StorageType.ElementId
                            && !parameter.IsReadOnly
                            && symbolMap.TryGetValue(parameter.AsElementId(), out ElementId replacement))
                        {
                            parameter.Set(replacement);
                        }
                    }
                }

                // Deleting the family also deletes its symbols, so this has to come after every
                // reference has been moved to the original symbols.
                target.Delete(twin.Id);
            }
            catch (ApplicationException)
            {
                // leave the twin in place
            }
        }
    }

    private static Dictionary<ElementId, ElementId> SymbolMap(Document document, Family twin, Family original)
    {
        var originals = original.GetFamilySymbolIds()
            .Select(document.GetElement).OfType<FamilySymbol>().ToList();

        var map = new Dictionary<ElementId, ElementId>();
        if (originals.Count == 0)
        {
            return map;
        }

        foreach (FamilySymbol symbol in twin.GetFamilySymbolIds().Select(document.GetElement).OfType<FamilySymbol>())
        {
            // A twin symbol with no original of the same name falls back to the original family's
            // first symbol, so every twin symbol always gets a target.
            map[symbol.Id] = (originals.FirstOrDefault(o => o.Name == symbol.Name) ?? originals[0]).Id;
        }

        return map;
    }

    private static IEnumerable<Family> Families(Document document)
    {
        return new FilteredElementCollector(document).OfClass(typeof(Family)).Cast<Family>();
    }

    public static string SafeName(Element element)
    {
        // Some elements throw when their name is read; they get an empty name so that filtering
        // and sorting keep going.
        try { return element.Name ?? string.Empty; } catch (ApplicationException) { return string.Empty; }
    }

    public static string SafeFamilyName(ElementType type)
    {
        try { return type.FamilyName ?? string.Empty; } catch (ApplicationException) { return string.Empty; }
    }

    public static bool StartsWith(string text, string prefix)
    {
        // An empty prefix matches nothing, not everything, and the match ignores case.
        return prefix.Length > 0 && text.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
    }

    private static bool ReferencesAny(ElementType type, Dictionary<ElementId, ElementType> chosen)
    {
        try
        {
            foreach (Parameter parameter in type.Parameters)
            {
                if (parameter.StorageType != StorageType.ElementId)
                {
                    continue;
                }

                ElementId? target = parameter.AsElementId();
                // An invalid id is never a key in the chosen set, so it does not count as a
                // reference.
                if (target is not null && chosen.ContainsKey(target))
                {
                    return true;
                }
            }
        }
        catch (ApplicationException)
        {
        }

        return false;
    }

    /// <summary>
    /// On a type name clash the destination document's types are used unchanged.
    /// </summary>
    private sealed class KeepDestinationTypes : IDuplicateTypeNamesHandler
    {
        public DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args)
        {
            return DuplicateTypeAction.UseDestinationTypes;
        }
    }
}
