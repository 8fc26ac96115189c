// Stand-in for the Revit API (Autodesk.Revit.UI ExternalEvent, IExternalEventHandler, ExternalEventRequest):
// plain in-memory model, not Revit.
//
// Revit queues a raised event and calls the handler later, in API context, with its UIApplication. Here there is no
// message loop: Raise() calls handler.Execute at once, on the caller's thread, with the current session (the
// UIApplication built last, see UIApplication.cs), and returns Accepted. A Raise from inside that Execute returns
// Pending and makes Execute run once more after it returns. Without a session, or after Dispose, it returns Denied.
// An exception from Execute reaches the caller of Raise.
namespace Autodesk.Revit.UI;

public interface IExternalEventHandler
{
    void Execute(UIApplication app);
    string GetName();
}

public enum ExternalEventRequest
{
    Accepted,
    Pending,
    Denied,
    TimedOut,
}

public class ExternalEvent : IDisposable
{
    readonly IExternalEventHandler _handler;
    bool _running;
    bool _pending;
    bool _disposed;

    ExternalEvent(IExternalEventHandler handler) { _handler = handler; }

    public static ExternalEvent Create(IExternalEventHandler handler) =>
        new(handler ?? throw new ArgumentNullException(nameof(handler)));

    public bool IsPending => _pending;

    public ExternalEventRequest Raise()
    {
        if (_disposed || UIApplication.Current is not { } application)
            return ExternalEventRequest.Denied;
        if (_running)
        {
            _pending = true;
            return ExternalEventRequest.Pending;
        }

        _running = true;
        try
        {
            do
            {
                _pending = false;
                _handler.Execute(application);
            } while (_pending && !_disposed);
        }
        finally
        {
            _running = false;
            _pending = false;
        }
        return ExternalEventRequest.Accepted;
    }

    public void Dispose() => _disposed = true;
}
