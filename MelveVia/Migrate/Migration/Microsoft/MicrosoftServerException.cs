/*
 * Defines a serializable exception for server failures whose constructors pass the message and
 * inner exception straight to Exception, without the message building used by the exporter and
 * importer exceptions.
 */
using System;
using System.Runtime.Serialization;

namespace MelveVia.Migrate.Migration.Microsoft;

[Serializable]
public class MicrosoftServerException : Exception
{
    public MicrosoftServerException()
        : base()
    {
    }

    public MicrosoftServerException(string message)
        : base(message)
    {
    }

    public MicrosoftServerException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    protected MicrosoftServerException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
