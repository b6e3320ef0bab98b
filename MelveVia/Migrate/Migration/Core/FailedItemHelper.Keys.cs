namespace MelveVia.Migrate.Migration.Core;

public static partial class FailedItemHelper
{
   /// <summary>
   /// The Redis hash that holds one user's failed items of one import domain and direction, so
   /// that the pushed and the pulled items of the same user are kept apart.
   /// </summary>
   public static string GetKey(string importDomain, string itemId, SyncDirection syncDirection)
   {
      return $"FailedItems:{importDomain?.ToLowerInvariant()}:{syncDirection}:{itemId?.ToLowerInvariant()}";
   }
}

/// <summary>
/// Names of the Redis operations as the retry executer logs them.
/// </summary>
public static class StackExchangeOperation
{
   public const string KeyDelete = "Redis KeyDelete";
}
