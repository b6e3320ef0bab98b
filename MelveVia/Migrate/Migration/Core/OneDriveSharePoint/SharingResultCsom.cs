/*
 * Holds an error message and a status code from a sharing call; both are strings and start null.
 */
namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    public class SharingResultCsom
    {
        private string _errorMessage;
        private string _statusCode;

        public string ErrorMessage { get => _errorMessage; set => _errorMessage = value; }
        public string StatusCode { get => _statusCode; set => _statusCode = value; }
    }
}
