/*
 * Defines an exception type whose message-taking constructors pass the text through
 * ExceptionMessageBuilder.BuildExportException before storing it. The parameterless constructor
 * keeps the base Exception message.
 */
using System;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Common
{
    [Serializable]
    public class ImmediateRetryIgnoreErrorException : Exception
    {
        public ImmediateRetryIgnoreErrorException()
        {
        }

        public ImmediateRetryIgnoreErrorException(string message) : base(ExceptionMessageBuilder.BuildExportException(message))
        {
        }

        /// <summary>
        /// The built message is passed to the two-argument constructor, which applies
        /// BuildExportException to it once more and keeps innerException as InnerException.
        /// </summary>
        public ImmediateRetryIgnoreErrorException(Exception innerException) : this(ExceptionMessageBuilder.BuildExportException(innerException.Message), innerException)
        {
        }

        public ImmediateRetryIgnoreErrorException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        {
        }
    }
}
