/*
 * Defines a serializable exception for export failures; the constructors that take a message pass
 * it through ExceptionMessageBuilder.BuildExportException before handing it to Exception, while
 * the parameterless and serialization constructors do not.
 */
using MelveVia.Migrate.Common.Exceptions;
using System;
using System.Runtime.Serialization;

namespace MelveVia.Migrate.Migration.Microsoft;

[Serializable]
public class MicrosoftExporterException : Exception
{
    public MicrosoftExporterException()
        : base()
    {
    }

    public MicrosoftExporterException(string message)
        : base(ExceptionMessageBuilder.BuildExportException(message))
    {
    }

    public MicrosoftExporterException(string message, Exception innerException)
        : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
    {
    }

    protected MicrosoftExporterException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
