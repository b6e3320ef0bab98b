/*
 * Groups four lists of filter options, typed by UserType for export and import and by bool for
 * priority and migrate. Each list starts empty.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Web.API.DTO
{
    public class BatchItemsFilterItemsDto
    {
        public List<FilterItem<UserType>> ExportTypes { get; set; } = [];

        public List<FilterItem<UserType>> ImportTypes { get; set; } = [];

        public List<FilterItem<bool>> Priority { get; set; } = [];

        public List<FilterItem<bool>> Migrate { get; set; } = [];
    }
}
