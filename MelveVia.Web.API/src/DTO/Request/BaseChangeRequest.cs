/*
 * Carries a list of integer ids, and the nested validator rejects a request whose list is null or
 * has no entries.
 */
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

public class BaseChangeRequest
{
    public List<int> Ids
    {
        get => _ids;
        set => _ids = value;
    }

    /// <summary>
    /// Starts as an empty list, so an omitted list is never null but still fails validation.
    /// </summary>
    private List<int> _ids = [];

    public class BaseChangeRequestValidator : AbstractValidator<BaseChangeRequest>
    {
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public BaseChangeRequestValidator()
        {
            RuleFor(x => x.Ids)
                .NotEmpty().WithMessage(ErrorMap.NotEmptyErr.Replace("$PROPERTY$", "Ids"));
        }
    }
}
