/*
 * Carries a project id that is tagged for authorization, plus a validator that requires the id to
 * be set.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class ClearCacheBoxTokensRequest
{
    [Attributes.AuthorizationMap(Attributes.ParameterMap.ProjectId)]
    public Guid ProjectId { get; set; }
}

public class ClearCacheBoxTokensRequestValidator : AbstractValidator<ClearCacheBoxTokensRequest>
{
    /// <summary>
    ///     Default Constructor.
    /// </summary>
    public ClearCacheBoxTokensRequestValidator()
    {
        // NotEmpty fails on the default Guid, which is the value left when ProjectId is absent
        // from the request.
        RuleFor(x => x.ProjectId)
            .NotEmpty().WithMessage(ErrorMap.NotEmptyErr.Replace("$PROPERTY$", "Project ID"));
    }
}
