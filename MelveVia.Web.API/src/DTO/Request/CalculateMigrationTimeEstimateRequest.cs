using FluentValidation;
using MelveVia.Web.API.Attributes;

namespace MelveVia.Web.API.DTO.Request;

/// <summary>
/// Represents a request to a calculate migration time estimate.
/// </summary>
public class CalculateMigrationTimeEstimateRequest
{
    /// <summary>
    /// Gets or sets the unique identifier for the migration project.
    /// </summary>
    [AuthorizationMap(ParameterMap.ProjectId)]
    public Guid ProjectId { get; set; }

    /// <summary>
    /// Gets or sets the estimated total data size to be migrated in gigabytes.
    /// This value should be greater than 0.
    /// </summary>
    public double EstimateTotalDataSizeInGb { get; set; }
}

/// <summary>
/// Validates instances of <see cref="CalculateMigrationTimeEstimateRequest"/>.
/// </summary>
public class CalculateMigrationTimeEstimateRequestValidator : AbstractValidator<CalculateMigrationTimeEstimateRequest>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CalculateMigrationTimeEstimateRequestValidator"/> class.
    /// Sets up validation rules for the properties of the request.
    /// </summary>
    public CalculateMigrationTimeEstimateRequestValidator()
    {
        // Guid.Empty counts as empty, so an all-zero project ID is rejected.
        RuleFor(x => x.ProjectId)
            .NotEmpty().WithMessage(ErrorMap.NotEmptyErr.Replace("$PROPERTY$", "Project ID"));

        // GreaterThan(0) rejects zero and negative sizes. The message reuses the not-empty text,
        // so a value of -5 is reported as empty rather than as out of range.
        RuleFor(x => x.EstimateTotalDataSizeInGb)
            .GreaterThan(0).WithMessage(ErrorMap.NotEmptyErr.Replace("$PROPERTY$", "Estimate Total Data Size in GB"));
    }
}
