/*
 * Holds primary service settings sent by a client, and bounds two of its counters.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class PrimaryServiceSettingsRequest
{
    public bool RunSecondaryService { get; set; }
    public uint MaxConcurrentBatches { get; set; }
    public string RedisLocation { get; set; } = string.Empty;
    public bool AllocateMigrationItemsBusyFirst { get; set; }
    public bool AutoUpgradeOutdatedSecondaryServices { get; set; }
    public bool ValidateSslCerts { get; set; }
    public uint MaxMigrationProcessesPerService { get; set; }
}

public class PrimaryServiceSettingsRequestValidator : AbstractValidator<PrimaryServiceSettingsRequest>
{
    public PrimaryServiceSettingsRequestValidator()
    {
        // Both ranges are inclusive and the fields are uint, so an omitted value (0) is rejected
        // while 1 through 100 and 1 through 500 pass; RedisLocation and the boolean flags have no
        // rules here.
        RuleFor(x => x.MaxConcurrentBatches)
            .InclusiveBetween(1u, 100u).WithMessage("MaxConcurrentBatches must be between 1 and 100.");
        RuleFor(x => x.MaxMigrationProcessesPerService)
            .InclusiveBetween(1u, 500u).WithMessage("MaxMigrationProcessesPerService must be between 1 and 500.");
    }
}
