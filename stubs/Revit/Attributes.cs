// Stand-in for the Revit API (Autodesk.Revit.Attributes): plain in-memory model, not Revit.
namespace Autodesk.Revit.Attributes;

public enum TransactionMode { Manual = 1, ReadOnly = 2 }

public enum RegenerationOption { Manual = 1 }

[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class TransactionAttribute : Attribute
{
    public TransactionAttribute(TransactionMode mode) { Mode = mode; }
    public TransactionMode Mode { get; }
}

[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class RegenerationAttribute : Attribute
{
    public RegenerationAttribute(RegenerationOption option) { Option = option; }
    public RegenerationOption Option { get; }
}
