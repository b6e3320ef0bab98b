/*
 * Binds an email template query from the route id and the Type query parameter; the validator
 * checks only that Type is a defined enum value.
 */
using MelveVia.Web.API.Attributes;
using Microsoft.AspNetCore.Mvc;
using ObbeNo.Common.Models;
using System;

namespace MelveVia.Web.API.DTO.Request;

using FluentValidation;

public class GetEmailTemplatesRequest
{
    /// <summary>
    /// The same route value feeds both the user-info and the authorization mappings; it is nullable
    /// and has no rule, so validation passes when it is null.
    /// </summary>
    [FromRoute(Name = "id")]
    [UserInfoProviderMap(UserInfoProviderParameterType.ProjectId)]
    [AuthorizationMap(ParameterMap.ProjectId)]
    public Guid? ProjectId { get; set; }
    [FromQuery]
    public EmailNotificationType Type { get; set; } 
}
public class GetEmailTemplatesRequestValidator : AbstractValidator<GetEmailTemplatesRequest>
{
    public GetEmailTemplatesRequestValidator()
    {
        // IsInEnum rejects values outside the declared members, such as an integer with no
        // matching member.
        RuleFor(req => req.Type)
            .IsInEnum()
            .WithMessage("EmailNotificationType is invalid");
    }
}
