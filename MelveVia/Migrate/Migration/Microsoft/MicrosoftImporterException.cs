/*
 * Defines a serializable exception for import failures; the constructors that take a message pass
 * it through ExceptionMessageBuilder.BuildImportException before handing it to Exception, while
 * the parameterless and serialization constructors do not.
 */
using MelveVia.Migrate.Common.Exceptions;
using System;
using System.Runtime.Serialization;

namespace MelveVia.Migrate.Migration.Microsoft;

[Serializable]
public class MicrosoftImporterException : Exception
{
    public MicrosoftImporterException()
        : base()
    {
    }

    public MicrosoftImporterException(string message)
        : base(ExceptionMessageBuilder.BuildImportException(message))
    {
    }

    public MicrosoftImporterException(string message, Exception innerException)
        : base(ExceptionMessageBuilder.BuildImportException(message), innerException)
    {
    }

    protected MicrosoftImporterException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
