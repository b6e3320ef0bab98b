/*
 * Converts Google Workspace connection settings from the API DTO into connection parameters by
 * extending the generic Google base mapper with two more fields.
 */
using JetBrains.Annotations;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.Connections.ParameterModels;

namespace MelveVia.Web.API.Mappers
{
    [UsedImplicitly]
    public class GoogleWorkspaceConnectionSettingsToParamsMapper : GoogleConnectionsSettingsToParamsMapperBase<GoogleWorkspaceConnectionSettingsDto, GoogleWorkspaceSettingsParams>
    {
        public override GoogleWorkspaceSettingsParams Map(GoogleWorkspaceConnectionSettingsDto source)
        {
            // The base call creates the result object, so the two assignments below have to come
            // after it.
            var result = base.Map(source);

            result.AdminUserName = source.AdminUserName;
            result.GoogleMailLimitedScopes = source.GoogleMailLimitedScopes;

            return result;
        }
    }
}
