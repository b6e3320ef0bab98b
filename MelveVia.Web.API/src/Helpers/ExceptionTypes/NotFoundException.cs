/*
 * Defines an exception that reports a requested item as absent, with an optional message and an
 * optional underlying cause.
 */
using System;

namespace MelveVia.Web.API.Helpers.ExceptionTypes
{
    /// <summary>
    /// GlobalExceptionHandler maps this exception to a 404.
    /// </summary>
    public class NotFoundException : Exception
    {
        public NotFoundException() { }
        public NotFoundException(string message) : base(message) { }
        /// <summary>
        /// Keeps the underlying failure reachable through InnerException.
        /// </summary>
        public NotFoundException(string message, Exception innerException) : base(message, innerException) { }
    }
}
