/*
 * Exception raised for document export failures; the message-taking constructors pass their
 * message through ExceptionMessageBuilder.BuildExportException before handing it to Exception,
 * while the parameterless one keeps the base default message.
 */
using MelveVia.Migrate.Common.Exceptions;
using System;

namespace MelveVia.Migrate.Migration.Google;

[Serializable]
public class DocumentExporterException : Exception
{
    public DocumentExporterException()
    {
    }

    public DocumentExporterException(string message)
        : base(ExceptionMessageBuilder.BuildExportException(message))
    {
    }

    public DocumentExporterException(string message, Exception innerException)
        : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
    {
    }
}
