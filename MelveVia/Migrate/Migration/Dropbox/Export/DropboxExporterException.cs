/*
 * Exception for failed Dropbox export steps; the message-taking constructors pass their text
 * through ExceptionMessageBuilder.BuildExportException, while the parameterless and serialization
 * constructors skip the builder.
 */
using MelveVia.Migrate.Common.Exceptions;
using System;
using System.Runtime.Serialization;

namespace MelveVia.Migrate.Migration.Dropbox.Export
{
    [Serializable]
    public class DropboxExporterException : Exception
    {
        public DropboxExporterException() { }

        public DropboxExporterException(string message)
            : base(ExceptionMessageBuilder.BuildExportException(message)) { }

        public DropboxExporterException(string message, Exception innerException)
            : base(ExceptionMessageBuilder.BuildExportException(message), innerException) { }

        protected DropboxExporterException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
