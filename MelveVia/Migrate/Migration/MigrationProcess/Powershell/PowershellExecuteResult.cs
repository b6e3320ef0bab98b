
/*
 * Holds the outcome of one PowerShell run: Success, ErrorMessage with the caught exception's
 * message, and Message carrying the script's returned output text.
 */
namespace MelveVia.Migrate.Migration.MigrationProcess.Powershell
{
    public class PowershellExecuteResult
    {
        public PowershellExecuteResult(bool success, string errorMessage = null, string returnedOutput = null)
        {
            Success = success;
            ErrorMessage = errorMessage;
            Message = returnedOutput;
        }

        public bool Success { get; }

        public string ErrorMessage { get; }

        public string Message { get; }

    }
}
