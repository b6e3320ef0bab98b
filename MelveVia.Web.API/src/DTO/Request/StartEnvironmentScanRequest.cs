/*
 * Defines the environment-scan request and its validator. The validator checks that the id is
 * non-empty, both enums hold defined values, the thread count is within range, and all four dates
 * are set. Neither date pair is checked for order, so a from-date after its to-date still passes.
 */
namespace MelveVia.Web.API.DTO.Request;

using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.Attributes;
using FluentValidation;

public class StartEnvironmentScanRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }

    public EnvironmentScanType ScanType { get; set; }

    public bool UseScanDataForEstimate { get; set; }

    public ScanSourceOption ScanSourceOption { get; set; }

    public bool ReportOnFilePermissions { get; set; }

    public int MaxThreads { get; set; }

    public bool RetryFailedUsers { get; set; }

    public bool ShowAdditionalInformation { get; set; }

    public bool ImportMigrationItems { get; set; }

    /// <summary>
    /// No rule covers this list, so an empty list passes.
    /// </summary>
    public List<UserType> EntityTypesToScan { get; set; } = [];

    public DateTime EmailFromDateTime { get; set; }

    public DateTime EmailToDateTime { get; set; }

    public DateTime FilesFromDateTime { get; set; }

    public DateTime FilesToDateTime { get; set; }

    public bool DomainLevelScan { get; set; }
}

public class StartEnvironmentScanRequestValidator : AbstractValidator<StartEnvironmentScanRequest>
{
    public StartEnvironmentScanRequestValidator()
    {
        RuleFor(e => e.ConfigurationId)
            .NotEmpty().WithMessage("ConfigurationId is required.");

        RuleFor(e => e.ScanType)
            .IsInEnum().WithMessage("Invalid ScanType");

        // With FluentValidation's default cascade, both checks run. For example, 0 fails both and
        // yields two errors, while 300 fails only the range check.
        RuleFor(e => e.MaxThreads)
            .NotEmpty().WithMessage("MaxThreads is required")
            .InclusiveBetween(1, 250).WithMessage("MaxThreads must be between 1 and 250");

        RuleFor(e => e.ScanSourceOption)
            .IsInEnum().WithMessage("Invalid Scan Source Option");

        // NotEmpty on a DateTime fails only for default(DateTime), so an unsent date is caught,
        // but any other value passes.
        RuleFor(e => e.EmailFromDateTime).NotEmpty().WithMessage("Invalid Start Date - The date is required");
        RuleFor(e => e.EmailToDateTime).NotEmpty().WithMessage("Invalid End Date - The date is required");

        RuleFor(e => e.FilesFromDateTime).NotEmpty().WithMessage("Invalid Start Date - The date is required");
        RuleFor(e => e.FilesToDateTime).NotEmpty().WithMessage("Invalid End Date - The date is required");
    }
}
