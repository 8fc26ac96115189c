/*
 * Keeps, per year string, a marker file for a Turkish start in progress and a marker file that
 * disables it. Callers call MarkStarting before the start and MarkCompleted after it succeeds. If
 * a started marker is still present at the next check, CanStartTurkish treats the last start as
 * failed: it turns that marker into a disabled marker and refuses. Reset clears both markers.
 */
using System;
using System.IO;

namespace GalveTec.Core.Interface;

public static class TurkishStartupGuard
{
    public static string DefaultDirectory { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GalveTec",
        "Revit", "settings");

    private static string StartedFile(string directory, string year)
        => Path.Combine(directory, "turkce-acilis-" + year + ".txt");

    private static string DisabledFile(string directory, string year)
        => Path.Combine(directory, "turkce-kapali-" + year + ".txt");

    /// <summary>
    /// Returns true to allow the start; justDisabled is true only on the call that has just written
    /// the disabled marker.
    /// </summary>
    public static bool CanStartTurkish(
        string year, out bool justDisabled, string? directory = null)
    {
        justDisabled = false;
        var root = directory ?? DefaultDirectory;
        try
        {
            if (File.Exists(DisabledFile(root, year)))
            {
                return false;
            }

            // With no disabled marker and no leftover started marker, the last start either
            // completed or never ran.
            if (!File.Exists(StartedFile(root, year)))
            {
                return true;
            }

            Directory.CreateDirectory(root);
            // The disabled marker keeps the timestamp read from the started marker, and then the
            // started marker is removed.
            File.WriteAllText(DisabledFile(root, year),
                "Türkçe açılış tamamlanamadı: " + File.ReadAllText(StartedFile(root, year)).Trim());
            File.Delete(StartedFile(root, year));
            justDisabled = true;
            return false;
        }
        catch (Exception)
        {
            // An I/O failure allows the start, even when justDisabled was not set.
            return true;
        }
    }

    public static bool IsDisabled(string year, string? directory = null)
    {
        try
        {
            return File.Exists(DisabledFile(directory ?? DefaultDirectory, year));
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// The timestamp written here is what CanStartTurkish later copies into the disabled marker.
    /// </summary>
    public static void MarkStarting(string year, string? directory = null)
    {
        var root = directory ?? DefaultDirectory;
        try
        {
            Directory.CreateDirectory(root);
            File.WriteAllText(StartedFile(root, year), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// File.Delete does nothing when the file is absent, so calling this twice is harmless.
    /// </summary>
    public static void MarkCompleted(string year, string? directory = null)
    {
        try
        {
            File.Delete(StartedFile(directory ?? DefaultDirectory, year));
        }
        catch (Exception)
        {
        }
    }

    public static void Reset(string year, string? directory = null)
    {
        var root = directory ?? DefaultDirectory;
        try
        {
            // If this first delete throws, the disabled marker stays.
            File.Delete(StartedFile(root, year));
            File.Delete(DisabledFile(root, year));
        }
        catch (Exception)
        {
        }
    }
}
