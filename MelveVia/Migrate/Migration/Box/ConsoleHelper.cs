/*
 * Writes each progress line twice: once to the given logger at Info level, and once to the process
 * console in a colour the caller picks (gray for info, green for success). Both helpers format the
 * text once through Write.
 */
using System;
using NLog;

namespace MelveVia.Migrate.Migration.Box
{
    /// <summary>
    /// Progress lines written both to the log and to the console of the process.
    /// </summary>
    internal static class ConsoleHelper
    {
        public static void WriteInfo(Logger logger, string format, params object[] args)
        {
            Write(logger, ConsoleColor.Gray, format, args);
        }

        public static void WriteSuccess(Logger logger, string format, params object[] args)
        {
            Write(logger, ConsoleColor.Green, format, args);
        }

        private static void Write(Logger logger, ConsoleColor color, string format, object[] args)
        {
            var text = string.Format(format, args);
            logger.Info(text);
            // The current colour is saved here and restored after the line, so later console
            // output keeps its own colour.
            var previous = Console.ForegroundColor;
            Console.ForegroundColor = color;
            Console.WriteLine(text);
            Console.ForegroundColor = previous;
        }
    }
}
