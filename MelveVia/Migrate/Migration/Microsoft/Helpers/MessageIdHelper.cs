/*
 * Joins an item id and a user id with a colon, so "a1" and "u9" give "a1:u9".
 */
using System.Collections.Concurrent;

namespace MelveVia.Migrate.Migration.Microsoft.Helpers
{
    public static class MessageIdHelper
    {
        public static string GetTaskId(string itemId, string userId)
        {
            return itemId + ":" + userId;
        }
    }
}
