/*
 * Extends the base data-table response with a list of users and import progress values.
 */
using System.Text.Json.Serialization;

namespace MelveVia.Web.API.DTO.Response;

public class MigrationUsersResponse : BaseDataTableResponse
{
    public bool ImportItemsInProgress { get; set; }

    public int TotalMigrateItems { get; set; }

    /// <summary>
    /// Serialized under the name aaData instead of Users.
    /// </summary>
    [JsonPropertyName("aaData")]
    public List<UserDto> Users { get; set; } = [];

    public List<int> DistributionListItems { get; set; } = [];
}
