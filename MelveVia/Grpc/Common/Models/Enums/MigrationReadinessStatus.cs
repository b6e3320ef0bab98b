using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// Serialized as the member name, so renaming a member breaks JSON readers while renumbering
    /// does not.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MigrationReadinessStatus
    {
        None,
        /// <summary>
        /// Values are spaced by ten so new states can go between them.
        /// </summary>
        Completed = 10,
        CompletedWithWarnings = 20,
        Cancelling = 30,
        Cancelled = 40,
        Failed = 50,       
        Pending = 60,
        InProgress = 70,
        ConfigurationChanged = 80,

        // Values that callers name and that had no member of their own.
        ResyncRequired = 81,

        // Other spellings that callers use for the values above.
        Ok = Completed,
        OkButConfigurationChanged = ConfigurationChanged,
        ResumeInProgress = InProgress,
        Unknown = None,
    }
}
