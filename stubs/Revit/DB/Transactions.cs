// Stand-in for the Revit API (Autodesk.Revit.DB Transaction, SubTransaction, TransactionGroup, failures): plain in-memory model, not Revit.
// Every Start takes a snapshot of the document (Document.TakeSnapshot); RollBack restores it into the same
// element objects, so a rollback really undoes. Commit of a Transaction runs the failure pipeline: the failures the
// model posted during the transaction (Document.PostFailure) go to the registered IFailuresPreprocessor; on
// ProceedWithRollBack, or when errors remain, the transaction rolls back and Commit returns RolledBack.
namespace Autodesk.Revit.DB;

public enum TransactionStatus { Uninitialized = 0, Started = 1, RolledBack = 2, Committed = 3, Pending = 4, Error = 5, Proceed = 6 }

public enum FailureProcessingResult { Continue = 0, ProceedWithRollBack = 1, ProceedWithCommit = 2, WaitForUserInput = 3 }

public enum FailureSeverity { None = 0, Warning = 1, Error = 2, DocumentCorruption = 3 }

public interface IFailuresPreprocessor
{
    FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
}

// Common part of the three transaction kinds (a frame on the document's transaction stack).
public abstract class TransactionBase : IDisposable
{
    private protected readonly Document _document;
    private protected Document.Snapshot? _snapshot;
    private protected TransactionStatus _status = TransactionStatus.Uninitialized;

    private protected TransactionBase(Document document) { _document = document ?? throw new Exceptions.ArgumentNullException(nameof(document)); }

    public bool IsValidObject => _document.IsValidObject;
    public TransactionStatus GetStatus() => _status;
    public bool HasStarted() => _status is TransactionStatus.Started or TransactionStatus.Committed or TransactionStatus.RolledBack;
    public bool HasEnded() => _status is TransactionStatus.Committed or TransactionStatus.RolledBack;

