/*
 * Requests a license key update for a project; validation fails when Key is null, empty or
 * whitespace, or when ProjectId is the default Guid.
 */
using System.ComponentModel.DataAnnotations;
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request
{
    public class ProjectLicenseUpdateRequest
    {
        [AuthorizationMap(ParameterMap.ProjectId)]
        public Guid ProjectId { get; set; }
        /// <summary>
        /// The required modifier makes object initializers in C# code set Key.
        /// </summary>
        public required string Key { get; set; }
    }

    public class ProjectLicenseUpdateRequestValidator : AbstractValidator<ProjectLicenseUpdateRequest>
    {
        public ProjectLicenseUpdateRequestValidator()
        {
            RuleFor(x => x.Key)
                .NotEmpty().WithMessage("The field 'Key' is required.");

            RuleFor(x => x.ProjectId)
                .NotEmpty().WithMessage("The field 'ProjectId' is required.");
        }
    }
}
