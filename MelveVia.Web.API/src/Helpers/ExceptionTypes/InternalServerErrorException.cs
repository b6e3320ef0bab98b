/*
 * Declares an exception type with three constructors: no arguments, a message, or a message with
 * the inner exception that caused it.
 */
using System;

namespace MelveVia.Web.API.Helpers.ExceptionTypes
{
    /// <summary>
    /// GlobalExceptionHandler maps this exception to a 500.
    /// </summary>
    public class InternalServerErrorException : Exception
    {
        public InternalServerErrorException() { }
        public InternalServerErrorException(string message) : base(message) { }
        public InternalServerErrorException(string message, Exception innerException) : base(message, innerException) { }
    }
}