    private protected void Open()
    {
        if (_status == TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has already started.");
        _snapshot = _document.TakeSnapshot();
        _document.OpenTransactions.Push(this);
        _status = TransactionStatus.Started;
    }

    private protected void CheckTop(string what)
    {
        if (_status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException($"The {what} has not been started.");
        if (_document.OpenTransactions.Peek() != this)
            throw new Exceptions.InvalidOperationException($"The {what} cannot end while an inner transaction is open.");
    }

    private protected TransactionStatus Undo()
    {
        CheckTop(GetType().Name);
        _document.Restore(_snapshot!);
        _document.OpenTransactions.Pop();
        _snapshot = null;
        return _status = TransactionStatus.RolledBack;
    }

    private protected TransactionStatus Close()
    {
        _document.OpenTransactions.Pop();
        _snapshot = null;
        return _status = TransactionStatus.Committed;
    }

    public void Dispose()
    {
        if (_status == TransactionStatus.Started && _document.OpenTransactions.Contains(this))
        {
            while (_document.OpenTransactions.Peek() != this) _document.OpenTransactions.Peek().Dispose();
            Undo();
        }
        GC.SuppressFinalize(this);
    }
}

public class Transaction : TransactionBase
{
    string _name;
    FailureHandlingOptions _options = new();

    public Transaction(Document document) : this(document, "") { }
    public Transaction(Document document, string name) : base(document) { _name = name ?? ""; }

    public string GetName() => _name;
    public void SetName(string name) => _name = name;

    public TransactionStatus Start(string name)
    {
        _name = name;
        return Start();
    }

    public TransactionStatus Start()
    {
        if (_name.Length == 0) throw new Exceptions.InvalidOperationException("The transaction has no name.");
        if (_document.IsReadOnly) throw new Exceptions.InvalidOperationException("The document is read-only.");
        if (_document.OpenTransactions.Any(t => t is Transaction or SubTransaction))
            throw new Exceptions.InvalidOperationException("Another transaction is already open in this document.");
        Open();
        return _status;
    }

    public FailureHandlingOptions GetFailureHandlingOptions() => _options;
    public void SetFailureHandlingOptions(FailureHandlingOptions options) => _options = options;

    public TransactionStatus Commit() => Commit(_options);

    public TransactionStatus Commit(FailureHandlingOptions options)
    {
        CheckTop("transaction");
        var posted = _document.PendingFailures.Skip(_snapshot!.FailureCount).ToList();
        if (posted.Count > 0)
        {
            var accessor = new FailuresAccessor(_document, this, posted);
            var result = options.Preprocessor?.PreprocessFailures(accessor) ?? FailureProcessingResult.Continue;
            accessor.IsValidObject = false;
            // Any preprocessor result other than ProceedWithRollBack counts as Continue in this
            // stub, and errors still left roll back at once; Revit instead passes unresolved
            // failures on to the FailuresProcessing event and its default failure handling, which
            // in the UI shows the failure dialog.
            if (result == FailureProcessingResult.ProceedWithRollBack || accessor.Remaining.Any(f => f.Severity >= FailureSeverity.Error))
            {
                Undo();
                if (!options.ClearAfterRollback) _document.Warnings.AddRange(accessor.Remaining);
                return _status;
            }
            _document.Warnings.AddRange(accessor.Remaining);
            _document.PendingFailures.RemoveRange(_snapshot.FailureCount, _document.PendingFailures.Count - _snapshot.FailureCount);
        }
        Close();
        _document.Application.RaiseDocumentChanged(_document, _name);
        return _status;
    }

    public TransactionStatus RollBack() => RollBack(_options);

    public TransactionStatus RollBack(FailureHandlingOptions options) => Undo();
}

public class SubTransaction : TransactionBase
{
    public SubTransaction(Document document) : base(document) { }

    public TransactionStatus Start()
    {
        if (!_document.OpenTransactions.Any(t => t is Transaction))
            throw new Exceptions.InvalidOperationException("A sub-transaction can only be started inside an open transaction.");
        Open();
        return _status;
    }

    public TransactionStatus Commit()
    {
        CheckTop("sub-transaction");
        return Close();
    }

    public TransactionStatus RollBack() => Undo();
}

public class TransactionGroup : TransactionBase
{
    string _name;

    public TransactionGroup(Document document) : this(document, "") { }
    public TransactionGroup(Document document, string name) : base(document) { _name = name ?? ""; }

    public bool IsFailureHandlingForcedModal { get; set; }
    public string GetName() => _name;
    public void SetName(string name) => _name = name;

    public TransactionStatus Start(string name)
    {
        _name = name;
        return Start();
    }

    public TransactionStatus Start()
    {
        if (_document.OpenTransactions.Any(t => t is Transaction or SubTransaction))
            throw new Exceptions.InvalidOperationException("A transaction group cannot start while a transaction is open.");
        Open();
        return _status;
    }

    public TransactionStatus Commit()
    {
        CheckTop("transaction group");
        return Close();
    }

    /// <summary>
    /// Same as Commit in this stub, unlike Revit, whose Assimilate merges the group's committed
    /// transactions into one undo entry named after the group.
    /// </summary>
    public TransactionStatus Assimilate() => Commit();

    public TransactionStatus RollBack() => Undo();
}

public class FailureHandlingOptions
{
    internal IFailuresPreprocessor? Preprocessor { get; private set; }
    internal bool ClearAfterRollback { get; private set; }

    public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) { Preprocessor = preprocessor; return this; }
    public FailureHandlingOptions SetClearAfterRollback(bool clearAfterRollback) { ClearAfterRollback = clearAfterRollback; return this; }
    /// <summary>
    /// The forced-modal, delayed-mini-warning and finalizer setters ignore their argument and only
    /// return this in this stub, unlike Revit, which keeps these settings on the options and
    /// applies them when the transaction ends.
    /// </summary>
    public FailureHandlingOptions SetForcedModalHandling(bool forcedModal) => this;
    public FailureHandlingOptions SetDelayedMiniWarnings(bool delayedMiniWarnings) => this;
    public FailureHandlingOptions SetTransactionFinalizer(object? finalizer) => this;
    public IFailuresPreprocessor? GetFailuresPreprocessor() => Preprocessor;
    public bool GetClearAfterRollback() => ClearAfterRollback;
}

public class FailureDefinitionId : IEquatable<FailureDefinitionId>
{
    public FailureDefinitionId(Guid guid) { Guid = guid; }
    public Guid Guid { get; }
    public bool Equals(FailureDefinitionId? other) => other is not null && other.Guid == Guid;
    public override bool Equals(object? obj) => obj is FailureDefinitionId other && Equals(other);
    public override int GetHashCode() => Guid.GetHashCode();
}

// A failure the model posts (Document.PostFailure); the stand-in's kinds post warnings such as overlapping elements.
public class FailureMessage
{
    internal static readonly Dictionary<FailureDefinitionId, (FailureSeverity Severity, string Description)> Definitions = [];

