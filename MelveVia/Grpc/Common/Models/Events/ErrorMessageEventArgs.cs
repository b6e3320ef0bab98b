/*
 * Event data for an error, holding the message type and serialized message plus the exception's
 * type, message and stack trace as strings.
 */
namespace MelveVia.Grpc.Common.Models.Events
{
    public class ErrorMessageEventArgs : EventArgs
    {
        public string TypeMessage { get; set; }
        public string SerializedMessage { get; set; }
        public string ExceptionType { get; set; }
        public string ExceptionMessage { get; set; }
        public string ExceptionStackTrace { get; set; }
    }
}
