/*
 * Converts a live item-result entry into the item-results DTO by copying the six fields directly.
 * Unlike the archive-entry mapper, Reason and Details pass through unchanged, so a null stays
 * null.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO;
using ObbeNo.DataAccess.Models;

namespace MelveVia.Web.API.Mappers;

public class ItemResultEntryToMigrationItemResultsDtoMapper : IMappingService<ItemResultEntry, MigrationItemResultsDto>
{
    public MigrationItemResultsDto Map(ItemResultEntry source)
    {
        return new MigrationItemResultsDto
        {
            DetailedType = source.DetailedType,
            Code = source.Code,
            Id = source.Id,
            Reason = source.Reason,
            Details = source.Details,
            UserId = source.UserId,
        };
    }
}
