using MelveVia.Migrate.Common.Exceptions;
using System;

namespace MelveVia.Migrate.Migration.Core.Exceptions
{
	/// <summary>
	/// Exception thrown when a header name is above the limit that a system can accept.
	/// </summary>
	[Serializable]
    public class OversizedHeaderException : Exception
	{
        public OversizedHeaderException() { }
        /// <summary>
        /// The header name limit is not checked here; the message is wrapped by
        /// ExceptionMessageBuilder like the other import exceptions.
        /// </summary>
        public OversizedHeaderException(string message) : base(ExceptionMessageBuilder.BuildImportException(message)) { }
        public OversizedHeaderException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildImportException(message), innerException) { }
    }
}
