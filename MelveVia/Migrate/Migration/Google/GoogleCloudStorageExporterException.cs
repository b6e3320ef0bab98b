using System;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Migration.Google
{
	/// <summary>
	/// Exception class for the Google Cloud Storage Exporter which extends Exception.
	/// </summary>
	[Serializable()]
	public class GoogleCloudStorageExporterException : System.Exception
	{
		/// <summary>
		/// Initializes a new instance of the GoogleCloudStorageExporterException class.
		/// </summary>
        public GoogleCloudStorageExporterException() : base() { }

		/// <summary>
		/// Initializes a new instance of the GoogleCloudStorageExporterException class with a specified error message.
		/// </summary>
		/// <param name="message">Error message.</param>
        public GoogleCloudStorageExporterException(string message) : base(ExceptionMessageBuilder.BuildExportException(message)) { }

		/// <summary>
		/// Initializes a new instance of the GoogleCloudStorageExporterException class with a specified error message and inner exception.
		/// </summary>
		/// <param name="message">Error message.</param>
		/// <param name="innerException">The inner exception.</param>
        public GoogleCloudStorageExporterException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildExportException(message), innerException) { }
    }
}
