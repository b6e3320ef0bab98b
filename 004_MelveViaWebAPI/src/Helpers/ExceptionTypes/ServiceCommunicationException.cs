using System;

namespace MelveVia.Web.API.Helpers.ExceptionTypes
{
    /// <summary>
    /// A call to a migration service that did not get through; GlobalExceptionHandler maps it, as
    /// any unlisted exception, to a 500.
    /// </summary>
    public class ServiceCommunicationException : Exception
    {
        public ServiceCommunicationException() { }
        public ServiceCommunicationException(string message) : base(message) { }
        public ServiceCommunicationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
