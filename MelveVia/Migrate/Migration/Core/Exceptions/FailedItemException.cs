/*
 * Serializable exception for a failed item. The constructors that take a message pass it through
 * ExceptionMessageBuilder.BuildImportException before storing it, while the parameterless one
 * keeps the default Exception message.
 */
using MelveVia.Migrate.Common.Exceptions;
using System;

namespace MelveVia.Migrate.Migration.Core.Exceptions
{
    /// <summary>
    /// Exception to group a failed item
    /// </summary>
    [Serializable]
    public class FailedItemException : Exception
    {
        public FailedItemException() { }
        public FailedItemException(string message) : base(ExceptionMessageBuilder.BuildImportException(message)) { }
        public FailedItemException(string message, Exception innerException) : base(ExceptionMessageBuilder.BuildImportException(message), innerException) { }
    }
}
