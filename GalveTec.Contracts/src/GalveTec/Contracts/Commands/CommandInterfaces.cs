using System;
using GalveTec.Contracts.Localization;

namespace GalveTec.Contracts.Commands;

/// <summary>One GalveTec command as the ribbon and the command runner see it.</summary>
public interface IGalveTecCommand
{
    string Id { get; }
    LocalizedText DisplayName { get; }
    LocalizedText Description { get; }
    string TabKey { get; }
    string PanelKey { get; }
    string IconKey { get; }
    Type SettingsType { get; }
    string EditorKey { get; }
    bool PersistsEditorSettings { get; }
    CommandAvailability Availability { get; }
    ExecutionResult Execute(ICommandContext context, object? settings);
    void PrepareSettings(ICommandContext context, object? settings);
    PreviewResult? Preview(ICommandContext context, object? settings);
}

/// <summary>What a command sees of its host while it runs.</summary>
public interface ICommandContext
{
    AppLanguage Language { get; }
    void LogInfo(string message);
    void LogError(string message, Exception? exception = null);
}

/// <summary>A dedicated settings editor for a command; true when the user confirmed.</summary>
public interface ICommandEditor
{
    bool Show(object? settings, LocalizedText title, AppLanguage language, nint ownerWindow);
}
