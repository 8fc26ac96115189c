// Stand-in for the Revit API (Autodesk.Revit.DB.Document, ProjectInfo, ModelPath): plain in-memory model, not Revit.
// The document is an element store keyed by id. Elements are added by the kinds' factories with Add(element),
// which needs an open transaction (except while a model file loads). Transactions snapshot the store (every
// element's WriteJson plus document state) so a rollback really undoes. Document is partial: the element-kind
// files may add their members (Create, FamilyCreate, Import, GetRoomAtPoint, ...) in their own files.
using System.Text.Json;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB;

public partial class Document : IDisposable
{
    readonly SortedDictionary<long, Element> _elements = [];
    readonly List<FailureMessage> _failures = [];
    internal readonly Stack<TransactionBase> OpenTransactions = new();
    long _nextId = 100000;
    bool _closed;

    internal Document(Application application, bool isFamilyDocument = false)
    {
        Application = application;
        IsFamilyDocument = isFamilyDocument;
        Settings = new Settings(this);
        ParameterBindings = new BindingMap(this);
        application.OpenDocuments.Add(this);
    }

    public Application Application { get; }
    public string Title { get; internal set; } = "Project1";
    public string PathName { get; internal set; } = "";
    public bool IsFamilyDocument { get; }
    public bool IsReadOnly { get; internal set; }
    public bool IsWorkshared { get; internal set; }
    public bool IsModified { get; internal set; }
    public bool IsValidObject => !_closed;
    public bool IsModifiable => Loading || OpenTransactions.Count > 0;
    public Settings Settings { get; }
    public BindingMap ParameterBindings { get; }
    internal string CentralPath { get; set; } = "";
    internal Guid EpisodeGuid { get; set; } = Guid.NewGuid();
    internal ElementId ActiveViewId { get; set; } = ElementId.InvalidElementId;
    internal bool Loading { get; set; }
    // A family document's category (model file "familyCategory"), for LoadFamily.
    internal ElementId FamilyCategoryId { get; set; } = ElementId.InvalidElementId;

    Creation.Document? _create;
    Creation.FamilyItemFactory? _familyCreate;
    public Creation.Document Create => _create ??= new Creation.Document(this);
    public Creation.FamilyItemFactory FamilyCreate => IsFamilyDocument
        ? _familyCreate ??= new Creation.FamilyItemFactory(this)
        : throw new Exceptions.InvalidOperationException("The document is not a family document.");

    public ProjectInfo ProjectInformation =>
        _elements.Values.OfType<ProjectInfo>().FirstOrDefault() ?? EnsureProjectInfo();

    public View? ActiveView => GetElement(ActiveViewId) as View;

    public Element? GetElement(ElementId id) =>
        id is not null && _elements.TryGetValue(id.Value, out var e) ? e : null;

    public Element? GetElement(string uniqueId) =>
        _elements.Values.FirstOrDefault(e => e.UniqueId == uniqueId);

    internal IEnumerable<Element> AllElements => _elements.Values;

    // ---- store ----

    internal void CheckModifiable()
    {
        if (IsReadOnly && !Loading)
            throw new Exceptions.InvalidOperationException("The document is read-only.");
        if (!IsModifiable)
            throw new Exceptions.ModificationOutsideTransactionException(
                "Attempt to modify the model outside of transaction.");
    }

    // Adds a new element: next free id (or the element's id while loading), a unique id, default category parameters.
    internal T Add<T>(T element) where T : Element
    {
        CheckModifiable();
        if (element.Id == ElementId.InvalidElementId || _elements.ContainsKey(element.Id.Value))
            element.Id = new ElementId(_nextId);
        _nextId = Math.Max(_nextId, element.Id.Value + 1);
        if (element.UniqueId.Length == 0)
            element.UniqueId = $"{EpisodeGuid}-{element.Id.Value:x8}";
        element.IsValidObject = true;
        _elements[element.Id.Value] = element;
        Changed(element.Id, added: true);
        return element;
    }

    // A copy of an element (ElementType.Duplicate, copy/paste): same state through WriteJson/ReadJson, new id.
    internal Element CopyOf(Element source, Document? target = null)
    {
        target ??= this;
        var json = ToJson(source);
        var copy = ModelFile.Instantiate(target, source.GetType());
        copy.ReadJson(json.RootElement);
        copy.Id = ElementId.InvalidElementId;
        copy.UniqueId = "";
        return target.Add(copy);
    }

    internal static JsonDocument ToJson(Element element)
    {
        using var stream = new MemoryStream();
        using (var writer = new Utf8JsonWriter(stream))
        {
            writer.WriteStartObject();
            element.WriteJson(writer);
            writer.WriteEndObject();
        }
        return JsonDocument.Parse(stream.ToArray());
    }

