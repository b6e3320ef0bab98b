namespace ObbeNo.Domain.Validation;

/// <summary>
/// One failed rule of a validated model.
/// </summary>
public class ValidationError
{
    public string PropertyName { get; set; } = string.Empty;

    public string ErrorMessage { get; set; } = string.Empty;
}
