/*
 * Names the configuration for a bulk retry of failed items.
 */
using MelveVia.Web.API.Attributes;

namespace MelveVia.Web.API.DTO.Request;

public class RetryFailedItemsBulkRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
}
