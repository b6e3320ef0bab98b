/*
 * Serializable exception whose message constructors run the text through
 * ExceptionMessageBuilder.BuildImportException. The two-argument form also keeps the given inner
 * exception as its cause.
 */
using MelveVia.Migrate.Common.Exceptions;
using System;

namespace MelveVia.Migrate.Migration.Core.Exceptions
{
	[Serializable]
    public class PathTruncationException : Exception
	{
		public PathTruncationException() { }
		public PathTruncationException(string message) : base(ExceptionMessageBuilder.BuildImportException(message)) { }
		public PathTruncationException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildImportException(message), innerException) { }
	}
}
