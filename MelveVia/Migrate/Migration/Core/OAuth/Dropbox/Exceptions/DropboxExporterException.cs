/*
 * Exception for Dropbox export failures. The constructors that take a message pass it through
 * ExceptionMessageBuilder.BuildExportException, so Message holds the built text; the parameterless
 * constructor keeps the default message.
 */
using MelveVia.Migrate.Common.Exceptions;
using System;

namespace MelveVia.Migrate.Migration.Core.OAuth.Dropbox.Exceptions
{
    [Serializable]
    public class DropboxExporterException : Exception
    {
        public DropboxExporterException()
        {
        }

        public DropboxExporterException(string message) : base(ExceptionMessageBuilder.BuildExportException(message))
        {

        }

        public DropboxExporterException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        {

        }
    }
}
