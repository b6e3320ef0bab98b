/*
 * Defines an exception that signals a request clashes with the current state of a resource, with
 * an optional message and cause.
 */
using System;

namespace MelveVia.Web.API.Helpers.ExceptionTypes
{
    /// <summary>
    /// GlobalExceptionHandler maps this exception to a 409.
    /// </summary>
    public class ConflictException : Exception
    {
        public ConflictException() { }
        public ConflictException(string message) : base(message) { }
        /// <summary>
        /// Keeps the underlying exception as InnerException alongside the message.
        /// </summary>
        public ConflictException(string message, Exception innerException) : base(message, innerException) { }
    }
}
