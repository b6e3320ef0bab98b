/*
 * One sort instruction for Paging, a column name and a direction, both marked as data members for
 * DataContract serialization.
 */
using System.Runtime.Serialization;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    [DataContract]
    public class SortColumn
    {
        [DataMember]
        public string ColumnName { get; set; }

        [DataMember]
        public SortDirection SortDirection { get; set; }
    }
}
