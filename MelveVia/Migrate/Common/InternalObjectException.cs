/*
 * An exception whose message-taking constructors pass the text through
 * ExceptionMessageBuilder.BuildExportException before it reaches Exception. The parameterless form
 * keeps the default message.
 */
using System;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Common
{
    [Serializable]
    public class InternalObjectException : Exception
    {
        public InternalObjectException()
        {
        }

        public InternalObjectException(string message) : base(ExceptionMessageBuilder.BuildExportException(message))
        {
        }

        public InternalObjectException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        {
        }
    }
}
