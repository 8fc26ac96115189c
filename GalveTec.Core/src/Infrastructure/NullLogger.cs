/*
 * Logger that discards every message; one shared instance stands in where logging is not wanted.
 */
using System;
using GalveTec.Contracts.Services;

namespace GalveTec.Core.Infrastructure;

public sealed class NullLogger : IAppLogger
{
    /// <summary>
    /// The constructor is private, so this field is the only instance.
    /// </summary>
    public static readonly NullLogger Instance = new();

    private NullLogger()
    {
    }

    public void Info(string message)
    {
    }

    public void Warn(string message, Exception? exception = null)
    {
    }

    public void Error(string message, Exception? exception = null)
    {
    }
}
