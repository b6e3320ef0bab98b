/*
 * Exception for import errors; a supplied message first passes through
 * ExceptionMessageBuilder.BuildImportException, and the parameterless form keeps the default
 * message.
 */
using System;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Migration.Google;

[Serializable]
internal sealed class ImportException : Exception
{
	public ImportException()
	{
	}

	public ImportException(string message)
		: base(ExceptionMessageBuilder.BuildImportException(message))
	{
	}

	public ImportException(string message, Exception innerException)
		: base(ExceptionMessageBuilder.BuildImportException(message), innerException)
	{
	}
}
