/*
 * Adds DevTrace overloads to NLog loggers that mirror Trace's argument shapes. Every body is
 * empty, so each call writes nothing and its arguments are discarded.
 */
using NLog;
using System;

namespace MelveVia.Migrate.Common
{
    public static class LoggerExtensions
    {
        public static void DevTrace(this Logger logger, string message)
        {
        }

        public static void DevTrace(this Logger logger, Exception exception, string message)
        {
        }

        public static void DevTrace(this Logger logger, string message, params object[] args)
        {
        }

        public static void DevTrace(this Logger logger, Exception exception, string message, params object[] args)
        {
        }
    }
}
