/*
 * Serves as a base for change requests on a migration configuration, adding a configuration id and
 * a Selected flag to BaseChangeRequest, and ItemPropertyChangeRequest builds on it.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

#region

#endregion



public class MigrationChangeRequest : BaseChangeRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    [UserInfoProviderMap(UserInfoProviderParameterType.ConfigurationId)]
    public Guid ConfigurationId { get; set; }

    public bool Selected { get; set; }

    public class MigrationChangeRequestValidator : AbstractValidator<MigrationChangeRequest>
    {
    }
}
