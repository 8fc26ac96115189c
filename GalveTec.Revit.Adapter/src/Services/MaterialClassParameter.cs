using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using GalveTec.Contracts.Localization;

namespace GalveTec.Revit.Adapter.Services;

/// <summary>
/// The one parameter the MATERIAL takedown reads. It is how an architect's OWN
/// concrete, rebar or steel material opts into the quantity pack — the class
/// code is matched against the user's own catalog, never against Revit's
/// arbitrary material names.
/// </summary>
public static class MaterialClassParameter
{
    public static ParcelParameter Spec { get; } = new(
        "WF_Sinif",
        new Guid("e213326B-7529-40f0-A926-cBfB6bEbAfe0"),
        "GalveTec metraj sınıfı (örn. Beton.C30). Metraj malzemeyi bu koddan " +
        "tanır.",
        ParameterKind.Text);

    /// <summary>
    /// Binds the class parameter to the Materials category.
    /// Idempotent: an already-resolvable parameter is reused untouched.
    /// </summary>
    public static bool Ensure(Document document, Application application, Element sample)
    {
        // When the sample already resolves the parameter, nothing is bound again.
        if (sample.get_Parameter(Spec.Guid) is not null) return true;
        SharedParameterBinder.Bind(
            document, application, BuiltInCategory.OST_Materials, "GalveTec Metraj",
            [Spec]);
        // Success is checked on the sample after binding, not taken from the bind call.
        return sample.get_Parameter(Spec.Guid) is not null;
    }

    public static string? Read(Element material) =>
        material.get_Parameter(Spec.Guid)?.AsString();

    public static bool Write(Element material, string classCode)
    {
        var parameter = material.get_Parameter(Spec.Guid);
        // Null, read-only or a refused Set all report false instead of throwing.
        return parameter is not null && !parameter.IsReadOnly &&
               parameter.Set(classCode);
    }
}

/// <summary>
/// Idempotently installs the construction-class material set, stamping each
/// class code onto the parameter the takedown reads. Materials the model
/// already carries are reused, or rewritten when a refresh is requested,
/// rather than doubled.
/// </summary>
public static class MaterialInstaller
{
    public sealed record Result(
        IReadOnlyDictionary<string, Material> Materials,
        int Created,
        int Updated,
        IReadOnlyList<string> Errors);

    public static Result Install(
        Document document,
        Application application,
        IEnumerable<GalveTec.Core.Materials.MaterialDefinition> definitions,
        bool refreshExisting,
        AppLanguage language)
    {
        // Keys ignore case, so names differing only in case share one entry.
        var materials = new Dictionary<string, Material>(StringComparer.OrdinalIgnoreCase);
        var writes = new List<(GalveTec.Core.Materials.MaterialDefinition Definition, Material Material, bool Fresh)>();
        var errors = new List<string>();
        var created = 0;
        var updated = 0;

        // Duplicate names keep only the first definition; DistinctBy compares with the default
        // comparer, so it is case-sensitive, unlike the dictionary above.
        foreach (var definition in definitions.DistinctBy(d => d.Name))
        {
            try
            {
                var existing = MaterialWriter.Find(document, definition.Name);
                // Without a refresh, an existing material is reused but still queued so a missing
                // class code can be filled in.
                if (existing is not null && !refreshExisting)
                {
                    materials[definition.Name] = existing;
                    writes.Add((definition, existing, false));
                    continue;
                }
                var material = MaterialWriter.Write(document, definition);
                materials[definition.Name] = material;
                writes.Add((definition, material, true));
                // Rewriting an existing material counts as updated, not created.
                if (existing is null) created++; else updated++;
            }
            catch (System.Exception e) when (
                e is Autodesk.Revit.Exceptions.ApplicationException or System.ArgumentException)
            {
                // A failing definition is recorded and skipped; the rest continue.
                errors.Add($"{definition.Name}: {e.Message}");
            }
        }

        // With nothing written or reused there is no material to test the binding on, so binding
        // is skipped.
        if (writes.Count == 0) return new Result(materials, created, updated, errors);

        // One bind serves the whole catalog.
        if (!MaterialClassParameter.Ensure(document, application, writes[0].Material))
        {
            // When the binding fails, no class is written for any material, and the materials and
            // counts are still returned.
            errors.Add(new LocalizedText(
                "WF_Sinif parametresi malzemelere bağlanamadı; metraj sınıfı " +
                "yazılmadı.",
                "The WF_Sinif parameter could not be bound to materials; " +
                "quantity class not written.").Get(language));
            return new Result(materials, created, updated, errors);
        }

        foreach (var (definition, material, fresh) in writes)
        {
            // Stamp the class only when it is missing or the material was just
            // written — a value an architect set deliberately on a pre-existing
            // material is theirs.
            var stamped = MaterialClassParameter.Read(material);
            // Reused materials keep any non-blank class already set; freshly written ones are
            // always stamped.
            if (!fresh && !string.IsNullOrWhiteSpace(stamped)) continue;
            if (!MaterialClassParameter.Write(material, definition.ClassCode))
                errors.Add($"{definition.Name}: WF_Sinif");
        }
        return new Result(materials, created, updated, errors);
    }
}
