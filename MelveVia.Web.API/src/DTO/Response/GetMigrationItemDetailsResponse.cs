/*
 * Returns item results and a separate total count. ItemResultsAvailable starts true and reads as
 * available unless it is set to false.
 */
namespace MelveVia.Web.API.DTO.Response
{
    public class GetMigrationItemDetailsResponse
    {
        public List<MigrationItemResultsDto> MigrationItemResults { get; set; } = new List<MigrationItemResultsDto>();

        public int TotalMigrationItemResultsCount { get; set; }

        public bool ItemResultsAvailable { get; set; } = true;
    }
}
