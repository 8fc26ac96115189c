// Stand-in for the Revit API (Autodesk.Revit.DB.FilteredElementCollector and element filters): plain in-memory model, not Revit.
// A collector holds a list of filters and evaluates them over the document's elements in id order.
// (doc, viewId) keeps the elements visible in that view: Element.VisibleIn(view) (owned by the view, or a model /
// datum element the kind shows there). (doc, ids) starts from the given ids.
using System.Collections;

namespace Autodesk.Revit.DB;

public class FilteredElementCollector : IEnumerable<Element>, IDisposable
{
    readonly Document _document;
    readonly List<ElementFilter> _filters = [];
    readonly ICollection<ElementId>? _ids;
    readonly View? _view;

    public FilteredElementCollector(Document document)
    {
        _document = document ?? throw new Exceptions.ArgumentNullException(nameof(document));
    }

    public FilteredElementCollector(Document document, ElementId viewId) : this(document)
    {
        _view = document.GetElement(viewId) as View
                ?? throw new Exceptions.ArgumentException($"The element {viewId} is not a view of this document.");
    }

    public FilteredElementCollector(Document document, ICollection<ElementId> elementIds) : this(document)
    {
        if (elementIds is null || elementIds.Count == 0) throw new Exceptions.ArgumentException("The id collection is empty.");
        _ids = elementIds.ToHashSet();
    }

    public bool IsValidObject => _document.IsValidObject;

    public FilteredElementCollector WherePasses(ElementFilter filter) { _filters.Add(filter); return this; }
    public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));
    public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));
    public FilteredElementCollector OfCategoryId(ElementId categoryId) => WherePasses(new ElementCategoryFilter(categoryId));
    public FilteredElementCollector WhereElementIsElementType() => WherePasses(new ElementIsElementTypeFilter());
    public FilteredElementCollector WhereElementIsNotElementType() => WherePasses(new ElementIsElementTypeFilter(true));
    public FilteredElementCollector OwnedByView(ElementId viewId) => WherePasses(new ElementOwnerViewFilter(viewId));
    public FilteredElementCollector WhereElementIsViewIndependent() => WherePasses(new ElementOwnerViewFilter(ElementId.InvalidElementId));

    public FilteredElementCollector Excluding(ICollection<ElementId> idsToExclude)
    {
        if (idsToExclude.Count > 0) WherePasses(new ExclusionFilter(idsToExclude));
        return this;
    }

    public FilteredElementCollector UnionWith(FilteredElementCollector other)
    {
        var ids = this.Select(e => e.Id).Union(other.Select(e => e.Id)).ToHashSet();
        _filters.Clear();
        return WherePasses(new ElementIdSetFilter(ids));
    }

    public FilteredElementCollector IntersectWith(FilteredElementCollector other)
    {
        var ids = this.Select(e => e.Id).Intersect(other.Select(e => e.Id)).ToHashSet();
        _filters.Clear();
        return WherePasses(new ElementIdSetFilter(ids));
    }

    IEnumerable<Element> Evaluate()
    {
        foreach (var element in _document.AllElements.ToList())
        {
            if (!element.IsValidObject) continue;
            if (_ids is not null && !_ids.Contains(element.Id)) continue;
            if (_view is not null && !element.VisibleIn(_view)) continue;
            if (_filters.All(f => f.PassesFilter(element))) yield return element;
        }
    }

    public IList<Element> ToElements() => Evaluate().ToList();
    public ICollection<ElementId> ToElementIds() => Evaluate().Select(e => e.Id).ToList();
    public Element? FirstElement() => Evaluate().FirstOrDefault();
    public ElementId FirstElementId() => Evaluate().FirstOrDefault()?.Id ?? ElementId.InvalidElementId;
    public int GetElementCount() => Evaluate().Count();
    public bool Any() => Evaluate().Any();

    public IEnumerator<Element> GetEnumerator() => Evaluate().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    /// <summary>
    /// Dispose does nothing in this stub, and the collector stays usable after it; in Revit it
    /// releases the native object behind the collector.
    /// </summary>
    public void Dispose() { }
}

public abstract class ElementFilter : IDisposable
{
    protected ElementFilter(bool inverted = false) { Inverted = inverted; }

    public bool Inverted { get; }
    /// <summary>
    /// A filter here reports itself valid even after Dispose, which also does nothing; in Revit a
    /// disposed filter reports false.
    /// </summary>
    public bool IsValidObject => true;

    public bool PassesFilter(Element element) => Matches(element) != Inverted;
    public bool PassesFilter(Document document, ElementId id) => document.GetElement(id) is { } e && PassesFilter(e);

