/*
 * Carries the configuration id for a license-limit notification request, and its validator rejects
 * the default Guid. The property carries an AuthorizationMap attribute tied to
 * ParameterMap.ConfigurationId.
 */
using System.ComponentModel.DataAnnotations;
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request
{
    public class NotificationApproachingLicenseLimitRequest
    {
        [AuthorizationMap(ParameterMap.ConfigurationId)]
        public Guid ConfigurationId { get; set; }
    }

    public class NotificationApproachingLicenseLimitRequestValidator
        : AbstractValidator<NotificationApproachingLicenseLimitRequest>
    {
        public NotificationApproachingLicenseLimitRequestValidator()
        {
            RuleFor(x => x.ConfigurationId)
                .NotEmpty().WithMessage("ConfigurationId is required.");
        }
    }
}
