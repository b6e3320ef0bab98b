/*
 * Asks for a report of a given type on a configuration, optionally for one migration item; only
 * the configuration id is validated.
 */
using System.Text.Json.Serialization;
using MelveVia.Web.API.Attributes;
using FluentValidation;
using ObbeNo.DataAccess.Models;

namespace MelveVia.Web.API.DTO.Request;

public class GenerateReportRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
    /// <summary>
    /// The enum is written to JSON as its member name, and names are accepted when it is read.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ConfigurationReportType ReportType { get; set; }

    public string MigrationItemId { get; set; } = string.Empty;
}

public class GenerateReportRequestValidator : AbstractValidator<GenerateReportRequest>
{
    public GenerateReportRequestValidator()
    {
        RuleFor(v => v.ConfigurationId).NotEmpty().WithMessage("ConfigurationId is required.");
    }
}
