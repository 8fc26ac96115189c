/*
 * Takes one command from the Revit entry point to a Revit Result. It builds a context from the
 * runtime's logger and language, then asks for a refusal, where the licence is checked before
 * document and view availability. It loads and prepares settings, lets an editor change them, and
 * asks for confirmation of any preview. It then executes the command, shows the outcome, and maps
 * it to Succeeded, Failed or Cancelled. Any exception at any stage is logged and shown, and the
 * run returns Failed.
 */
using Autodesk.Revit.UI;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Core.Infrastructure;
using GalveTec.Core.Licensing;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;
using GalveTec.Revit.UI.Windows;

namespace GalveTec.Revit.Addin.Framework;

/// <summary>
/// Bir komutu baştan sona koşar: lisans kapısı, uygunluk, ayarlar, düzenleyici,
/// ön izleme, tek işlem içinde yürütme ve sonucun gösterilmesi. Kendi işlemini
/// açan komutlar (ModifiesDocument false) işlemsiz koşar.
/// </summary>
internal sealed class CommandRunner : ICommandRunner
{
    public Result Run(IGalveTecCommand command, ExternalCommandData commandData)
    {
        var logger = GalveTecRuntime.Logger ?? NullLogger.Instance;
        var language = GalveTecRuntime.Language;
        var context = new RevitCommandContext(commandData.Application, logger, language);
        var title = command.DisplayName.Get(language);
        try
        {
            var refusal = Refusal(command, context);
            if (refusal != null)
            {
                TaskDialog.Show(title, refusal.Get(language));
                return Result.Failed;
            }

            // Settings come from the store under the command id; when there is no store or no
            // saved entry, a new instance is made through the parameterless constructor.
            var settings = command.SettingsType == typeof(EmptySettings)
                ? EmptySettings.Instance
                : GalveTecRuntime.SettingsStore?.Load(command.SettingsType, command.Id)
                  ?? Activator.CreateInstance(command.SettingsType)!;
            // Preparation runs before the editor so the editor can show data taken from the
            // document, such as the views a roll layout may use.
            command.PrepareSettings(context, settings);
            if (!Edit(command, settings, language, commandData.Application.MainWindowHandle))
                return Result.Cancelled;

            var preview = command.Preview(context, settings);
            if (preview != null && !Confirm(preview, language))
                return Result.Cancelled;

            var availability = command.Availability;
            // A command that modifies the document runs inside one transaction; a command that
            // declares otherwise opens its own transactions, or needs none.
            var result = availability.ModifiesDocument && context.Document != null
                ? TransactionRunner.RunSingle(context.Document, title, () => command.Execute(context, settings),
                    availability.SuppressRevitWarnings)
                : command.Execute(context, settings);
            // A cancelled result ends the run quietly, with no dialog.
            if (result.IsCancelled)
                return Result.Cancelled;

            Show(title, result, language);
            return result.Success ? Result.Succeeded : Result.Failed;
        }
        catch (Exception ex)
        {
            logger.Error("Komut başarısız: " + command.Id, ex);
            TaskDialog.Show(title, ex.Message);
            return Result.Failed;
        }
    }

    /// <summary>
    /// The reason the command may not run now, or null. A missing licence service counts as
    /// inactive.
    /// </summary>
    private static LocalizedText? Refusal(IGalveTecCommand command, IRevitCommandContext context) =>
        LicenseGate.RequiresLicense(command.Id) && GalveTecRuntime.License is not { IsActive: true }
            ? new LocalizedText("Bu komut lisans ister.", "This command requires a license.")
            : CommandAvailabilityCheck.Refusal(command, context);

    private static bool Edit(IGalveTecCommand command, object settings, AppLanguage language, nint owner)
    {
        // Commands with a registered editor save their settings only when they opt in; otherwise
        // the generic settings window is shown, and the settings are saved whenever it is
        // confirmed.
        var editor = CommandEditors.Find(command.EditorKey);
        if (editor != null)
        {
            if (!editor.Show(settings, command.DisplayName, language, owner))
                return false;
            if (command.PersistsEditorSettings)
                GalveTecRuntime.SettingsStore?.Save(command.Id, settings);
            return true;
        }

        // With no editor and no settings, no window is shown.
        if (settings is EmptySettings)
            return true;
        if (!SettingsWindow.ShowFor(settings, command.DisplayName, language, owner))
            return false;
        GalveTecRuntime.SettingsStore?.Save(command.Id, settings);
        return true;
    }

    private static bool Confirm(PreviewResult preview, AppLanguage language)
    {
        // A row with target Door 1, before A, after B and note x reads "Door 1: A → B (x)".
        var lines = preview.Rows.Select(r => $"{r.Target}: {r.Before} → {r.After}{(r.Note is null ? "" : " (" + r.Note + ")")}")
            .Concat(preview.Warnings ?? []);
        var dialog = new TaskDialog(preview.Title.Get(language))
        {
            MainInstruction = preview.Title.Get(language),
            MainContent = string.Join(Environment.NewLine, lines),
            CommonButtons = TaskDialogCommonButtons.Ok | TaskDialogCommonButtons.Cancel,
        };
        // Only OK confirms the preview, and any other way of closing the dialog cancels the
        // command.
        return dialog.Show() == TaskDialogResult.Ok;
    }

    private static void Show(string title, ExecutionResult result, AppLanguage language)
    {
        // The message comes first, then the changed, unchanged and error lines, and null lists are
        // skipped.
        var lines = new[] { result.Message.Get(language) }
            .Concat(result.ChangedItems ?? []).Concat(result.UnchangedItems ?? []).Concat(result.Errors ?? []);
        TaskDialog.Show(title, string.Join(Environment.NewLine, lines));
    }
}
