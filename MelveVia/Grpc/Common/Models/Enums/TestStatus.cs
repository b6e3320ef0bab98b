using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// Serialized as the member name, and the numbers are spaced by ten for insertion.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TestStatus
    {
        Info,
        Success = 10,
        Warning = 20,
        Failed = 30,
        Progress = 40,
        Stopped = 50,

        // Values that callers name and that had no member of their own.
        Unknown = 51,

        // Other spellings that callers use for the values above.
        Error = Failed,
    }
}
