using System.Diagnostics.CodeAnalysis;
using MelveVia.Web.API.Attributes;
using FluentValidation;
using ObbeNo.DataAccess.Models;

namespace MelveVia.Web.API.DTO.Request;

/// <summary>
///     Request object for getting user domain statistics
/// </summary>
public class GetUserDomainStatisticsRequest
{
    /// <summary>
    ///     Project identifier for which migration items must be returned.
    /// </summary>
    [AuthorizationMap(ParameterMap.ProjectId)]
    public Guid ProjectId { get; set; }

    /// <summary>
    ///     Page size for migration items pagination.
    /// </summary>
    public int PageSize { get; set; } = 100;

    /// <summary>
    ///     Page number for migration items pagination. Zero based.
    /// </summary>
    public int PageNumber { get; set; }

    /// <summary>
    ///     Filtering string for migration items.
    /// </summary>
    public string? Filter { get; set; }

    /// <summary>
    ///     Sort column name for filtering.
    ///     Use 'MigrationItemName', 'State' or 'Options' strings for filtering.
    /// </summary>
    [SuppressMessage(
        "Major Code Smell",
        "S3459:Unassigned members should be removed",
        Justification = "Query parameters deserialization from uri model.")]
    public string? SortColumn { get; set; }

    /// <summary>
    ///     Migration items sort direction for pagination.
    /// </summary>
    public SortingDirection? SortDirection { get; set; }
}

/// <summary>
///     Model validator for <see cref="GetUserDomainStatisticsRequest" />.
/// </summary>
public class GetUserDomainStatisticsRequestValidator : AbstractValidator<GetUserDomainStatisticsRequest>
{
    /// <summary>
    /// With the defaults, only ProjectId must be supplied. Those defaults are page 0 with 100 items
    /// per page.
    /// </summary>
    public GetUserDomainStatisticsRequestValidator()
    {
        RuleFor(dto => dto.ProjectId)
            .NotEmpty().WithMessage(ValidationConstants.IdIsRequired);

        // A page size of zero or less is rejected. No upper limit is enforced, so a very large
        // size passes.
        RuleFor(dto => dto.PageSize)
            .GreaterThanOrEqualTo(1).WithMessage(ValidationConstants.ValueIsInvalid);

        // Pages are zero based, so 0 is the first page. For example, PageSize 100 with PageNumber
        // 2 starts at item 200.
        RuleFor(dto => dto.PageNumber)
            .GreaterThanOrEqualTo(0).WithMessage(ValidationConstants.ValueIsInvalid);

        // The direction is only checked when a sort column is given. A numeric value outside the
        // enum passes unchecked otherwise. A null direction passes IsInEnum.
        RuleFor(dto => dto.SortDirection)
            .IsInEnum().When(dto => dto.SortColumn != null).WithMessage(ValidationConstants.ValueIsInvalid);
    }
}
