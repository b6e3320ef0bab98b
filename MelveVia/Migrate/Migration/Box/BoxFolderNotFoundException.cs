using System;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Migration.Box;

/// <summary>
///     Exception thrown when the initial Box folder could not be retrieved.
/// </summary>
[Serializable]
public class BoxFolderNotFoundException : Exception
{
	/// <summary>
	/// The empty constructor skips the builder and leaves the default message.
	/// </summary>
	public BoxFolderNotFoundException()
	{
	}

	/// <summary>
	/// Every message goes through the export message builder, so these errors carry the same export
	/// wording as the rest of the pipeline.
	/// </summary>
	public BoxFolderNotFoundException(string message) : base(ExceptionMessageBuilder.BuildExportException(message))
	{
	}

	public BoxFolderNotFoundException(string message, Exception innerException) :
		base(ExceptionMessageBuilder.BuildExportException(message), innerException)
	{
	}
}
