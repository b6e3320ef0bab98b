/*
 * Supplies dropdown options for projects and configuration batches, both starting as empty lists.
 */
namespace MelveVia.Web.API.DTO.Response;

public class ProjectBatchesResponse
{
    public List<DropdownItemDto> Projects { get; set; } = [];
    public List<DropdownItemDto> ConfigBatches { get; set; } = [];
}
