using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Events;
using MelveVia.Grpc.Services.Services;

namespace ObbeNo.Domain.AzureActiveDirectory;

/// <summary>
/// The result a stopped PowerShell function (the Azure AD application set-up run by the service)
/// reports to the browser: the function's output, under the task's id and its batch.
/// </summary>
public class AzureAdPowerShellUtil : IPowerShellUtil
{
    public PowerShellEventResult GetPowerShellResult(StopPowerShellFunction result)
    {
        ArgumentNullException.ThrowIfNull(result);

        return new PowerShellEventResult
        {
            EventId = result.Id,
            ConfigurationId = result.ConfigurationId,
            Output = result.Output
        };
    }
}
