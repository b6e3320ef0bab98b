namespace MelveVia.Migrate.Migration.Oracle.Communications
{

using System;
using MelveVia.Migrate.Common.Exceptions;

/// <summary>
/// This exception implies that some error occured during export process.
/// </summary>
public class OracleCommunicationExporterException : Exception
{
	/// <summary>
	/// Initializes a new instance of the <see cref="OracleCommunicationExporterException"/> class.
	/// </summary>
	public OracleCommunicationExporterException()
	{ } 
	/// <summary>
	/// Initializes a new instance of the <see cref="OracleCommunicationExporterException"/> class that contains message about the reason of exception.
	/// </summary>
	/// <param name="message">The exception message.</param>
	public OracleCommunicationExporterException(string message)
		: base(ExceptionMessageBuilder.BuildExportException(message))
	{ } 
	/// <summary>
	/// Initializes a new instance of the <see cref="OracleCommunicationExporterException"/> class.
	/// </summary>
	/// <param name="message">The exception message.</param>
	/// <param name="innerException">Inner exception that caused this exception.</param>
	public OracleCommunicationExporterException(string message, System.Exception innerException)
		: base(ExceptionMessageBuilder.BuildExportException(message), innerException)
	{ } 
}
}
