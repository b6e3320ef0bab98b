/*
 * Translates DebugLevel values, or their names as text, to NLog levels through a fixed table,
 * falling back to Off whenever a value cannot be parsed or mapped. Warning maps to NLog Warn and
 * Information to Info; the other four names match one to one. The string overloads parse
 * case-insensitively, so "warning" and "WARNING" both give LogLevel.Warn.
 */
using NLog;
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Common
{
    public static class LogLevelMapper
    {
        private static Dictionary<DebugLevel, LogLevel> _logLevelMap = new Dictionary<DebugLevel, LogLevel>()
        {
            { DebugLevel.Off, LogLevel.Off },
            { DebugLevel.Error, LogLevel.Error },
            { DebugLevel.Warning, LogLevel.Warn },
            { DebugLevel.Information, LogLevel.Info },
            { DebugLevel.Debug, LogLevel.Debug },
            { DebugLevel.Trace, LogLevel.Trace }
        };

        public static LogLevel GetMappedNLogLogLevelOrDefault(DebugLevel debugLevel)
        {
            // A DebugLevel value absent from the table, such as a cast number with no entry,
            // yields Off.
            if (_logLevelMap.TryGetValue(debugLevel, out LogLevel result))
                return result;
            return LogLevel.Off;
        }

        public static LogLevel GetMappedNLogLogLevelOrDefault(string debugLevel)
        {
            if (!string.IsNullOrEmpty(debugLevel) && Enum.TryParse(debugLevel, true, out DebugLevel result1))
                return _logLevelMap[result1];
            return LogLevel.Off;
        }

        public static DebugLevel GetDebugLevelOrDefault(string debugLevel)
        {
            // Unlike the NLog overloads, this returns the parsed DebugLevel itself. Null, empty or
            // unparseable text yields DebugLevel.Off.
            if (!string.IsNullOrEmpty(debugLevel) && Enum.TryParse(debugLevel, true, out DebugLevel debugLevel1))
                return debugLevel1;
            return DebugLevel.Off;
        }
    }
}
