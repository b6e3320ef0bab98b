/*
 * Converts an archived item-result entry into the item-results DTO. ItemId becomes the DTO's Id,
 * and a null Reason or Details becomes an empty string, so those two DTO fields are never null
 * here.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO;
using ObbeNo.DataAccess.Models;

namespace MelveVia.Web.API.Mappers;

public class ItemResultArchiveEntryToMigrationItemResultsDtoMapper : IMappingService<ItemResultArchiveEntry, MigrationItemResultsDto>
{
    public MigrationItemResultsDto Map(ItemResultArchiveEntry source)
    {
        return new MigrationItemResultsDto
        {
            DetailedType = source.DetailedType,
            Code = source.Code,
            Id = source.ItemId,
            Reason = source.Reason ?? string.Empty,
            Details = source.Details ?? string.Empty,
            UserId = source.UserId,
        };
    }
}
