/*
 * Thread-guarded file logger that appends one line per call, plus the exception text when one is
 * given, and swallows every I/O failure. The target file is chosen again from the clock on each
 * write.
 */
using System;
using System.IO;
using GalveTec.Contracts.Services;

namespace GalveTec.Core.Infrastructure;

/// <summary>
/// Appends to one file per day, named from local time, for example galvetec-20240315.log.
/// </summary>
public sealed class FileLogger : IAppLogger
{
    /// <summary>
    /// Serialises writes from threads that share this instance; other instances or processes are
    /// not covered.
    /// </summary>
    private readonly object _sync = new();

    public FileLogger(string directory)
    {
        Directory = directory;
    }

    public string Directory { get; }

    /// <summary>
    /// Built from DateTime.Now on every read, so a write after local midnight goes to the next
    /// day's file.
    /// </summary>
    public string CurrentFilePath =>
        Path.Combine(Directory, string.Format("galvetec-{0:yyyyMMdd}.log", DateTime.Now));

    public void Info(string message) => Write("INFO ", message, null);
    public void Warn(string message, Exception? exception = null) => Write("WARN ", message, exception);
    public void Error(string message, Exception? exception = null) => Write("ERROR", message, exception);

    private void Write(string level, string message, Exception? exception)
    {
        try
        {
            lock (_sync)
            {
                // Recreated before each append, so a directory deleted while the program runs
                // comes back on the next write.
                System.IO.Directory.CreateDirectory(Directory);
                var line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
                if (exception is not null)
                {
                    // Exception.ToString adds the type, message and stack trace on the lines after
                    // the header.
                    line += Environment.NewLine + exception;
                }

                File.AppendAllLines(CurrentFilePath, new[] { line });
            }
        }
        catch
        {
        }
    }
}
