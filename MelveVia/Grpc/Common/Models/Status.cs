/*
 * Success flag with a message; new Status() binds to the parameterless constructor, and both
 * constructors leave Success false and Message null by default.
 */
using System;

namespace MelveVia.Grpc.Common.Models
{
    [Serializable]
    public class Status
    {
        public Status()
        {
        }

        public Status(bool success = false, string message = null)
        {
            Success = success;
            Message = message;
        }

        public bool Success { get; set; }

        public string Message { get; set; }
    }
}
