using System;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace GalveTec.Revit.Adapter.Services;

/// <summary>
/// Parsel parametrelerini eklentinin paylaşılan parametre dosyası üzerinden
/// verilen kategoriye örnek parametresi olarak bağlar; parametre zaten bağlıysa
/// kategori mevcut bağlamaya eklenir.
/// </summary>
public static class SharedParameterBinder
{
    public static void Bind(Document document, Application application,
        BuiltInCategory category, string groupName, IReadOnlyList<ParcelParameter> parameters)
    {
        if (parameters.Count == 0) return;
        var previous = application.SharedParametersFilename;
        try
        {
            application.SharedParametersFilename = EnsureSharedParameterFile();
            var definitionFile = application.OpenSharedParameterFile();
            if (definitionFile is null) return;
            var definitionGroup = definitionFile.Groups[groupName]
                                  ?? definitionFile.Groups.Create(groupName);

            var categorySet = application.Create.NewCategorySet();
            categorySet.Insert(Category.GetCategory(document, category));

            foreach (var parameter in parameters)
            {
                var definition = definitionGroup.Definitions[parameter.Name]
                                     as ExternalDefinition
                                 ?? CreateDefinition(definitionGroup, parameter);
                if (definition is null) continue;

                if (document.ParameterBindings.Contains(definition))
                {
                    var current = application.Create.NewCategorySet();
                    if (document.ParameterBindings[definition] is InstanceBinding existing)
                        foreach (Category c in existing.Categories) current.Insert(c);
                    current.Insert(Category.GetCategory(document, category));
                    document.ParameterBindings.ReInsert(
                        definition, application.Create.NewInstanceBinding(current),
                        GroupTypeId.IdentityData);
                }
                else
                {
                    document.ParameterBindings.Insert(
                        definition, application.Create.NewInstanceBinding(categorySet),
                        GroupTypeId.IdentityData);
                }
            }

            document.Regenerate();
        }
        finally
        {
            application.SharedParametersFilename = previous;
        }
    }

    private static ExternalDefinition? CreateDefinition(
        DefinitionGroup group, ParcelParameter parameter)
    {
        var specId = parameter.Kind switch
        {
            ParameterKind.Integer => SpecTypeId.Int.Integer,
            ParameterKind.Area => SpecTypeId.Area,
            _ => SpecTypeId.String.Text
        };
        var options = new ExternalDefinitionCreationOptions(parameter.Name, specId)
        {
            GUID = parameter.Guid,
            Description = parameter.Description,
            UserModifiable = true,
            Visible = true
        };
        return group.Definitions.Create(options) as ExternalDefinition;
    }

    private static string SharedParameterFilePath =>
        System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "GalveTec", "galvetec-paylasilan-parametreler.txt");

    /// <summary>
    /// Eklentinin paylaşılan parametre dosyası yoksa ya da boşsa başlık
    /// satırlarıyla oluşturulur; doluysa olduğu gibi kullanılır.
    /// </summary>
    private static string EnsureSharedParameterFile()
    {
        var path = SharedParameterFilePath;
        if (System.IO.File.Exists(path) && new System.IO.FileInfo(path).Length > 0)
            return path;

        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path)!);
        var content = new System.Text.StringBuilder();
        content.AppendLine("# This is a Revit shared parameter file.");
        content.AppendLine("# Do not edit manually.");
        content.AppendLine("*META\tVERSION\tMINVERSION");
        content.AppendLine("META\t2\t1");
        content.AppendLine("*GROUP\tID\tNAME");
        content.AppendLine("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\tHIDEWHENNOVALUE");
        System.IO.File.WriteAllText(path, content.ToString(), new System.Text.UTF8Encoding(false));
        return path;
    }
}
