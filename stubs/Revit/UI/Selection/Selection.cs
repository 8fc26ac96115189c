// Stand-in for the Revit API (Autodesk.Revit.UI.Selection Selection, ObjectType): plain in-memory model, not Revit.
//
// The selection of one UIDocument. SetElementIds accepts only elements of the document and raises SelectionChanged;
// GetElementIds leaves out elements deleted since. There is no screen to pick on: PickObject(s) take the references
// queued in PresetPicks (PickObjects takes all of them) and otherwise throw
// Autodesk.Revit.Exceptions.OperationCanceledException, as Revit does when the user presses Esc.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection;

public class Selection
{
    readonly UIDocument _owner;
    List<ElementId> _ids = [];

    internal Selection(UIDocument owner) { _owner = owner; }

    public Queue<Reference> PresetPicks { get; } = new();

    public ICollection<ElementId> GetElementIds() =>
        _ids.Where(id => _owner.Document.GetElement(id) != null).ToList();

    public void SetElementIds(ICollection<ElementId> elementIds)
    {
        ArgumentNullException.ThrowIfNull(elementIds);
        var ids = elementIds.Distinct().ToList();
        foreach (var id in ids)
            if (id is null || _owner.Document.GetElement(id) == null)
                throw new Exceptions.ArgumentException($"The element {id} is not in the document.");
        _ids = ids;
        _owner.Application.OnSelectionChanged(_owner.Document, ids);
    }

    public Reference PickObject(ObjectType objectType) => PickObject(objectType, "");

    public Reference PickObject(ObjectType objectType, string statusPrompt) =>
        PresetPicks.TryDequeue(out var reference) ? reference : throw Aborted();

    public IList<Reference> PickObjects(ObjectType objectType) => PickObjects(objectType, "");

    public IList<Reference> PickObjects(ObjectType objectType, string statusPrompt)
    {
        if (PresetPicks.Count == 0)
            throw Aborted();
        var picks = PresetPicks.ToList();
        PresetPicks.Clear();
        return picks;
    }

    static Exceptions.OperationCanceledException Aborted() => new("The user aborted the pick operation.");
}

public enum ObjectType
{
    Nothing,
    Element,
    PointOnElement,
    Edge,
    Face,
    LinkedElement,
    Subelement,
}
