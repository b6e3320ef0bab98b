/*
 * Carries an integer connection id, which a validator requires to be positive.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class ClearCacheDropboxTokensRequest
{
    /// <summary>
    /// Unlike the project-keyed token requests beside it, this one is authorized by connection id.
    /// </summary>
    [Attributes.AuthorizationMap(Attributes.ParameterMap.ConnectionId)]
    public int ConnectionId { get; set; }
}

public class ClearCacheDropboxTokensRequestValidator : AbstractValidator<ClearCacheDropboxTokensRequest>
{
    /// <summary>
    ///     Default Constructor.
    /// </summary>
    public ClearCacheDropboxTokensRequestValidator()
    {
        // GreaterThan(0) rejects zero, the default for an omitted int, and any negative value, yet
        // the message reuses the not-empty text.
        RuleFor(x => x.ConnectionId)
            .GreaterThan(0).WithMessage(ErrorMap.NotEmptyErr.Replace("$PROPERTY$", "Connection ID"));
    }
}
