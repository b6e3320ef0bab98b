using MelveVia.Web.API.Attributes;
using FluentValidation;

using Microsoft.AspNetCore.Mvc;

namespace MelveVia.Web.API.DTO.Request;

/// <summary>
///     Request object for getting user details.
/// </summary>
public class GetUserDetailsRequest
{
    /// <summary>
    ///     User identifier.
    /// </summary>
    [FromRoute(Name = "id")]
    [AuthorizationMap(ParameterMap.UserId)]
    public string Id { get; set; } = string.Empty;
}

/// <summary>
///     Validator for <see cref="GetUserDetailsRequest" /> model.
/// </summary>
public class GetUserDetailsRequestValidator : AbstractValidator<GetUserDetailsRequest>
{
    /// <summary>
    /// The route segment is named "id". A blank value fails, but no format is enforced.
    /// </summary>
    public GetUserDetailsRequestValidator() =>
        RuleFor(dto => dto.Id)
            .NotEmpty().WithMessage(ValidationConstants.IdIsRequired);
}
