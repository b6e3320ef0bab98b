/*
 * Exception type whose constructors that take a message format the text through
 * ExceptionMessageBuilder.BuildExportException; the parameterless constructor keeps the default
 * message.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Exceptions;
using System;

namespace MelveVia.Migrate.Migration.Core
{
	[Serializable]
	public class MessageTooLargeException : Exception
	{
		public MessageTooLargeException()
		{ }

		public MessageTooLargeException(string message)
			: base(ExceptionMessageBuilder.BuildExportException(message))
		{ }

		public MessageTooLargeException(string message, Exception innerException)
			: base(ExceptionMessageBuilder.BuildExportException(message), innerException)
		{ }
	}
}
