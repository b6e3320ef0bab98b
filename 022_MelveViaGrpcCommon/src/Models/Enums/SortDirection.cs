using System.Runtime.Serialization;

namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// The EnumMember attributes let DataContract serialization write these members.
    /// </summary>
    [DataContract]
    public enum SortDirection
    {
        [EnumMember]
        Asc,
        [EnumMember]
        Desc
    }
}
