/*
 * Exception type whose message constructors pass the text through
 * ExceptionMessageBuilder.BuildExportException, so Message holds the built text rather than the
 * raw argument. The parameterless constructor keeps the base default message.
 */
using MelveVia.Migrate.Common.Exceptions;
using System;

namespace MelveVia.Migrate.Migration.Google.Exceptions
{
    [Serializable]
    public class DownloadFileRestrictedException : Exception
    {
        public DownloadFileRestrictedException()
        {
        }

        public DownloadFileRestrictedException(string message)
            : base(ExceptionMessageBuilder.BuildExportException(message))
        {
        }

        public DownloadFileRestrictedException(string message, Exception innerException)
            : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        {
        }
    }
}
