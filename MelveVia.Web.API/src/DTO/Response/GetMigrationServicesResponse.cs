/*
 * Lists migration services and a count. PrimaryService is nullable but still starts as an empty
 * instance.
 */
namespace MelveVia.Web.API.DTO.Response
{
    public class GetMigrationServicesResponse
    {
        public int TotalCount { get; set; }

        public List<MigrationServiceDto> Items { get; set; } = [];

        public MigrationServiceDto? PrimaryService { get; set; } = new ();
    }
}
