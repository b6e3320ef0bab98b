/*
 * Request to copy a configuration, found by Guid, under a new name, with a CopyItems flag and a
 * tags string.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;
using Microsoft.AspNetCore.Mvc;

namespace MelveVia.Web.API.DTO.Request;

public class CopyConfigurationRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
    public string ConfigurationName { get; set; } = string.Empty;
    public bool CopyItems { get; set; }
    public string Tags { get; set; } = string.Empty;
}

public class CopyConfigurationRequestValidator : AbstractValidator<CopyConfigurationRequest>
{
    public CopyConfigurationRequestValidator()
    {
        // Only ConfigurationId is checked. ConfigurationName and Tags default to empty strings,
        // and no rule here validates them.
        RuleFor(x => x.ConfigurationId)
            .NotEmpty()
            .WithMessage("ConfigurationId is required.");
    }
}
