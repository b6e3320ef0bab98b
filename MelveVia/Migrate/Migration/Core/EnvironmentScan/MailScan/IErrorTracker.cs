/*
 * Records an error that is given only as a message string.
 */
namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan
{
    public interface IErrorTracker
    {
        void TrackError(string errorMessage);
    }
}
