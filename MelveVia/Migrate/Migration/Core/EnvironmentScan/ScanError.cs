/*
 * Pairs a user id with an error message; the parameterless constructor leaves both null to be set
 * later.
 */
namespace MelveVia.Migrate.Migration.Core.EnvironmentScan
{
    public class ScanError
    {
        public ScanError()
        {

        }

        public ScanError(string userId, string message)
        {
            UserId = userId;
            Message = message;
        }

        public string UserId
        {
            get; set;
        }

        public string Message
        {
            get; set;
        }
    }
}
