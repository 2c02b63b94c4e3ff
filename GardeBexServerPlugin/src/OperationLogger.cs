/*
 * Shortcuts over LoggingOracle.Log for the Sys.SW subsystem: a line with an exception goes out at
 * Error with the exception's message appended, one without at Info.
 */
using System;
using IR.Integriti.Common;
using IR.Integriti.Integration.Interface;

namespace GardeBexServerPlugin
{
    /// <summary>
    /// Log lines of the requests a connection serves.
    /// </summary>
    public static class OperationLogger
    {
        public static void LogLine(LoggingOracle loggingOracle, string message, Exception ex = null) =>
            loggingOracle.Log(Sys.SW, ex == null ? message : $"{message}: {ex.Message}", ex == null ? LogVerbosity.Info : LogVerbosity.Error);

        public static void Debug(LoggingOracle loggingOracle, string message) => loggingOracle.Log(Sys.SW, message, LogVerbosity.Debug);
    }
}
