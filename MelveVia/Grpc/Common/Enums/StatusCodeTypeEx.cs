using MelveVia.Grpc.Proto.Common;
using Status = MelveVia.Grpc.Proto.Enums.Status;

namespace MelveVia.Grpc.Common.Enums
{
    /// <summary>
    /// The outcome of a handled call, as a service reports it back in a ResponseStatus.
    /// </summary>
    public enum StatusCodeTypeEx
    {
        OK,
        Failed
    }

    public static class StatusCodeTypeExExtensions
    {
        public static ResponseStatus ToResponseStatus(this StatusCodeTypeEx statusCode)
        {
            return new ResponseStatus { Status = statusCode == StatusCodeTypeEx.OK ? Status.Ok : Status.Failed };
        }

        /// <summary>
        /// A call that answers true or false reports OK or Failed.
        /// </summary>
        public static ResponseStatus ToResponseStatus(this bool succeeded)
        {
            return (succeeded ? StatusCodeTypeEx.OK : StatusCodeTypeEx.Failed).ToResponseStatus();
        }
    }
}
