/*
 * Signals a Dropbox item that could not be found. The constructors that take a message pass it
 * through ExceptionMessageBuilder.BuildExportException before handing it to Exception, while the
 * parameterless one keeps the default message.
 */
using System;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Migration.Dropbox
{
    /// <summary>
    /// Exception raised when a Dropbox item cannot be found
    /// </summary>
    [Serializable]
    public class DropboxNotFoundException : Exception
    {
        public DropboxNotFoundException()
        {
        }

        public DropboxNotFoundException(string message)
            : base(ExceptionMessageBuilder.BuildExportException(message))
        {
        }

        public DropboxNotFoundException(string message, Exception inner)
            : base(ExceptionMessageBuilder.BuildExportException(message), inner)
        {
        }
    }
}
