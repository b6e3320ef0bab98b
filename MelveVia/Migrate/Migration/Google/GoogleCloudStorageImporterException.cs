using System;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Migration.Google
{
	/// <summary>
	/// Exception class for the Google Cloud Storage Importer which extends Exception.
	/// </summary>
	[Serializable()]
	public class GoogleCloudStorageImporterException : Exception
	{
        /// <summary>
        /// Initializes a new instance of the GoogleCloudStorageImporterException class.
        /// </summary>
        public GoogleCloudStorageImporterException() : base() { }
        
        /// <summary>
        /// Initializes a new instance of the GoogleCloudStorageImporterException class with a specified error message.
        /// </summary>
        /// <param name="message">Error message.</param>
        public GoogleCloudStorageImporterException(string message) : base(ExceptionMessageBuilder.BuildImportException(message)) { }

        /// <summary>
        /// Initializes a new instance of the GoogleCloudStorageImporterException class with a specified error message and inner exception.
        /// </summary>
        /// <param name="message">Error message.</param>
        /// <param name="innerException">The inner exception.</param>
        public GoogleCloudStorageImporterException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildImportException(message), innerException) { }
    }
}
