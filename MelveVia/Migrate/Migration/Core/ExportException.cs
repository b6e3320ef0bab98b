/*
 * Exception for export failures. Messages given to the constructors pass through
 * ExceptionMessageBuilder.BuildExportException before reaching the base Exception, while the
 * parameterless constructor keeps the base default.
 */
using MelveVia.Migrate.Common.Exceptions;
using System;

namespace MelveVia.Migrate.Migration.Core;

[Serializable]
internal sealed class ExportException : Exception
{
    public ExportException()
    {
    }

    public ExportException(string message)
        : base(ExceptionMessageBuilder.BuildExportException(message))
    {
    }

    public ExportException(string message, Exception innerException)
        : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
    {
    }
}
