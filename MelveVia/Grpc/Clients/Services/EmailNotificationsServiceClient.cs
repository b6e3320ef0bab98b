/*
 * Sends email-notification commands to a remote service over gRPC. The constructor builds the
 * generated gRPC stub on a call invoker for the configured host and port. Each public method then
 * checks its argument and builds the proto request inside a lambda. It runs that lambda through
 * GrpcServiceExecuter.ExecuteAsync with an EmptyRequest and an action info named after the method.
 */
using System;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Proto.Common;
using MelveVia.Grpc.Proto.Services;
using MelveVia.Migrate.Common;
using EnsureThat;
using Google.Protobuf.WellKnownTypes;
using Microsoft.Extensions.DependencyInjection;
using NLog;

namespace MelveVia.Grpc.Clients.Services;

public class EmailNotificationsServiceClient :
    BaseServiceClient,
    IEmailNotificationsService
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(EmailNotificationsServiceClient));

    private readonly Proto.Services.EmailNotificationService.EmailNotificationServiceClient _emailNotificationServiceClient;
    
    public EmailNotificationsServiceClient(
        IGrpcServiceConfig serviceConfig
    ) : base(serviceConfig, false)
    {
        ThrowIf.Argument.IsNull(serviceConfig, nameof(serviceConfig));
        // Uses the base class's stored config, which holds the same object as the parameter.
        _emailNotificationServiceClient = new
            Proto.Services.EmailNotificationService.EmailNotificationServiceClient(
                BuildChannelCallInvoker(_serviceConfig.Host, _serviceConfig.Port));

        Logger.Trace("Create client, host: {0}, port: {1}", 
            serviceConfig.Host,
            serviceConfig.Port);
    }

    public async Task ProjectScheduleSummarySendEmail(Guid projectId)
    {
        // Guid.Empty is rejected before any remote call.
        EnsureArg.IsNotDefault(projectId, nameof(projectId));
        // The lambda ignores its argument; the real request is built inside it, while EmptyRequest
        // only fills the executor's request slot.
        await GrpcServiceExecuter.ExecuteAsync( async _ =>
        {
            var request = new ProjectScheduleSummarySendEmailRequest()
            {
                ProjectId = projectId.ToString()
            };
            await _emailNotificationServiceClient.ProjectScheduleSummarySendEmailAsync(request, CallOptions);
        },
        new EmptyRequest(), 
        BuildActionInfo(nameof(ProjectScheduleSummarySendEmail)));     
    }

    public async Task ReloadEmailTemplate(int id)
    {
        // Rejects an id of 0.
        EnsureArg.IsNotDefault(id, nameof(id));
        await GrpcServiceExecuter.ExecuteAsync( async _ =>
            {
                var request = new ReloadEmailTemplateRequest()
                {
                    Id = id
                };
                await _emailNotificationServiceClient.ReloadEmailTemplateAsync(request, CallOptions);
            },
            new EmptyRequest(), 
            BuildActionInfo(nameof(ReloadEmailTemplate)));
    }
}
