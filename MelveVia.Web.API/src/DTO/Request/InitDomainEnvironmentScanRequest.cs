/*
 * Requests a domain environment scan for a project between a source connection and a destination
 * connection, and its validator requires all three ids.
 */
using MelveVia.Web.API.Attributes;
using FluentValidation;

namespace MelveVia.Web.API.DTO.Request;

#region

#endregion



public class InitDomainEnvironmentScanRequest
{
    [AuthorizationMap(ParameterMap.ProjectId)]
    public Guid ProjectId { get; set; }

    /// <summary>
    /// The source and destination ids share the same ConnectionId parameter map.
    /// </summary>
    [AuthorizationMap(ParameterMap.ConnectionId)]
    public int SourceConnectionId { get; set; }

    [AuthorizationMap(ParameterMap.ConnectionId)]
    public int DestinationConnectionId { get; set; }
}

public class InitDomainEnvironmentScanRequestValidator : AbstractValidator<InitDomainEnvironmentScanRequest>
{
    public InitDomainEnvironmentScanRequestValidator()
    {
        RuleFor(e => e.ProjectId).NotEmpty()
            .WithMessage("Project Id is required.");

        // For int properties NotEmpty rejects only 0, so negative ids pass this check.
        RuleFor(e => e.SourceConnectionId).NotEmpty()
            .WithMessage("Source Connection Id is required.");

        RuleFor(e => e.DestinationConnectionId).NotEmpty()
            .WithMessage("Destination Connection Id is required.");
    }
}
