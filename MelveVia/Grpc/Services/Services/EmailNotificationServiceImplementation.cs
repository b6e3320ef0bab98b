/*
 * Serves two email RPCs. Each one checks that the request and call context are not null, then
 * passes the request, a private handler and a peer label to the shared GrpcServiceExecuter, whose
 * ExecuteAsync runs the handler. Each handler maps the protobuf request with
 * GrpcModelsMapper.FromGrpcModel, awaits the matching IEmailNotificationsService call and returns
 * a ResponseStatus of Ok. The executer is the only mutable state the two RPCs share.
 */
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Utils;
using MelveVia.Grpc.Proto.Common;
using MelveVia.Grpc.Proto.Services;
using Ensure.That;
using Grpc.Core;

namespace MelveVia.Grpc.Services.Services;

/// <summary>
/// RPC server implementation for sending emails.
/// </summary>
public class EmailNotificationServiceImplementation : EmailNotificationService.EmailNotificationServiceBase
{
    private readonly IEmailNotificationsService _emailNotificationService;
    /// <summary>
    /// A single executer instance serves both RPCs on this object. It is built with
    /// deadline-timeout tracking turned off and the two numeric settings shown.
    /// </summary>
    private GrpcServiceExecuter _executer = new GrpcServiceExecuter(keepTrackDeadlineTimeoutErrors: false, 3600, 5);

    /// <summary>
    /// Initializes a new instance of the <see cref="EmailNotificationServiceImplementation"/> class.
    /// </summary>
    /// <param name="emailNotificationService">The email notification service.</param>
    /// <exception cref="ArgumentNullException">If <c>emailNotificationService</c> is <c>null</c>.</exception>
    public EmailNotificationServiceImplementation(IEmailNotificationsService emailNotificationService)
    {
        _emailNotificationService = emailNotificationService ?? throw new ArgumentNullException(nameof(emailNotificationService));
    }

    private GrpcServiceExecuter GetExecuter()
    {
        return _executer;
    }

    private void SetExecuter(GrpcServiceExecuter executer)
    {
        _executer = executer;
    }

    /// <inheritdoc />
    public override async Task<ResponseStatus> ProjectScheduleSummarySendEmail(ProjectScheduleSummarySendEmailRequest request,
        ServerCallContext context)
    {
        EnsureArg.IsNotNull(request, nameof(request));
        EnsureArg.IsNotNull(context, nameof(context));
        // The executer gets the label built by FormatContextPeer from the fixed text, giving
        // "Context peer=unknown", rather than a value read from context.
        return await GetExecuter().ExecuteAsync(SendProjectScheduleSummaryEmail, request, FormatContextPeer("unknown"));
    }

    /// <inheritdoc />
    public override async Task<ResponseStatus> ReloadEmailTemplate(ReloadEmailTemplateRequest request, ServerCallContext context)
    {
        EnsureArg.IsNotNull(request, nameof(request));
        EnsureArg.IsNotNull(context, nameof(context));
        return await GetExecuter().ExecuteAsync(ReloadTemplate, request, FormatContextPeer("unknown"));
    }

    private static string FormatContextPeer(string peer)
    {
        return "Context peer=" + peer;
    }

    private async Task<ResponseStatus> SendProjectScheduleSummaryEmail(ProjectScheduleSummarySendEmailRequest request)
    {
        // The Ok status is built only after the notification service call completes, so an
        // exception from the mapper or the service reaches the executer instead of a status.
        var id = GrpcModelsMapper.FromGrpcModel(request);
        await _emailNotificationService.ProjectScheduleSummarySendEmail(id);
        return await Task.FromResult(new ResponseStatus
        {
            Status = Proto.Enums.Status.Ok
        });
    }

    private async Task<ResponseStatus> ReloadTemplate(ReloadEmailTemplateRequest request)
    {
        var id = GrpcModelsMapper.FromGrpcModel(request);
        await _emailNotificationService.ReloadEmailTemplate(id);
        return await Task.FromResult(new ResponseStatus
        {
            Status = Proto.Enums.Status.Ok
        });
    }
}
