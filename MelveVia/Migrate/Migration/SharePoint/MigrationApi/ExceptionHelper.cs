/*
 * Extension that logs an exception with the calling method's name and adds the Azure error code
 * when it is a RequestFailedException. It never returns normally.
 */
using Azure;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi
{
    public static class ExceptionHelper
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger(nameof(MelveVia.Migrate.Migration.SharePoint.MigrationApi));
        public static void LogThrowException(this Exception exception, string method)
        {
            Logger.Error(exception, ADLogMessages.ExceptionHelperLogThrowExceptionError01 + method + @": " + exception.Message);

            if (exception is RequestFailedException requestFailedException)
            {
                Logger.Error(ADLogMessages.ExceptionHelperLogThrowExceptionError03, requestFailedException.ErrorCode);
            }

            // GetBaseException follows InnerException to the innermost exception. Throwing that
            // object starts a new stack trace, so the outer exception's trace survives only in the
            // log entry.
            throw exception.GetBaseException();
        }
    }
}
