/*
 * Names the configuration for which all user ids are requested.
 */
using MelveVia.Web.API.Attributes;

namespace MelveVia.Web.API.DTO.Request;

public class GetAllUserIdsRequest
{
    [UserInfoProviderMap(UserInfoProviderParameterType.ConfigurationId)]
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
}
