// Stand-in for the Revit API (Autodesk.Revit.ApplicationServices.Application, Autodesk.Revit.Creation.Application):
// plain in-memory model, not Revit.
// A host (RevitHost, tests) builds one with `new Application()`, sets FamilyTemplatePath / SharedParametersFilename /
// Language as Revit's options would, and opens model files with OpenDocumentFile(path) (format: DB/ModelFile.cs).
// NewFamilyDocument / NewProjectDocument open the template (a model file) as a new unsaved document.
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{

public enum LanguageType
{
    Unknown = -1, English_USA = 0, German = 1, Spanish = 2, French = 3, Italian = 4, Dutch = 5, Chinese_Simplified = 6,
    Chinese_Traditional = 7, Japanese = 8, Korean = 9, Russian = 10, Czech = 11, Polish = 12, Hungarian = 13,
    Brazilian_Portuguese = 14, English_GB = 15,
}

public class Application
{
    public Application() { Create = new Creation.Application(); }

    /// <summary>
    /// Settable here, with fixed defaults; in Revit the version and language properties are
    /// read-only and report the running Revit.
    /// </summary>
    public string VersionNumber { get; set; } = "2025";
    public string SubVersionNumber { get; set; } = "2025.4";
    public string VersionName => $"Autodesk Revit {VersionNumber}";
    public string VersionBuild { get; set; } = "25.4.0.0";
    public LanguageType Language { get; set; } = LanguageType.English_USA;
    public string Username { get; set; } = Environment.UserName;
    public string SharedParametersFilename { get; set; } = "";
    public string FamilyTemplatePath { get; set; } = "";
    public double ShortCurveTolerance => 1.0 / 384.0;
    public double VertexTolerance => 0.0005233832;
    public double AngleTolerance => 0.00174532925199433;
    public Creation.Application Create { get; }
    public bool IsValidObject => true;

    internal List<DB.Document> OpenDocuments { get; } = [];
    public IList<DB.Document> GetOpenDocuments() => OpenDocuments.ToList();

    public event EventHandler<DocumentChangedEventArgs>? DocumentChanged;
    public event EventHandler<DocumentClosedEventArgs>? DocumentClosed;

    public DB.Document OpenDocumentFile(string modelPathName) => ModelFile.Open(this, modelPathName);

    public DB.Document NewProjectDocument(string templateFileName) => NewFromTemplate(templateFileName, family: false);

    public DB.Document NewFamilyDocument(string templateFileName) => NewFromTemplate(templateFileName, family: true);

    DB.Document NewFromTemplate(string templateFileName, bool family)
    {
        if (!File.Exists(templateFileName))
            throw new Autodesk.Revit.Exceptions.FileArgumentNotFoundException($"The template {templateFileName} does not exist.");
        var document = ModelFile.Open(this, templateFileName, family);
        document.PathName = "";
        document.Title = family ? "Family1" : "Project1";
        document.IsModified = false;
        return document;
    }

    // A new empty project document (no template).
    public DB.Document NewProjectDocument(UnitSystem unitSystem)
    {
        // unitSystem is ignored here, so the new project gets the same settings either way; Revit
        // sets the new project's units from it (imperial or metric).
        var document = new DB.Document(this);
        document.EnsureProjectInfo();
        return document;
    }

    public DefinitionFile? OpenSharedParameterFile()
    {
        if (string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename)) return null;
        return DefinitionFile.Read(SharedParametersFilename);
    }

    internal void RaiseDocumentChanged(DB.Document document, string transactionName)
    {
        var args = new DocumentChangedEventArgs(document, document.Added.ToList(), document.Modified.ToList(),
            document.Deleted.ToList(), [transactionName]);
        document.Added.Clear();
        document.Modified.Clear();
        document.Deleted.Clear();
        DocumentChanged?.Invoke(this, args);
    }

    internal void RaiseDocumentClosed(DB.Document document) =>
        DocumentClosed?.Invoke(this, new DocumentClosedEventArgs(document.GetHashCode()));
}

public enum UnitSystem { Imperial = 0, Metric = 1 }
}

namespace Autodesk.Revit.Creation
{
    // Application.Create: factories for sets and bindings.
    public class Application
    {
        internal Application() { }

        public CategorySet NewCategorySet() => new();
        public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new(categorySet);
        public InstanceBinding NewInstanceBinding() => new();
        public TypeBinding NewTypeBinding(CategorySet categorySet) => new(categorySet);
        public TypeBinding NewTypeBinding() => new();
        public ElementSet NewElementSet() => new();
        public XYZ NewXYZ(double x, double y, double z) => new(x, y, z);
    }
}
