using MelveVia.Migrate.Common.Exceptions;
using System;

namespace MelveVia.Migrate.Migration.Core.Exceptions
{
	/// <summary>
	/// Exception thrown when a header value is above the limit that a system can accept.
	/// </summary>
	[Serializable]
    public class OversizedHeaderValueException : Exception
    {
        public OversizedHeaderValueException() { }
        /// <summary>
        /// The message is wrapped by ExceptionMessageBuilder, the same way the header name
        /// exception wraps its own.
        /// </summary>
        public OversizedHeaderValueException(string message) : base(ExceptionMessageBuilder.BuildImportException(message)) { }
        public OversizedHeaderValueException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildImportException(message), innerException) { }
    }
}
