/*
 * Converts an ItemResultModel from the Grpc common models into the same item-results DTO used for
 * stored entries. All six fields are copied unchanged, including a null Reason or Details.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO;
using MelveVia.Grpc.Common.Models;

namespace MelveVia.Web.API.Mappers;

public class ItemResultModelToMigrationItemResultsDtoMapper : IMappingService<ItemResultModel, MigrationItemResultsDto>
{
    public MigrationItemResultsDto Map(ItemResultModel source)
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
