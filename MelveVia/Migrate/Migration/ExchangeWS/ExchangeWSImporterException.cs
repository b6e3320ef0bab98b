/*
 * Two exception types for export and import failures: their message constructors pass the text
 * through ExceptionMessageBuilder's export or import builder, so Message holds the built text
 * rather than the raw argument.
 */
using System;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Migration.ExchangeWS;

[Serializable]
public class ExchangeWSExporterException : Exception
{
    public ExchangeWSExporterException() { }

    public ExchangeWSExporterException(string message)
        : base(ExceptionMessageBuilder.BuildExportException(message)) { }

    public ExchangeWSExporterException(string message, Exception innerException)
        : base(ExceptionMessageBuilder.BuildExportException(message), innerException) { }
}

[Serializable]
public class ExchangeWSImporterException : Exception
{
    public ExchangeWSImporterException() { }

    public ExchangeWSImporterException(string message)
        : base(ExceptionMessageBuilder.BuildImportException(message)) { }

    /// <summary>
    /// The inner exception is kept as given; only the message is rebuilt.
    /// </summary>
    public ExchangeWSImporterException(string message, Exception innerException)
        : base(ExceptionMessageBuilder.BuildImportException(message), innerException) { }
}
