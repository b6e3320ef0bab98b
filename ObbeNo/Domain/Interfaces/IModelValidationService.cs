using ObbeNo.Domain.Validation;

namespace ObbeNo.Domain.Interfaces;

/// <summary>
/// Validates domain models with the rules registered for their type.
/// </summary>
public interface IModelValidationService
{
    ModelValidationResult Validate<T>(T model) where T : class;
}
