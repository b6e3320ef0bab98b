namespace ObbeNo.Domain.Validation;

/// <summary>
/// The outcome of validating a model: valid, or the rules it failed.
/// </summary>
public class ModelValidationResult
{
    public IReadOnlyList<ValidationError> ValidationErrors { get; init; } = [];

    public bool IsValid => ValidationErrors.Count == 0;
}
