using System.Windows;
using System.Windows.Media;

namespace GalveTec.Revit.UI.Windows;

public sealed partial class RoomFinishWindow
{
    /// <summary>
    /// The nearest ancestor of the given type in the visual tree, starting above the element.
    /// </summary>
    private static T? FindParent<T>(DependencyObject? child) where T : DependencyObject
    {
        var current = child is null ? null : ParentOf(child);
        while (current is not null)
        {
            if (current is T found)
                return found;
            current = ParentOf(current);
        }
        return null;
    }

    /// <summary>
    /// The element itself when it has the type, otherwise the first descendant of that type
    /// (depth first).
    /// </summary>
    private static T? FindChild<T>(DependencyObject? parent) where T : DependencyObject
    {
        if (parent is null)
            return null;
        if (parent is T self)
            return self;
        // A template is applied only on layout; applying it here lets an editing element that
        // has not been laid out yet still show its parts.
        if (parent is FrameworkElement element)
            element.ApplyTemplate();
        var count = parent is Visual ? VisualTreeHelper.GetChildrenCount(parent) : 0;
        for (var i = 0; i < count; i++)
        {
            if (FindChild<T>(VisualTreeHelper.GetChild(parent, i)) is { } found)
                return found;
        }
        return null;
    }

    private static DependencyObject? ParentOf(DependencyObject element) =>
        element is Visual ? VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element)
                          : LogicalTreeHelper.GetParent(element);
}
