// Stand-in for the Revit API (Autodesk.Revit.DB Location, LocationPoint, LocationCurve, ElementTransformUtils,
// copy/paste options): plain in-memory model, not Revit.
// A Location object is a live view on its element: setting LocationPoint.Point or LocationCurve.Curve moves the element.
namespace Autodesk.Revit.DB;

public class Location
{
    readonly Action<Transform>? _transform;
    private protected Location(Action<Transform>? transform) { _transform = transform; }

    internal bool Apply(Transform transform)
    {
        if (_transform is null) return false;
        _transform(transform);
        return true;
    }
}

public class LocationPoint : Location
{
    readonly Func<XYZ> _get;
    readonly Action<XYZ>? _set;
    readonly Func<double> _rotation;

    internal LocationPoint(Func<XYZ> get, Action<XYZ>? set, Func<double>? rotation = null, Action<Transform>? transform = null)
        : base(transform ?? (set is null ? null : t => set(t.OfPoint(get()))))
    {
        _get = get; _set = set; _rotation = rotation ?? (() => 0.0);
    }

    public XYZ Point
    {
        get => _get();
        set
        {
            if (_set is null) throw new Exceptions.InvalidOperationException("The location cannot be changed.");
            _set(value);
        }
    }

    public double Rotation => _rotation();
}

public class LocationCurve : Location
{
    readonly Func<Curve> _get;
    readonly Action<Curve>? _set;

    internal LocationCurve(Func<Curve> get, Action<Curve>? set)
        : base(set is null ? null : t => set(get().CreateTransformed(t)))
    {
        _get = get; _set = set;
    }

    public Curve Curve
    {
        get => _get();
        set
        {
            if (_set is null) throw new Exceptions.InvalidOperationException("The location cannot be changed.");
            _set(value);
        }
    }
}

// Element kinds that ElementTransformUtils can move (besides those with a Location).
internal interface ITransformable
{
    void TransformBy(Transform transform);
}

public static class ElementTransformUtils
{
    public static void MoveElement(Document document, ElementId elementId, XYZ translation) =>
        TransformElement(document, elementId, Transform.CreateTranslation(translation));

    static void TransformElement(Document document, ElementId elementId, Transform transform)
    {
        var element = document.GetElement(elementId)
                      ?? throw new Exceptions.ArgumentException($"The element {elementId} does not exist in the document.");
        document.CheckModifiable();
        if (element.Pinned) throw new Exceptions.ArgumentException("The element is pinned and cannot be moved.");
        if (element is ITransformable transformable) transformable.TransformBy(transform);
        else if (element.Location is not { } location || !location.Apply(transform)) throw new Exceptions.ArgumentException("The element cannot be moved.");
        document.Changed(elementId);
    }

    public static ICollection<ElementId> CopyElement(Document document, ElementId elementId, XYZ translation)
    {
        var element = document.GetElement(elementId)
                      ?? throw new Exceptions.ArgumentException($"The element {elementId} does not exist in the document.");
        if (element is ElementType type) return [type.Duplicate(UniqueCopyName(document, type)).Id];
        var copy = document.CopyOf(element);
        if (copy.NamesMustBeUnique) copy.NameValue = UniqueCopyName(document, element);
        if (!translation.IsZeroLength() && (copy is ITransformable || copy.Location is not null)) MoveElement(document, copy.Id, translation);
        return [copy.Id];
    }

    // Copies elements between documents. Types whose name (and family) already exist in the target are
    // resolved by the options' handler: UseDestinationTypes maps them to the existing type.
    public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy,
        Document destinationDocument, Transform? transform, CopyPasteOptions? options)
    {
        destinationDocument.CheckModifiable();
        var result = new List<ElementId>();
        foreach (var id in elementsToCopy)
        {
            var element = sourceDocument.GetElement(id)
                          ?? throw new Exceptions.ArgumentException($"The element {id} does not exist in the source document.");
            var existing = Existing(destinationDocument, element);
            if (existing is not null)
            {
                var action = options?.Handler?.OnDuplicateTypeNamesFound(new DuplicateTypeNamesHandlerArgs(existing.Id))
                             ?? DuplicateTypeAction.UseDestinationTypes;
                if (action == DuplicateTypeAction.Abort)
                    throw new Exceptions.InvalidOperationException("The copy was cancelled because of duplicate type names.");
                result.Add(existing.Id);
                continue;
            }

            if (ReferenceEquals(sourceDocument, destinationDocument))
            {
                result.AddRange(CopyElement(sourceDocument, id, XYZ.Zero));
                continue;
            }

            var copy = destinationDocument.CopyOf(element, destinationDocument);
            if (copy is FamilySymbol symbol && sourceDocument.GetElement(symbol.FamilyId) is Family family)
                symbol.FamilyId = (Existing(destinationDocument, family) ?? destinationDocument.CopyOf(family, destinationDocument)).Id;
            // Revit applies this transform to the copied elements. This stub transforms only
            // copies that implement ITransformable, so a copy positioned only through its Location
            // keeps the source position.
            if (transform is not null && !transform.IsIdentity && copy is ITransformable t) t.TransformBy(transform);
            result.Add(copy.Id);
        }
        return result;
    }

    static Element? Existing(Document target, Element source)
    {
        if (source is not (ElementType or Family or Material or FillPatternElement or View { IsTemplate: true })) return null;
        var family = (source as ElementType)?.FamilyName;
        return target.AllElements.FirstOrDefault(e => e.GetType() == source.GetType() && e.NameValue == source.NameValue
            && (family is null || (e as ElementType)?.FamilyName == family));
    }

    static string UniqueCopyName(Document document, Element element)
    {
        for (var i = 1; ; i++)
        {
            var name = $"{element.NameValue} {i}";
            if (!document.NameTaken(element, name)) return name;
        }
    }
}

public enum DuplicateTypeAction { UseDestinationTypes = 0, Abort = 1 }

public class DuplicateTypeNamesHandlerArgs
{
    internal DuplicateTypeNamesHandlerArgs(ElementId typeId) { TypeIds = [typeId]; }
    /// <summary>
    /// This is internal here, so a handler cannot read which types clash. Revit's
    /// DuplicateTypeNamesHandlerArgs exposes those ids through the public GetTypeIds method.
    /// </summary>
    internal ICollection<ElementId> TypeIds { get; }
}

public interface IDuplicateTypeNamesHandler
{
    DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args);
}

public class CopyPasteOptions
{
    internal IDuplicateTypeNamesHandler? Handler { get; private set; }
    public void SetDuplicateTypeNamesHandler(IDuplicateTypeNamesHandler handler) => Handler = handler;
}
