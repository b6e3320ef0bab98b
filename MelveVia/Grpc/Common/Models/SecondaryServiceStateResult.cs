/*
 * Maps each string key to its list of processing items, plus an IsPrimary flag; State starts as an
 * empty dictionary.
 */
using System.Collections.Generic;

namespace MelveVia.Grpc.Common.Models
{
    public class SecondaryServiceStateResult
    {
        public Dictionary<string, List<SecondaryServiceProcessingItem>> State { get; set; } = new Dictionary<string, List<SecondaryServiceProcessingItem>>();
        
        public bool IsPrimary { get; set; }
    }
}
