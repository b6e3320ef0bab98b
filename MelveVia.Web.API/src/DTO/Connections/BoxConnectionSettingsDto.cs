using FluentValidation;
using ObbeNo.DataAccess.Interfaces;

namespace MelveVia.Web.API.DTO.Connections;

/// <summary>
/// Settings for a Box connection to migrate enablement content.
/// </summary>
public class BoxConnectionSettingsDto : IConnectionSettingsDto
{
    /// <summary>
    /// The administrator email address to use for the connection.
    /// </summary>
    public required string AdminEmail { get; set; }

    /// <summary>
    /// The test username to use for the connection.
    /// </summary>
    public required string TestUsername { get; set; }
    
    /// <summary>
    /// The Box JWT configuration file.
    /// </summary>
    /// <remarks>
    /// See https://developer.box.com/guides/tooling/cli/quick-start/ for more information.
    /// </remarks>
    public required string JwtConfigurationFile { get; set; }
}

/// <summary>
/// Validator for the <see cref="BoxConnectionSettingsDto"/> class.
/// </summary>
public class BoxConnectionSettingsValidator : AbstractValidator<BoxConnectionSettingsDto>
{
    /// <summary>
    /// JwtConfigurationFile only needs to be non-empty; its content is not parsed here.
    /// </summary>
    public BoxConnectionSettingsValidator()
    {
        RuleFor(c => c.AdminEmail).NotEmpty().WithMessage("'Admin Email' is required.");
        RuleFor(c => c.TestUsername).NotEmpty().WithMessage("'Test Username' is required.");
        RuleFor(c => c.JwtConfigurationFile).NotEmpty().WithMessage("'Jwt Configuration File' is required.");
        // A separate rule from the NotEmpty check, so an empty AdminEmail can fail both.
        // TestUsername gets no format check.
        RuleFor(c => c.AdminEmail).Matches(RegexHelpers.ValidEmailRegex).WithMessage("'Admin Email' is not a valid email address.");
    }
}
