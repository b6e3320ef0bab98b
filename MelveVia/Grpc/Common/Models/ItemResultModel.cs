/*
 * Result record for one item, prepared for DataContractSerializer; each property carries
 * DataMember, so every one is serialized.
 */
using System.Runtime.Serialization;

namespace MelveVia.Grpc.Common.Models;

[DataContract]
public class ItemResultModel
{
    public ItemResultModel()
    {
    }

    /// <summary>
    /// Operation and Code are plain ints, so their meaning comes from the code that fills them.
    /// </summary>
    [DataMember]
    public int Operation { get; set; }
     
    [DataMember]
    public string DetailedType { get; set; }

    [DataMember]
    public int Code { get; set; }

    [DataMember]
    public string Id { get; set; }

    [DataMember]
    public string Reason { get; set; }

    [DataMember]
    public string Details { get; set; }

    [DataMember]
    public string UserId { get; set; }
}
