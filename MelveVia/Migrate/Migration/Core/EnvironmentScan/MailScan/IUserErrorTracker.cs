/*
 * Records an error against a scanned item, with an optional flag marking it as user level.
 */
using MelveVia.Grpc.Common.Models;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan
{
    public interface IUserErrorTracker
    {
        void TrackError(ItemToScan item, string errorMessage, bool userLevelError = false);
    }
}
