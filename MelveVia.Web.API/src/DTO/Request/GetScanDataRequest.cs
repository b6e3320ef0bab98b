using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

/// <summary>
///     Request object for scan results retrieval.
/// </summary>
public class GetScanDataRequest
{
    /// <summary>
    ///     Configuration identifier.
    /// </summary>
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }

    /// <summary>
    ///     Retrieve information about batches only.
    /// </summary>
    public bool BatchLevelScanInitialization { get; set; }
}

/// <summary>
///     Validator for <see cref="GetScanDataRequest" /> model.
/// </summary>
public class GetScanDataRequestValidator : AbstractValidator<GetScanDataRequest>
{
    /// <summary>
    /// Only the id is validated. BatchLevelScanInitialization is false when omitted, and both
    /// values are accepted.
    /// </summary>
    public GetScanDataRequestValidator() =>
        RuleFor(dto => dto.ConfigurationId)
            .NotEmpty().WithMessage(ValidationConstants.IdIsRequired);
}
