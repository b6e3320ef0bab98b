/*
 * Exception for IMAP export failures; the constructors that take a message pass it through
 * ExceptionMessageBuilder.BuildExportException first, while the parameterless one keeps the
 * default message.
 */
using System;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Migration.Imap
{
    [Serializable]
    public class ImapExporterException : Exception
    {
        public ImapExporterException()
        {
        }

        public ImapExporterException(string message) : base(ExceptionMessageBuilder.BuildExportException(message))
        {
        }

        public ImapExporterException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        {
        }

    }
}