    internal bool NameTaken(Element element, string name) =>
        _elements.Values.Any(e => !ReferenceEquals(e, element) && e.NameValue == name
            && e.GetType() == element.GetType() && e.CategoryId == element.CategoryId);

    public ICollection<ElementId> Delete(ElementId elementId) => Delete([elementId]);

    public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
    {
        CheckModifiable();
        var doomed = new List<Element>();
        var queue = new Queue<ElementId>(elementIds);
        while (queue.Count > 0)
        {
            var id = queue.Dequeue();
            if (GetElement(id) is not { } element)
            {
                if (elementIds.Contains(id)) throw new Exceptions.ArgumentException($"The element {id} does not exist in the document.");
                continue;
            }
            if (doomed.Contains(element)) continue;
            if (element is ProjectInfo) throw new Exceptions.ArgumentException("The element cannot be deleted.");
            doomed.Add(element);
            foreach (var other in _elements.Values)
                if (!doomed.Contains(other) && other.DependsOn(id)) queue.Enqueue(other.Id);
        }
        foreach (var element in doomed)
        {
            _elements.Remove(element.Id.Value);
            element.IsValidObject = false;
            element.OnDeleted();
            Changed(element.Id, deleted: true);
        }
        if (doomed.Any(e => e.Id == ActiveViewId)) ActiveViewId = ElementId.InvalidElementId;
        return doomed.Select(e => e.Id).ToList();
    }

    public void Regenerate()
    {
        CheckModifiable();
        foreach (var element in _elements.Values.ToList()) element.Regenerate();
    }

    public ElementId GetDefaultElementTypeId(ElementTypeGroup group)
    {
        if (DefaultTypes.TryGetValue(group, out var id) && GetElement(id) is not null) return id;
        var kind = group.ToString();
        return _elements.Values.OfType<ElementType>().FirstOrDefault(t => t.GetType().Name == kind)?.Id
               ?? ElementId.InvalidElementId;
    }

    /// <summary>
    /// This stub stores any id for the group without an open transaction and without checking that
    /// the id is a type of that group. Revit changes the document here, so it needs a transaction,
    /// and it rejects an unsuitable type with ArgumentException.
    /// </summary>
    public void SetDefaultElementTypeId(ElementTypeGroup group, ElementId typeId) => DefaultTypes[group] = typeId;

    internal Dictionary<ElementTypeGroup, ElementId> DefaultTypes { get; } = [];

    // ---- failures posted while a transaction is open ----

    internal void PostFailure(FailureSeverity severity, string description, params ElementId[] elementIds) =>
        PostFailure(new FailureMessage(severity, description, elementIds));

    /// <summary>
    /// This stub returns nothing and quietly drops the failure while a model file loads. Revit's
    /// PostFailure returns a FailureMessageKey for the posted message.
    /// </summary>
    public void PostFailure(FailureMessage failure)
    {
        CheckModifiable();
        if (!Loading) _failures.Add(failure);
    }

    internal List<FailureMessage> PendingFailures => _failures;

    // Warnings left after commits (Revit's review-warnings list).
    internal List<FailureMessage> Warnings { get; } = [];
    public IList<FailureMessage> GetWarnings() => Warnings.ToList();

    // ---- change tracking for DocumentChanged ----

    internal readonly HashSet<ElementId> Added = [], Modified = [], Deleted = [];

    // Bumped by every change (Add, Delete, Set, rollback) so kinds can cache derived geometry.
    internal long Version { get; private set; }

    internal void Changed(ElementId id, bool added = false, bool deleted = false)
    {
        Version++;
        IsModified = true;
        if (id == ElementId.InvalidElementId || Loading) return;
        if (added) Added.Add(id);
        else if (deleted) { if (!Added.Remove(id)) Deleted.Add(id); Modified.Remove(id); }
        else if (!Added.Contains(id)) Modified.Add(id);
    }

    // ---- snapshots (transactions) ----

    internal sealed class Snapshot
    {
        public required Dictionary<long, (Element Element, string Json)> Elements { get; init; }
        public required string State { get; init; }
        public required long NextId { get; init; }
        public required int FailureCount { get; init; }
        public required HashSet<ElementId>[] Changes { get; init; }
    }

    internal Snapshot TakeSnapshot() => new()
    {
        Elements = _elements.Values.ToDictionary(e => e.Id.Value, e => (e, ToJsonText(e))),
        State = ModelFile.WriteState(this),
        NextId = _nextId,
        FailureCount = _failures.Count,
        Changes = [[.. Added], [.. Modified], [.. Deleted]],
    };

    static string ToJsonText(Element element)
    {
        using var json = ToJson(element);
        return json.RootElement.GetRawText();
    }

