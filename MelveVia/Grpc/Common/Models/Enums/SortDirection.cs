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
        Desc,

        // Values that callers name and that had no member of their own.
        Unspecified = 2,

        // Other spellings that callers use for the values above.
        ASC = Asc,
        Ascending = Asc,
        SortDirectionAsc = Asc,
    }
}
