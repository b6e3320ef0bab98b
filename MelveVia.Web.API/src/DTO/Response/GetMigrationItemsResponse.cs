/*
 * Returns migration items plus total and filtered counts, stored apart from the list.
 */
namespace MelveVia.Web.API.DTO.Response
{
    public class GetMigrationItemsResponse
    {
        public List<MigrationItemDto> MigrationItems { get; set; } = [];
        public int TotalItems { get; set; }
        public int TotalFilteredItems { get; set; }
    }
}
