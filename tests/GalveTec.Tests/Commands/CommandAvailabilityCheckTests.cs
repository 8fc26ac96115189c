/*
 * Exercises CommandAvailabilityCheck.Refusal, which returns null when a command may run and a
 * localized reason otherwise. It also exercises TransactionRunner.RunSingle when a failure is
 * posted during the edit. The cases cover the active view, a missing document, a read-only model
 * and an error that surfaces when the transaction commits.
 */
using Autodesk.Revit.DB;
using GalveTec.Revit.Adapter.Commands;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Tests.Commands;

/// <summary>The availability rules the add-in's runner applies after its licence gate.</summary>
public class CommandAvailabilityCheckTests
{
    [Fact]
    public void PlanCommandRunsInAPlanButNotInASection()
    {
        var harness = CommandHarness.Open("RollLayout");
        Assert.Null(CommandAvailabilityCheck.Refusal(new GridNamingCommand(), harness.Context));

        // After switching the active view to element 503, the plan-only grid naming command is
        // refused while opening marks still pass, so the view rule is decided per command.
        harness.UiApplication.ActiveUIDocument!.ActiveView = harness.Get<View>(503);
        Assert.Equal("This command does not run in the active view.",
            CommandAvailabilityCheck.Refusal(new GridNamingCommand(), harness.Context)?.En);
        Assert.Null(CommandAvailabilityCheck.Refusal(new OpeningMarkCommand(), harness.Context));
    }

    [Fact]
    public void DocumentRulesFollowTheCommandsHints()
    {
        // A null model opens no document, yet the harness still builds a UIApplication and a
        // context to check against.
        var empty = CommandHarness.Open(null);
        Assert.Equal("Open a project first.", CommandAvailabilityCheck.Refusal(new OpeningMarkCommand(), empty.Context)?.En);
        Assert.Null(CommandAvailabilityCheck.Refusal(new AboutCommand(), empty.Context));

        // A read-only model refuses the commands the runner wraps in its transaction, not those that open their own.
        var readOnly = CommandHarness.Open("ReadOnly");
        Assert.Equal("This command only runs in an editable project file.",
            CommandAvailabilityCheck.Refusal(new OpeningMarkCommand(), readOnly.Context)?.En);
        Assert.Null(CommandAvailabilityCheck.Refusal(new MaterialsCommand(), readOnly.Context));
    }

    [Fact]
    public void AnEditThatRevitRollsBackAtCommit_IsNotReportedAsDone()
    {
        var revit = CommandHarness.Open("RoomFinish");
        // A fresh GUID gives a failure definition that no other test shares; its Error severity is
        // what this test relies on at commit.
        var overlap = new FailureDefinitionId(Guid.NewGuid());
        FailureDefinition.CreateFailureDefinition(overlap, FailureSeverity.Error, "Elements overlap.");

        // RunSingle must throw instead of returning the Ok result built inside the lambda, so a
        // rolled-back edit never reaches the user as done.
        Assert.Throws<InvalidOperationException>(() => TransactionRunner.RunSingle(revit.Document, "Edit", () =>
        {
            revit.Document.PostFailure(new FailureMessage(overlap));
            return ExecutionResult.Ok(new LocalizedText("Tamam.", "Done."));
        }));
    }
}
