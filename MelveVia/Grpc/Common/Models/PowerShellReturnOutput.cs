/*
 * Wraps the string value a PowerShell run returns.
 */
namespace MelveVia.Grpc.Common.Models
{
    public class PowerShellReturnOutput
    {
        public string Value { get; set; }
    }
}
