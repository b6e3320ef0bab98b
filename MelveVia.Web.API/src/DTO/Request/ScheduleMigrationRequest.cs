/*
 * Defines the schedule-migration request and its validator. Only ConfigurationId and ScheduleType
 * carry rules. ScheduleOn, CompletedConfigurationId, CompletedPercent and RepeatType are nullable
 * and unchecked, so any mix of set and unset values among them passes.
 */
namespace MelveVia.Web.API.DTO.Request;

using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Web.API.Attributes;
using FluentValidation;
using ObbeNo.Common.Models;

public class ScheduleMigrationRequest
{
    /// <summary>
    /// Unlike the settings requests, this id carries only the authorization mapping attribute.
    /// </summary>
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }

    public ScheduleType ScheduleType { get; set; }

    public DateTime? ScheduleOn { get; set; }

    public Guid? CompletedConfigurationId { get; set; }

    public int? CompletedPercent { get; set; }

    public ScheduleRepeatType? RepeatType { get; set; }
}

public class ScheduleMigrationRequestValidator : AbstractValidator<ScheduleMigrationRequest>
{
    public ScheduleMigrationRequestValidator()
    {
        RuleFor(e => e.ConfigurationId)
            .NotEmpty().WithMessage("ConfigurationId is required.");

        RuleFor(e => e.ScheduleType)
            .NotNull().WithMessage("Missing Schedule details.");
    }
}
