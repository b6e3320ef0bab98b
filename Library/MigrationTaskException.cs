/*
 * Sealed exception that adds nothing to Exception beyond the empty, message and
 * message-with-inner-exception constructors.
 */
using System;

internal sealed class MigrationTaskException : Exception
{
    public MigrationTaskException()
    {

    }

    public MigrationTaskException(string message) : base(message)
    {

    }

    public MigrationTaskException(string message, Exception innerException) : base(message, innerException)
    {

    }
}
