/*
 * Reads the source and destination platform enums from the query string and checks that each holds
 * a defined member of its enum type.
 */
using MelveVia.Migrate.Migration.Core;
using FluentValidation;
using Microsoft.AspNetCore.Mvc;

namespace MelveVia.Web.API.DTO.Request;

public class GetDefaultBatchConfigSettingsRequest
{
    [FromQuery]
    public MigrationPlatformExport SourcePlatform { get; set; }
    [FromQuery]
    public MigrationPlatformImport DestinationPlatform { get; set; }

}

public class GetDefaultBatchConfigSettingsRequestValidator : AbstractValidator<GetDefaultBatchConfigSettingsRequest>
{
    public GetDefaultBatchConfigSettingsRequestValidator()
    {
        RuleFor(x => x.SourcePlatform).IsInEnum().WithMessage("Invalid source platform");
        // The two rules run independently, so a request with two undefined values reports both
        // messages; an omitted query value binds to the enum's default and is judged like any
        // other value.
        RuleFor(x => x.DestinationPlatform).IsInEnum().WithMessage("Invalid destination platform");

    }
}
