using FluentValidation;
using Microsoft.Extensions.DependencyInjection;
using ObbeNo.Domain.Interfaces;

namespace ObbeNo.Domain.Validation;

/// <summary>
/// Validates a model with the FluentValidation validators registered for its type; a type with
/// no validator is valid.
/// </summary>
public class FluentValidationModelValidator : IModelValidationService
{
    private readonly IServiceProvider _serviceProvider;

    public FluentValidationModelValidator(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
    }

    public ModelValidationResult Validate<T>(T model) where T : class
    {
        ArgumentNullException.ThrowIfNull(model);

        var errors = _serviceProvider.GetServices<IValidator<T>>()
            .SelectMany(v => v.Validate(model).Errors)
            .Select(e => new ValidationError { PropertyName = e.PropertyName, ErrorMessage = e.ErrorMessage })
            .ToList();

        return new ModelValidationResult { ValidationErrors = errors };
    }
}
