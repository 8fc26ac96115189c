using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GalveTec.Contracts.Commands;

namespace GalveTec.Revit.Adapter.Framework;

/// <summary>The command context with the Revit objects of the current call; UiDocument and
/// Document are null when nothing is open.</summary>
public interface IRevitCommandContext : ICommandContext
{
    UIApplication UiApplication { get; }
    UIDocument? UiDocument { get; }
    Document? Document { get; }
}

/// <summary>Runs one GalveTec command for Revit's external-command entry point and maps the
/// outcome to Revit's Result.</summary>
public interface ICommandRunner
{
    Result Run(IGalveTecCommand command, ExternalCommandData commandData);
}
