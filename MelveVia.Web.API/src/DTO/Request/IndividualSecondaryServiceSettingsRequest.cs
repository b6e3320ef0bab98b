/*
 * Holds per-machine settings for a secondary service, and its validator requires a machine name
 * and bounds the process count.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

#region

#endregion



public class IndividualSecondaryServiceSettingsRequest
{
    public string MachineName { get; set; } = string.Empty;

    public bool ValidateSslCerts { get; set; }

    public uint MaxMigrationProcessesPerService { get; set; }
}

public class
    IndividualSecondaryServiceSettingsRequestValidator : AbstractValidator<IndividualSecondaryServiceSettingsRequest>
{
    public IndividualSecondaryServiceSettingsRequestValidator()
    {
        RuleFor(e => e.MachineName).NotEmpty()
            .WithMessage("Machine Name is required.");
        // Both bounds are inclusive, so 1 and 500 pass, while 0, the property's default, fails.
        RuleFor(e => e.MaxMigrationProcessesPerService).InclusiveBetween(1u, 500u)
            .WithMessage("Max Migration Processes Per Service must be between 1 and 500.");
    }
}
