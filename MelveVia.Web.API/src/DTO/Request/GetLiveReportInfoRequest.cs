/*
 * Carries the configuration, optional item id and failure-report flag for a live report request;
 * only ConfigurationId is validated.
 */
using MelveVia.Web.API.Attributes;
using System;

namespace MelveVia.Web.API.DTO.Request;

using FluentValidation;

public class GetLiveReportInfoRequest
{
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }
    /// <summary>
    /// No initializer and no rule, so an omitted value stays null.
    /// </summary>
    public string MigrationItemId { get; set; }
    /// <summary>
    /// Defaults to false when omitted.
    /// </summary>
    public bool FailureItemsReport { get; set; }
}
public class GetLiveReportInfoRequestValidator : AbstractValidator<GetLiveReportInfoRequest>
{
    public GetLiveReportInfoRequestValidator()
    {
        RuleFor(req => req.ConfigurationId)
            .NotEmpty()
            .WithMessage("ConfigurationId is required");
    }
}
