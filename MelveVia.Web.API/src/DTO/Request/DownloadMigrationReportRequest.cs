/*
 * Describes a migration report download: the configuration to read, which report type to produce,
 * and an optional migration identifier, checked by the validator below.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;
using ObbeNo.DataAccess.Models;

namespace MelveVia.Web.API.DTO.Request;

public class DownloadMigrationReportRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
    public ConfigurationReportType ReportType { get; set; }
    /// <summary>
    /// MigrationId has no validation rule, so it may be null.
    /// </summary>
    public string? MigrationId { get; set; }
}

public class DownloadMigrationReportRequestValidator
    : AbstractValidator<DownloadMigrationReportRequest>
{
    public DownloadMigrationReportRequestValidator()
    {
        RuleFor(x => x.ConfigurationId)
            .NotEmpty().WithMessage("MigrationId is reuired");

        // IsInEnum rejects any integer cast to ConfigurationReportType that matches no declared
        // member, for example a value above the largest defined one.
        RuleFor(x => x.ReportType)
            .IsInEnum().WithMessage("Invalid report type.");
    }
}
