/*
 * Pairs a list of audit rows with the total record count inherited from its base class.
 */
namespace MelveVia.Web.API.DTO.Response;

public class AuditDataTableResponse : BaseDataTableResponse
{
    public List<AuditDto> Items { get; set; } = [];
}
