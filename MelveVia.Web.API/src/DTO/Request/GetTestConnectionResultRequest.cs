using FluentValidation;

using Microsoft.AspNetCore.Mvc;

namespace MelveVia.Web.API.DTO.Request;

/// <summary>
///     Request object to get the result of a previously started test connection operation.
/// </summary>
public class GetTestConnectionResultRequest
{
    /// <summary>
    /// The test id is bound from the route as a string, so any non-blank text passes validation.
    /// </summary>
    [FromRoute]
    public string TestId { get; set; } = string.Empty;
}

/// <summary>
///     Validator for <see cref="GetTestConnectionResultRequest" /> model.
/// </summary>
public class GetTestConnectionResultRequestValidator : AbstractValidator<GetTestConnectionResultRequest>
{
    /// <summary>
    /// The shared id message is used even though this id is a string, not a Guid.
    /// </summary>
    public GetTestConnectionResultRequestValidator() =>
        RuleFor(dto => dto.TestId)
            .NotEmpty().WithMessage(ValidationConstants.IdIsRequired);
}
