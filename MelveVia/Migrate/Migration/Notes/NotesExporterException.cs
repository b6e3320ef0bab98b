using MelveVia.Migrate.Common.Exceptions;
using System;
using System.Runtime.Serialization;

namespace MelveVia.Migrate.Migration.Notes
{
    [Serializable]
    public class NotesExporterException : Exception
    {
        public NotesExporterException() : base() { }
        /// <summary>
        /// The message is wrapped by ExceptionMessageBuilder, so Message differs from the text that
        /// was passed in.
        /// </summary>
        public NotesExporterException(string message) : base(ExceptionMessageBuilder.BuildExportException(message)) { }
        public NotesExporterException(string message, System.Exception innerException) : base(ExceptionMessageBuilder.BuildExportException(message), innerException) { }
        protected NotesExporterException(SerializationInfo info, StreamingContext context) : base(info, context) { }

    }
}
