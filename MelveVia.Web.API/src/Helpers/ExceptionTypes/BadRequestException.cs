/*
 * Defines an exception that code handling a request can throw to end it as a malformed request,
 * with an optional message and cause.
 */
using System;

namespace MelveVia.Web.API.Helpers.ExceptionTypes
{
    /// <summary>
    /// GlobalExceptionHandler maps this exception to a 400.
    /// </summary>
    public class BadRequestException : Exception
    {
        public BadRequestException() { }
        public BadRequestException(string message) : base(message) { }
        /// <summary>
        /// Keeps the original failure reachable through InnerException.
        /// </summary>
        public BadRequestException(string message, Exception innerException) : base(message, innerException) { }
    }
}
