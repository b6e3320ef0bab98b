/*
 * Names the configuration whose migration items are exported.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class ExportMigrationItemsRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
}

public class ExportMigrationItemsRequestValidator : AbstractValidator<ExportMigrationItemsRequest>
{
    public ExportMigrationItemsRequestValidator()
    {
        // NotEmpty on a Guid rejects Guid.Empty, which is what an omitted id binds to.
        RuleFor(v => v.ConfigurationId).NotEmpty().WithMessage("ConfigurationId is required.");
    }
}
