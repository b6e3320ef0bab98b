/*
 * Exception type for processing failures, with the three usual constructors that pass a message
 * and inner exception to the base.
 */
using System;

internal sealed class ProcessingException : ApplicationException
{
    public ProcessingException()
    {
    }

    public ProcessingException(string message) 
        : base(message)
    {
    }

    public ProcessingException(string message, Exception inner) 
        : base(message, inner)
    {
    }
}
