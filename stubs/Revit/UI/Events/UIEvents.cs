// Stand-in for the Revit API (Autodesk.Revit.UI.Events event arguments): plain in-memory model, not Revit.
// Raised by the UIApplication session (see UIApplication.cs).
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Events;

/// <summary>
/// Empty in this stub, unlike Revit's IdlingEventArgs, which offers SetRaiseWithoutDelay to ask for
/// the next Idling call without the usual delay.
/// </summary>
public class IdlingEventArgs : EventArgs { }

public class SelectionChangedEventArgs : EventArgs
{
    readonly Document _document;
    readonly ISet<ElementId> _selected;

    internal SelectionChangedEventArgs(Document document, ISet<ElementId> selected)
    {
        _document = document;
        _selected = selected;
    }

    public Document GetDocument() => _document;
    public ISet<ElementId> GetSelectedElements() => new HashSet<ElementId>(_selected);
}

public class ViewActivatedEventArgs : EventArgs
{
    internal ViewActivatedEventArgs(Document document, View? previousActiveView, View currentActiveView)
    {
        Document = document;
        PreviousActiveView = previousActiveView;
        CurrentActiveView = currentActiveView;
    }

    public Document Document { get; }
    public View? PreviousActiveView { get; }
    public View CurrentActiveView { get; }
}

public class DockableFrameVisibilityChangedEventArgs : EventArgs
{
    internal DockableFrameVisibilityChangedEventArgs(DockablePaneId paneId, bool dockableFrameShown)
    {
        PaneId = paneId;
        DockableFrameShown = dockableFrameShown;
    }

    public DockablePaneId PaneId { get; }
    public bool DockableFrameShown { get; }
}
