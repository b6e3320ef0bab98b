/*
 * Defines an exception that marks a request as refused for the caller, with an optional message
 * and the failure behind it.
 */
using System;

namespace MelveVia.Web.API.Helpers.ExceptionTypes
{
    /// <summary>
    /// GlobalExceptionHandler maps this exception to a 403.
    /// </summary>
    public class ForbiddenException : Exception
    {
        public ForbiddenException() { }
        public ForbiddenException(string message) : base(message) { }
        /// <summary>
        /// Keeps the originating exception reachable through InnerException.
        /// </summary>
        public ForbiddenException(string message, Exception innerException) : base(message, innerException) { }
    }
}