    internal void Restore(Snapshot snapshot)
    {
        var wasLoading = Loading;
        Loading = true;
        try
        {
            foreach (var element in _elements.Values.ToList())
                if (!snapshot.Elements.ContainsKey(element.Id.Value))
                {
                    _elements.Remove(element.Id.Value);
                    element.IsValidObject = false;
                    element.OnDeleted();
                }
            foreach (var (id, (element, text)) in snapshot.Elements)
            {
                using var json = JsonDocument.Parse(text);
                element.ReadJson(json.RootElement);
                element.IsValidObject = true;
                _elements[id] = element;
            }
            ModelFile.ReadState(this, snapshot.State);
            Version++;
            _nextId = snapshot.NextId;
            _failures.RemoveRange(snapshot.FailureCount, _failures.Count - snapshot.FailureCount);
            Added.Clear(); Added.UnionWith(snapshot.Changes[0]);
            Modified.Clear(); Modified.UnionWith(snapshot.Changes[1]);
            Deleted.Clear(); Deleted.UnionWith(snapshot.Changes[2]);
        }
        finally { Loading = wasLoading; }
    }

    internal ProjectInfo EnsureProjectInfo()
    {
        var wasLoading = Loading;
        Loading = true;
        try { return Add(new ProjectInfo(this)); }
        finally { Loading = wasLoading; }
    }

    // ---- files ----

    public void Save()
    {
        if (PathName.Length == 0) throw new Exceptions.InvalidOperationException("The document has never been saved.");
        ModelFile.Save(this, PathName);
    }

    public void SaveAs(string filepath) => SaveAs(filepath, new SaveAsOptions());

    public void SaveAs(string filepath, SaveAsOptions options)
    {
        if (OpenTransactions.Count > 0) throw new Exceptions.InvalidOperationException("A transaction is open.");
        if (File.Exists(filepath) && !options.OverwriteExistingFile)
            throw new Exceptions.FileArgumentAlreadyExistsException($"The file {filepath} already exists.");
        ModelFile.Save(this, filepath);
        PathName = Path.GetFullPath(filepath);
        Title = Path.GetFileNameWithoutExtension(filepath);
    }

    public bool Close() => Close(true);

    /// <summary>
    /// This stub closes whatever document it is given. Revit throws InvalidOperationException when
    /// asked to close the document that is active in the user interface.
    /// </summary>
    public bool Close(bool saveModified)
    {
        if (OpenTransactions.Count > 0) throw new Exceptions.InvalidOperationException("A transaction is open.");
        if (saveModified && IsModified && PathName.Length > 0) Save();
        _closed = true;
        Application.OpenDocuments.Remove(this);
        Application.RaiseDocumentClosed(this);
        return true;
    }

    public void Dispose() { }

    public ModelPath GetWorksharingCentralModelPath() => new(CentralPath);

    public override string ToString() => Title;
}

public class SaveAsOptions
{
    public bool OverwriteExistingFile { get; set; }
    /// <summary>
    /// SaveAs in this stub never reads Compact or MaximumBackups, so they change nothing in the
    /// saved file. In Revit they compact the file and cap the number of backups kept.
    /// </summary>
    public bool Compact { get; set; }
    public int MaximumBackups { get; set; } = 3;
}

public class ModelPath
{
    internal ModelPath(string path) { UserVisiblePath = path; }
    internal string UserVisiblePath { get; }
    public bool CloudPath => UserVisiblePath.StartsWith("cloud:", StringComparison.OrdinalIgnoreCase)
                             || UserVisiblePath.StartsWith("BIM 360://", StringComparison.OrdinalIgnoreCase);
    public bool ServerPath => UserVisiblePath.StartsWith("RSN://", StringComparison.OrdinalIgnoreCase);
    public bool Empty => UserVisiblePath.Length == 0;
}

public static class ModelPathUtils
{
    public static string ConvertModelPathToUserVisiblePath(ModelPath path) => path.UserVisiblePath;
    public static ModelPath ConvertUserVisiblePathToModelPath(string path) => new(path);
}

public enum ElementTypeGroup
{
    TextNoteType, DimensionType, LinearDimensionType, WallType, FloorType, RoofType, CeilingType,
    ViewTypeFloorPlan, ViewTypeDrafting, ViewTypeSheet, ViewTypeSchedule, AreaTagType, RoomTagType, TitleBlock,
    FilledRegionType, DetailComponentType,
}

public class ProjectInfo : Element
{
    internal ProjectInfo(Document document) : base(document)
    {
        CategoryId = new ElementId(BuiltInCategory.OST_ProjectInformation);
        NameValue = "Project Information";
    }
}
