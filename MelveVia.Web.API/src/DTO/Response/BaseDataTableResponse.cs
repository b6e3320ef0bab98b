/*
 * Holds the total record count, which the audit table response inherits alongside its list of
 * rows.
 */
namespace MelveVia.Web.API.DTO.Response;

public class BaseDataTableResponse
{
    public int TotalRecords { get; set; }
}
