/*
 * Optional user filters: nullable lists of export and import user types, plus nullable Migrate and
 * Priority flags.
 */
using MelveVia.Migrate.Migration.Core;
using System.Collections.Generic;

namespace MelveVia.Web.API.DTO
{
    public interface IUserFilters
    {
        public List<UserType>? ExportUserTypes { get; set; }

        public List<UserType>? ImportUserTypes { get; set; }

        public bool? Migrate { get; set; }

        public bool? Priority { get; set; }
    }
}
