/*
 * Exception for export failures. Its message-taking constructors pass the text through the shared
 * export message builder before handing it to the base class.
 */
using System;

[Serializable]
internal sealed class ExportException : Exception
{
    public ExportException()
    {
    }

    public ExportException(string message) : base(MelveVia.Migrate.Common.Exceptions.ExceptionMessageBuilder.BuildExportException(message))
    {
    }

    public ExportException(string message, Exception innerException) : base(MelveVia.Migrate.Common.Exceptions.ExceptionMessageBuilder.BuildExportException(message), innerException)
    {
    }
}
