using System.Collections.Concurrent;
using Autodesk.Revit.UI;

namespace GalveTec.Revit.Addin.Framework;

/// <summary>
/// Revit API çağrılarını Revit'in API bağlamına taşır: kuyruğa alınan işler
/// bir sonraki ExternalEvent çağrısında sırayla koşar.
/// </summary>
internal sealed class ActionExternalEvent : IExternalEventHandler
{
    private readonly ConcurrentQueue<Action<UIApplication>> _actions = new();
    private readonly ExternalEvent _event;
    private readonly string _name;

    public ActionExternalEvent(string name)
    {
        _name = name;
        _event = ExternalEvent.Create(this);
    }

    public void Enqueue(Action<UIApplication> action)
    {
        _actions.Enqueue(action);
        _event.Raise();
    }

    public void Execute(UIApplication app)
    {
        while (_actions.TryDequeue(out var action))
            action(app);
    }

    public string GetName() => _name;
}
