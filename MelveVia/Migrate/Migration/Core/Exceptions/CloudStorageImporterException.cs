using MelveVia.Migrate.Common.Exceptions;
using System;

namespace MelveVia.Migrate.Migration.Core.Exceptions
{
    /// <summary>
    /// For cases where the Path lenght or the File Size has exceeded CloudStorageAPI Limitiations
    /// </summary>
    [Serializable]
    public class CloudStorageImporterException : Exception
    {
        /// <summary>
        /// Every message passes through ExceptionMessageBuilder, so Message holds the built text
        /// and not the raw argument.
        /// </summary>
        public CloudStorageImporterException() { }
        public CloudStorageImporterException(string message) : base(ExceptionMessageBuilder.BuildImportException(message)) { }
        public CloudStorageImporterException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildImportException(message), innerException) { }
    }
}
