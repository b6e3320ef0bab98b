using MelveVia.Migrate.Migration.Core;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

/// <summary>
/// Represents a request to check if a connection name already exists.
/// </summary>
public class CheckIfConnectionNameExistsRequest
{
    /// <summary>
    /// Gets or sets the name of connection.
    /// </summary>
    public string ConnectionName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the type of connection.
    /// </summary>
    public PlatformConnectionType ConnectionType { get; set; }
}

/// <summary>
/// Class CheckIfConnectionNameExistsRequestValidator.
/// </summary>
public class CheckIfConnectionNameExistsRequestValidator : AbstractValidator<CheckIfConnectionNameExistsRequest>
{
    /// <summary>
    /// Default Constructor.
    /// </summary>
    public CheckIfConnectionNameExistsRequestValidator()
    {
        // NotEmpty rejects null, empty and whitespace-only connection names.
        RuleFor(x => x.ConnectionName)
            .NotEmpty().WithMessage(ErrorMap.NotEmptyErr.Replace("$PROPERTY$", "ConnectionName"));

        // IsInEnum fails for integer values outside the defined enum members, although the message
        // reports the value as empty.
        RuleFor(x => x.ConnectionType)
            .IsInEnum().WithMessage(ErrorMap.NotEmptyErr.Replace("$PROPERTY$", "ConnectionType"));
    }
}
