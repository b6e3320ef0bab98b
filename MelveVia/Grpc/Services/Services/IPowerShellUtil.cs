/*
 * Contract for turning a stop-PowerShell-function value into a PowerShell event result.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Events;

namespace MelveVia.Grpc.Services.Services;

public interface IPowerShellUtil
{
    PowerShellEventResult GetPowerShellResult(StopPowerShellFunction result);
}
