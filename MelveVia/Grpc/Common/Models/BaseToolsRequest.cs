/*
 * Tools request base that adds a configuration identifier to the service request.
 */
using System;

namespace MelveVia.Grpc.Common.Models
{
    public class BaseToolsRequest : BaseServiceRequest
    {
        public BaseToolsRequest()
        {

        }

        public Guid ConfigurationId { get; set; }
    }
}
