/*
 * Turns the raw command-line array into an Arguments object using the CommandLine library's
 * default parser. Any exception thrown while parsing is logged and then rethrown to the caller.
 */
using MelveVia.Installer.Utils.Models;
using CommandLine;
using NLog;

namespace MelveVia.Installer.Utils.Services
{
    /// <summary>
    /// Arguments parser.
    /// </summary>
    internal class ArgumentsParser : IArgumentsParser
    {
        /// <summary>
        /// Application logger.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetLogger("ArgumentsParser");

        public Arguments Parse(string[] arguments)
        {
            try
            {
                // The default parser reports bad input itself instead of throwing, so a malformed
                // command line reaches the caller as the result's Value rather than as an
                // exception.
                return Parser.Default.ParseArguments<Arguments>(arguments).Value;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to parse arguments");
                throw;
            }
        }
    }
}
