/*
 * Pairs a message's type name and serialized text with the type, message and stack trace of its
 * exception.
 */
using Newtonsoft.Json;

namespace MelveVia.Grpc.Common.Models;

public class ErrorMessageEvent
{
    public string TypeMessage { get; set; }
    public string SerializedMessage { get; set; }
    public string ExceptionType { get; set; }
    public string ExceptionMessage { get; set; }
    public string ExceptionStackTrace { get; set; }
}
