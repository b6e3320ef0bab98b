/*
 * Holds a preview of users filtered from a file, with row totals and the batch type name.
 */
namespace MelveVia.Web.API.DTO.Response;

public class PreviewFilteredUsersFromFileResponse
{
    public int TotalRowsInFile { get; set; }
    public int TotalItems { get; set; }
    public string BatchTypeName { get; set; }
    public List<PreviewUserDto> Items { get; set; } = [];
}
