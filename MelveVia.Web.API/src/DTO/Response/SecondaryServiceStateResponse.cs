/*
 * Describes a service instance: its identifier, whether it is primary, and the batches it is
 * processing.
 */
namespace MelveVia.Web.API.DTO.Response;

public class SecondaryServiceStateResponse
{
    public string ServiceId { get; set; } = string.Empty;
    public bool IsPrimary { get; set; }
    public List<ProcessingBatchDto> ProcessingBatches { get; set; } = [];
}