    public FailureMessage(FailureDefinitionId id)
    {
        DefinitionId = id;
        (Severity, Description) = Definitions.TryGetValue(id, out var d) ? d : (FailureSeverity.Warning, "");
    }

    internal FailureMessage(FailureSeverity severity, string description, IEnumerable<ElementId> elementIds)
    {
        DefinitionId = new FailureDefinitionId(Guid.Empty);
        Severity = severity;
        Description = description;
        FailingElements.AddRange(elementIds);
    }

    internal FailureDefinitionId DefinitionId { get; }
    internal FailureSeverity Severity { get; }
    internal string Description { get; }
    internal List<ElementId> FailingElements { get; } = [];

    public FailureMessage SetFailingElement(ElementId id) { FailingElements.Add(id); return this; }
    public FailureMessage SetFailingElements(ICollection<ElementId> ids) { FailingElements.AddRange(ids); return this; }
    public FailureDefinitionId GetFailureDefinitionId() => DefinitionId;
    public FailureSeverity GetSeverity() => Severity;
    public string GetDescriptionText() => Description;
}

public static class FailureDefinition
{
    public static void CreateFailureDefinition(FailureDefinitionId id, FailureSeverity severity, string messageString) =>
        FailureMessage.Definitions[id] = (severity, messageString);
}

public class FailuresAccessor
{
    readonly Document _document;
    readonly Transaction _transaction;
    readonly List<FailureMessage> _failures;

    internal FailuresAccessor(Document document, Transaction transaction, List<FailureMessage> failures)
    {
        _document = document;
        _transaction = transaction;
        _failures = failures;
    }

    internal IEnumerable<FailureMessage> Remaining => _failures;
    /// <summary>
    /// The accessor's methods keep working after this turns false in this stub, unlike Revit, whose
    /// API objects throw InvalidObjectException once they are no longer valid.
    /// </summary>
    public bool IsValidObject { get; internal set; } = true;

    public Document GetDocument() => _document;
    public string GetTransactionName() => _transaction.GetName();
    public FailureSeverity GetSeverity() => _failures.Count == 0 ? FailureSeverity.None : _failures.Max(f => f.Severity);

    public IList<FailureMessageAccessor> GetFailureMessages() => _failures.Select(f => new FailureMessageAccessor(f)).ToList();

    public IList<FailureMessageAccessor> GetFailureMessages(FailureSeverity severity) =>
        _failures.Where(f => f.Severity == severity).Select(f => new FailureMessageAccessor(f)).ToList();

    public void DeleteWarning(FailureMessageAccessor failure)
    {
        if (failure.Message.Severity != FailureSeverity.Warning)
            throw new Exceptions.ArgumentException("Only warnings can be deleted.");
        _failures.Remove(failure.Message);
    }

    public void DeleteAllWarnings() => _failures.RemoveAll(f => f.Severity == FailureSeverity.Warning);

    // Errors are "resolved" by removing them (Revit would apply the default resolution, e.g. deleting elements).
    public void ResolveFailure(FailureMessageAccessor failure) => _failures.Remove(failure.Message);
}

public class FailureMessageAccessor
{
    internal FailureMessageAccessor(FailureMessage message) { Message = message; }
    internal FailureMessage Message { get; }

    public FailureSeverity GetSeverity() => Message.Severity;
    public string GetDescriptionText() => Message.Description;
    public FailureDefinitionId GetFailureDefinitionId() => Message.DefinitionId;
    public ICollection<ElementId> GetFailingElementIds() => Message.FailingElements.ToList();
    public bool HasResolutions() => Message.Severity == FailureSeverity.Error;
}
