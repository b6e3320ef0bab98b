/*
 * Holds one project id, with a validator whose only rule demands a non-default Guid.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class ClearCacheOffice365TokensRequest
{
    /// <summary>
    /// The attribute marks this property as the project identifier used for authorization.
    /// </summary>
    [Attributes.AuthorizationMap(Attributes.ParameterMap.ProjectId)]
    public Guid ProjectId { get; set; }
}

public class ClearCacheOffice365TokensRequestValidator : AbstractValidator<ClearCacheOffice365TokensRequest>
{
    /// <summary>
    ///     Default Constructor.
    /// </summary>
    public ClearCacheOffice365TokensRequestValidator()
    {
        // Only the default Guid is rejected here; whether the id names an existing project is not
        // checked.
        RuleFor(x => x.ProjectId)
            .NotEmpty().WithMessage(ErrorMap.NotEmptyErr.Replace("$PROPERTY$", "Project ID"));
    }
}