    private protected abstract bool Matches(Element element);
    public void Dispose() { }
}

public class ElementClassFilter : ElementFilter
{
    public ElementClassFilter(Type type) : this(type, false) { }
    public ElementClassFilter(Type type, bool inverted) : base(inverted)
    {
        // Any Element subclass is accepted here. Revit throws ArgumentException for subclasses it
        // cannot filter by class, such as Room, which has to be collected through SpatialElement
        // and then cast.
        if (type is null || !typeof(Element).IsAssignableFrom(type))
            throw new Exceptions.ArgumentException($"{type?.Name} is not an element class.");
        ElementClass = type;
    }

    public Type ElementClass { get; }
    private protected override bool Matches(Element element) => ElementClass.IsInstanceOfType(element);
}

public class ElementCategoryFilter : ElementFilter
{
    public ElementCategoryFilter(BuiltInCategory category) : this(new ElementId(category), false) { }
    public ElementCategoryFilter(BuiltInCategory category, bool inverted) : this(new ElementId(category), inverted) { }
    public ElementCategoryFilter(ElementId categoryId) : this(categoryId, false) { }
    public ElementCategoryFilter(ElementId categoryId, bool inverted) : base(inverted) { CategoryId = categoryId; }

    public ElementId CategoryId { get; }
    private protected override bool Matches(Element element) => element.CategoryId == CategoryId;
}

public class ElementMulticategoryFilter : ElementFilter
{
    readonly HashSet<long> _categories;

    public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) : this(categories, false) { }
    public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories, bool inverted) : base(inverted)
    {
        if (categories.Count == 0) throw new Exceptions.ArgumentException("The category list is empty.");
        _categories = categories.Select(c => (long)c).ToHashSet();
    }
    public ElementMulticategoryFilter(ICollection<ElementId> categoryIds) : this(categoryIds, false) { }
    public ElementMulticategoryFilter(ICollection<ElementId> categoryIds, bool inverted) : base(inverted)
    {
        if (categoryIds.Count == 0) throw new Exceptions.ArgumentException("The category list is empty.");
        _categories = categoryIds.Select(c => c.Value).ToHashSet();
    }

    private protected override bool Matches(Element element) => _categories.Contains(element.CategoryId.Value);
}

public class ElementLevelFilter : ElementFilter
{
    public ElementLevelFilter(ElementId levelId) : this(levelId, false) { }
    public ElementLevelFilter(ElementId levelId, bool inverted) : base(inverted) { LevelId = levelId; }

    public ElementId LevelId { get; }
    private protected override bool Matches(Element element) => element.LevelId == LevelId;
}

public class ElementIsElementTypeFilter : ElementFilter
{
    public ElementIsElementTypeFilter() : this(false) { }
    public ElementIsElementTypeFilter(bool inverted) : base(inverted) { }
    private protected override bool Matches(Element element) => element is ElementType;
}

public class ElementOwnerViewFilter : ElementFilter
{
    public ElementOwnerViewFilter(ElementId viewId) : this(viewId, false) { }
    public ElementOwnerViewFilter(ElementId viewId, bool inverted) : base(inverted) { ViewId = viewId; }

    public ElementId ViewId { get; }
    private protected override bool Matches(Element element) => element.OwnerViewId == ViewId;
}

public class ExclusionFilter : ElementFilter
{
    readonly HashSet<ElementId> _ids;
    public ExclusionFilter(ICollection<ElementId> ids) : base(false) { _ids = ids.ToHashSet(); }
    private protected override bool Matches(Element element) => !_ids.Contains(element.Id);
}

internal sealed class ElementIdSetFilter : ElementFilter
{
    readonly HashSet<ElementId> _ids;
    public ElementIdSetFilter(HashSet<ElementId> ids) : base(false) { _ids = ids; }
    private protected override bool Matches(Element element) => _ids.Contains(element.Id);
}

public class LogicalOrFilter : ElementFilter
{
    readonly List<ElementFilter> _filters;
    public LogicalOrFilter(ElementFilter first, ElementFilter second) : this([first, second]) { }
    public LogicalOrFilter(IList<ElementFilter> filters) : base(false) { _filters = filters.ToList(); }
    private protected override bool Matches(Element element) => _filters.Any(f => f.PassesFilter(element));
}

public class LogicalAndFilter : ElementFilter
{
    readonly List<ElementFilter> _filters;
    public LogicalAndFilter(ElementFilter first, ElementFilter second) : this([first, second]) { }
    public LogicalAndFilter(IList<ElementFilter> filters) : base(false) { _filters = filters.ToList(); }
    private protected override bool Matches(Element element) => _filters.All(f => f.PassesFilter(element));
}
