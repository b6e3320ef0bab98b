using System;

namespace MelveVia.Web.API.Helpers.ExceptionTypes
{
    /// <summary>
    /// A call to the migration service failed on its way (the service did not answer).
    /// </summary>
    public class ServiceCommunicationException : Exception
    {
        public ServiceCommunicationException() { }
        public ServiceCommunicationException(string message) : base(message) { }
        public ServiceCommunicationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
