/*
 * Exception for migration API job failures; the constructors that take a message pass it through
 * ExceptionMessageBuilder.BuildExportException before the base Exception stores it.
 */
using System;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Migration.SharePoint
{
    [Serializable]
    public class MigrationApiJobException : Exception
    {
        /// <summary>
        /// Leaves the default Exception message, without export formatting.
        /// </summary>
        public MigrationApiJobException()
        {
        }

        public MigrationApiJobException(string message) : base(ExceptionMessageBuilder.BuildExportException(message))
        {
        }

        public MigrationApiJobException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        {
        }
    }
}
