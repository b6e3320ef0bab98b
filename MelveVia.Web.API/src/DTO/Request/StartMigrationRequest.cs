/*
 * Defines the start-migration request and its validator, which requires a non-empty configuration
 * id and a defined MigrationMode value.
 */
namespace MelveVia.Web.API.DTO.Request;

using System.Text.Json.Serialization;

using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Enums;

using FluentValidation;

public class StartMigrationRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }

    /// <summary>
    /// The converter lets clients send the mode by member name; by default it still accepts
    /// integers too.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public MigrationMode Mode { get; set; }
}

public class StartMigrationRequestValidator : AbstractValidator<StartMigrationRequest>
{
    public StartMigrationRequestValidator()
    {
        RuleFor(e => e.ConfigurationId)
            .NotEmpty().WithMessage("ConfigurationId is required.");

        // This rule rejects integer modes that match no member of the enum.
        RuleFor(e => e.Mode)
            .IsInEnum().WithMessage("Invalid Mode");
    }
}
