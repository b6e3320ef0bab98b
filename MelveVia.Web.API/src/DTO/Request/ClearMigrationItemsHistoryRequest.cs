/*
 * Request that names a configuration by Guid and lists migration item ids. Its validator requires
 * a non-empty Guid and at least one id.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class ClearMigrationItemsHistoryRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    [UserInfoProviderMap(UserInfoProviderParameterType.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
    public List<int> MigrationItemIds { get; set; } = [];
}

public class ClearMigrationItemsHistoryRequestValidator : AbstractValidator<ClearMigrationItemsHistoryRequest>
{
    public ClearMigrationItemsHistoryRequestValidator()
    {
        RuleFor(x => x.ConfigurationId).NotEmpty().WithMessage("ConfigurationId is required.");
        RuleFor(x => x.MigrationItemIds).NotEmpty().WithMessage("MigrationItemIds is required.");
        // Each id must be at least 1. A list such as [3, 0] passes the NotEmpty rule above but
        // fails here on the 0.
        RuleForEach(x => x.MigrationItemIds).GreaterThan(0).WithMessage("MigrationItemIds is required.");
    }
}
