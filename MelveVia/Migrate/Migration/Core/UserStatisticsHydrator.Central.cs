using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    // The half of UserStatisticsHydrator that holds the load that
    // HydrateFromCentral retries.
    public partial class UserStatisticsHydrator
    {
        private static readonly JsonSerializer TransferSerializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            NullValueHandling = NullValueHandling.Include
        });

        /// <summary>
        /// Copies the user's statistics row from the central database into the local one. The row
        /// is carried as JSON, and the paths in keysToExclude (the per-run stream failures and the
        /// application phase info) are taken out on the way, so the local row keeps its own. A user
        /// with no central row leaves the local row as it is.
        /// </summary>
        private void HydrateFromCentralInternal(Configuration configuration, string userId)
        {
            IDbAccess central = DbAccessFactory.Create(configuration, typeof(UserStatistics), null, true, forceNonLocal: true);
            var centralStatistics = new UserStatistics();
            if (!central.Load(centralStatistics, userId))
            {
                Logger.Info("No central statistics for {0}; nothing to hydrate", userId);
                return;
            }

            JObject transfer = JObject.FromObject(centralStatistics, TransferSerializer);
            foreach (string key in keysToExclude)
            {
                transfer.SelectToken(key)?.Parent?.Remove();
            }

            var localStatistics = transfer.ToObject<UserStatistics>(TransferSerializer);
            localStatistics.UserId = userId;

            IDbAccess local = DbAccessFactory.Create(configuration, typeof(UserStatistics), null, true, forceNonLocal: false);
            local.Save(localStatistics, true);
            Logger.Debug("Hydrated the local statistics of {0} from central", userId);
        }
    }
}
