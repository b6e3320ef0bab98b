/*
 * Describes a request to preview filtered users from a named file, and validates that a
 * configuration id and a file name are given and that Count is positive.
 */
using System.ComponentModel.DataAnnotations;
using FluentValidation;
using MelveVia.Web.API.Attributes;

namespace MelveVia.Web.API.DTO.Request;

public class PreviewFilteredUsersFromFileRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }

    /// <summary>
    /// When omitted, Count stays 20; an explicit 0 or a negative value fails validation.
    /// </summary>
    public int Count { get; set; } = 20;

    public string FileName { get; set; } = string.Empty;
}

public class PreviewFilteredUsersFromFileRequestValidator : AbstractValidator<PreviewFilteredUsersFromFileRequest>
{
    public PreviewFilteredUsersFromFileRequestValidator()
    {
        RuleFor(x => x.ConfigurationId)
            .NotEmpty().WithMessage("ConfigurationId is required.");
        RuleFor(x => x.Count)
            .GreaterThan(0).WithMessage("Count must be greater than 0.");
        RuleFor(x => x.FileName)
            .NotEmpty().WithMessage("FileName is required.");
    }
}
