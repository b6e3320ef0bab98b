/*
 * Serializable exception with the three standard constructors, each passing its message and inner
 * exception on to System.Exception.
 */
namespace MelveVia.Migrate.Common
{
    [System.Serializable]
    public class PowerShellException : System.Exception
    {
        public PowerShellException()
        {
        }

        public PowerShellException(string message) : base(message)
        {
        }

        public PowerShellException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
