// Stand-in for the Revit API (Autodesk.Revit.Exceptions): plain in-memory model, not Revit.
namespace Autodesk.Revit.Exceptions;

/// <summary>
/// Derives straight from System.Exception in this stub, while Revit's class derives from
/// System.ApplicationException, so catching System.ApplicationException catches Revit's exceptions
/// but not these.
/// </summary>
public class ApplicationException : System.Exception
{
    public ApplicationException() { }
    public ApplicationException(string message) : base(message) { }
    public ApplicationException(string message, System.Exception inner) : base(message, inner) { }
}

public class ArgumentException : ApplicationException
{
    public ArgumentException() { }
    public ArgumentException(string message) : base(message) { }
    public ArgumentException(string message, string paramName) : base(message) { ParamName = paramName; }
    public string? ParamName { get; }
}

public class ArgumentNullException : ArgumentException
{
    public ArgumentNullException(string paramName) : base($"The argument {paramName} is null.", paramName) { }
}

public class ArgumentOutOfRangeException : ArgumentException
{
    public ArgumentOutOfRangeException(string message) : base(message) { }
}

public class ArgumentsInconsistentException : ArgumentException
{
    public ArgumentsInconsistentException(string message) : base(message) { }
}

public class InvalidObjectException : ArgumentException
{
    public InvalidObjectException(string message) : base(message) { }
}

public class FileArgumentNotFoundException : ArgumentException
{
    public FileArgumentNotFoundException(string message) : base(message) { }
}

public class FileArgumentAlreadyExistsException : ArgumentException
{
    public FileArgumentAlreadyExistsException(string message) : base(message) { }
}

public class InvalidOperationException : ApplicationException
{
    public InvalidOperationException() { }
    public InvalidOperationException(string message) : base(message) { }
}

public class ModificationOutsideTransactionException : InvalidOperationException
{
    public ModificationOutsideTransactionException(string message) : base(message) { }
}

public class ModificationForbiddenException : InvalidOperationException
{
    public ModificationForbiddenException(string message) : base(message) { }
}

public class CorruptModelException : ApplicationException
{
    public CorruptModelException(string message) : base(message) { }
    public CorruptModelException(string message, System.Exception inner) : base(message, inner) { }
}

public class OperationCanceledException : ApplicationException
{
    public OperationCanceledException(string message) : base(message) { }
}
