/*
 * UserStatistics row shape for the multiple-source statistics table, adding a UniqueId primary key
 * and overriding UserId.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    public class MultipleSourceAccountUserStatistics : UserStatistics
    {
        public MultipleSourceAccountUserStatistics()
        {
        }

        [PrimaryKey(true)]
        public string UniqueId { get; set; }

        public override string UserId { get; set; }
    }
}
