/*
 * Holds a list of item results together with a TotalCount that is set on its own.
 */
using System.Runtime.Serialization;

namespace MelveVia.Grpc.Common.Models;

[DataContract]
public class ItemResultWrapper
{
    public ItemResultWrapper()
    {
    }

    /// <summary>
    /// Kept apart from Items, so it need not equal Items.Count.
    /// </summary>
    [DataMember]
    public int TotalCount { get; set; }

    [DataMember]
    public IList<ItemResultModel> Items { get; set; }
}
