/*
 * Defines the exception type for export failures in the GroupWise migration. The message and
 * inner-exception constructors pass the message through
 * ExceptionMessageBuilder.BuildExportException before handing it to Exception. The parameterless
 * and serialization constructors do not use it.
 */
using System;
using System.Runtime.Serialization;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Migration.GroupWise
{
    /// <summary>
    /// Serializable, with a protected SerializationInfo constructor, so runtime serialization can
    /// rebuild instances; that path restores the stored message without formatting it again.
    /// </summary>
    [Serializable]
    internal class GroupWiseExporterException : Exception
    {
        /// <summary>
        /// Basic ctor
        /// </summary>
        public GroupWiseExporterException()
        {

        }

        /// <summary>
        /// Ctor with message
        /// </summary>
        public GroupWiseExporterException(string message) : base(ExceptionMessageBuilder.BuildExportException(message))
        {

        }

        /// <summary>
        /// Ctor with inner exception
        /// </summary>
        public GroupWiseExporterException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildExportException(message), innerException)
        {

        }

        /// <summary>
        /// Protected ctor
        /// </summary>
        protected GroupWiseExporterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {

        }
    }
}
