/*
 * Describes a sorted, paged query: SortColumns starts as an empty list rather than null, and page
 * number and size stay null unless set.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MelveVia.Grpc.Common.Models
{
    [DataContract]
    public class Paging
    {
        [DataMember]
        public List<SortColumn> SortColumns { get; set; } = new List<SortColumn>();

        [DataMember]
        public int? PageNumber { get; set; }

        [DataMember]
        public int? PageSize { get; set; }
    }
}
