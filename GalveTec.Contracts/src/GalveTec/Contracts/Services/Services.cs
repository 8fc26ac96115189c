using System;
using System.Collections.Generic;
using GalveTec.Contracts.Localization;

namespace GalveTec.Contracts.Services;

public interface IAppLogger
{
    void Info(string message);
    void Warn(string message, Exception? exception = null);
    void Error(string message, Exception? exception = null);
}

/// <summary>Per-command settings storage; Load returns a default instance when nothing is stored.</summary>
public interface ISettingsStore
{
    object Load(Type settingsType, string commandId);
    void Save(string commandId, object settings);
}

/// <summary>The session's licence state and window.</summary>
public interface ILicenseStatus
{
    bool IsActive { get; }
    void ShowWindow(IntPtr owner);
    void InterfacePreferenceChanged();
}

/// <summary>Runtime translation of the host program's own interface.</summary>
public interface IUiTranslation
{
    bool IsEnabled { get; }
    void SetEnabled(bool enabled);
}

/// <summary>The point the parcel browser opens at: WGS84 degrees and a label naming the parcel.</summary>
public sealed record ParcelStart(double Latitude, double Longitude, string Label);

/// <summary>The parcel browser's outcome: the taken parcels' GeoJSON, a failure message if any,
/// and the files the site downloaded.</summary>
public sealed record ParcelDownload(IReadOnlyList<string> Result, string? Failure, IReadOnlyList<string> SavedFiles);

/// <summary>The embedded parcel query browser.</summary>
public interface IParcelBrowser
{
    ParcelDownload Download(string downloadDirectory, nint ownerWindow, AppLanguage language, object? settings,
        ParcelStart? start = null, int existingParcelLines = 0);
}
