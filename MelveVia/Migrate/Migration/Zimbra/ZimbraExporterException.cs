/*
 * An exception whose message constructors pass the text through
 * ExceptionMessageBuilder.BuildExportException before storing it. The parameterless constructor
 * keeps the default message, and the type is marked Serializable.
 */
using System;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Migration.Zimbra
{
    [Serializable]
    public class ZimbraExporterException : Exception
    {
        public ZimbraExporterException()
        {
        }

        public ZimbraExporterException(string message) : base(ExceptionMessageBuilder.BuildExportException(message))
        {
        }

        public ZimbraExporterException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        {
        }
    }
}
