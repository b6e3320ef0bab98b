/*
 * Exception type raised when a PowerShell function script cannot be loaded, for example when the
 * embedded resource holding it is missing.
 */
namespace MelveVia.Migrate.Migration.PowerShell
{
        [Serializable]
        public class PowerShellFunctionException : Exception
        {
            public PowerShellFunctionException() { }
            public PowerShellFunctionException(string message) : base(message) { }
            public PowerShellFunctionException(string message, Exception inner) : base(message, inner) { }
        }
    }
