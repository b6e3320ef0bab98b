/*
 * Supplies audit-view setup data: a customer id, dropdown lists of audit types and users, and a
 * date range.
 */
namespace MelveVia.Web.API.DTO.Response;

public class AdminAuditInitResponse
{
    public Guid CustomerId { get; set; }
    public List<DropdownItemDto> AuditTypes { get; set; } = [];
    public List<DropdownItemDto> Users { get; set; } = [];
    public DateTime DateFrom { get; set; }
    public DateTime DateTo { get; set; }
}
