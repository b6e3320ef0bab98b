/*
 * PowerShell output that adds a flag saying whether the access token was invalid.
 */
namespace MelveVia.Grpc.Common.Models
{
    public class DelegatedADPowerShellReturnOutput : PowerShellReturnOutput
    {
        public DelegatedADPowerShellReturnOutput()
        {

        }

        public bool AccessTokenIsInvalid { get; set; }
    }
}
