// Stand-in for the Revit API (Autodesk.Revit.DB.Events event arguments): plain in-memory model, not Revit.
// DocumentChanged and DocumentClosed are raised by ApplicationServices.Application (a committed transaction, a
// closed document); ApplicationInitialized by the host through UIApplication.RaiseApplicationInitialized().
namespace Autodesk.Revit.DB.Events;

public class DocumentChangedEventArgs : EventArgs
{
    readonly Document _document;
    readonly ICollection<ElementId> _added, _modified, _deleted;
    readonly IList<string> _transactionNames;

    internal DocumentChangedEventArgs(Document document, ICollection<ElementId> added, ICollection<ElementId> modified,
        ICollection<ElementId> deleted, IList<string> transactionNames)
    {
        _document = document;
        _added = added.ToList();
        _modified = modified.ToList();
        _deleted = deleted.ToList();
        _transactionNames = transactionNames.ToList();
    }

    public Document GetDocument() => _document;
    public ICollection<ElementId> GetAddedElementIds() => _added.ToList();
    public ICollection<ElementId> GetModifiedElementIds() => _modified.ToList();
    public ICollection<ElementId> GetDeletedElementIds() => _deleted.ToList();
    public IList<string> GetTransactionNames() => _transactionNames.ToList();
}

public class DocumentClosedEventArgs : EventArgs
{
    internal DocumentClosedEventArgs(int documentId) { DocumentId = documentId; }

    public int DocumentId { get; }
}

public class ApplicationInitializedEventArgs : EventArgs { }
