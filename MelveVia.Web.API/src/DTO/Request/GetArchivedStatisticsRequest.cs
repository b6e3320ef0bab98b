/*
 * Extends MigrationItemsFilterDto with a configuration Guid and an archive id for archived
 * statistics, and the validator checks the archive id.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class GetArchivedStatisticsRequest : MigrationItemsFilterDto
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    [UserInfoProviderMap(UserInfoProviderParameterType.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
    [AuthorizationMap(ParameterMap.ArchiveId)]
    public int ArchiveId { get; set; }
}

public class GetArchivedStatisticsRequestValidator : AbstractValidator<GetArchivedStatisticsRequest>
{
    public GetArchivedStatisticsRequestValidator()
    {
        // Unlike NotEmpty, this bound also rejects negatives: 0 and -2 both fail, and 1 passes.
        RuleFor(x => x.ArchiveId).GreaterThanOrEqualTo(1).WithMessage("ArchiveId is required");
    }
}
