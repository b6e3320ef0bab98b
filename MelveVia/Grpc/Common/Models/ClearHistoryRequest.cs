/*
 * Domain tools request that carries a list of string identifiers to clear.
 */
using System.Collections.Generic;

namespace MelveVia.Grpc.Common.Models
{
    public class ClearHistoryRequest : DomainToolsRequest
    {
        public ClearHistoryRequest()
        {

        }

        public List<string> Ids { get; set; }
    }
}
