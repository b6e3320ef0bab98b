#region using

using System.Text.Json.Serialization;
using MelveVia.Grpc.Common.Models.Enums;
using FluentValidation;

#endregion

namespace MelveVia.Web.API.DTO.Request;

/// <summary>
///     Represents a request to cancel a migration item.
/// </summary>
public class CancelMigrationItemRequest
{
    /// <summary>
    ///     Gets or sets the unique identifier for the configuration.
    /// </summary>
    [Attributes.AuthorizationMap(Attributes.ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }

    /// <summary>
    ///     Gets or sets the name of the migration item to be canceled.
    /// </summary>
    public string MigrationItemImportName { get; set; } = string.Empty;

    /// <summary>
    /// The enum is read and written as its member name in JSON instead of its numeric value.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ParallelMigrationType ParallelMigrationType { get; set; }
}

/// <summary>
///     Class CancelMigrationItemRequestValidator.
/// </summary>
public class CancelMigrationItemRequestValidator : AbstractValidator<CancelMigrationItemRequest>
{
    /// <summary>
    ///     Default Constructor.
    /// </summary>
    public CancelMigrationItemRequestValidator()
    {
        // Guid.Empty is rejected, so a request that omits the configuration ID fails here.
        RuleFor(x => x.ConfigurationId)
            .NotEmpty().WithMessage(ErrorMap.NotEmptyErr.Replace("$PROPERTY$", "ConfigurationId"));

        // Null, empty and whitespace-only names all fail NotEmpty.
        RuleFor(x => x.MigrationItemImportName)
            .NotEmpty().WithMessage(ErrorMap.NotEmptyErr.Replace("$PROPERTY$", "MigrationItemImportName"));

        // IsInEnum rejects numeric values that match no defined member, even though the message
        // says the value is empty.
        RuleFor(x => x.ParallelMigrationType)
            .IsInEnum().WithMessage(ErrorMap.NotEmptyErr.Replace("$PROPERTY$", "ParallelMigrationType"));
    }
}
