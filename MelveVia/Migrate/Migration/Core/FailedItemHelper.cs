/*
 * Builds display text from a fixed list of failed-item messages and deletes one item's failed-item
 * record from Redis. The delete uses a key built by GetKey from the domain, item id and sync
 * direction, and runs through the retry executer. Both text builders read the same static message
 * list.
 */
namespace MelveVia.Migrate.Migration.Core;

using System;
using System.Collections.Generic;
using System.Text;

using MelveVia.Migrate.Common;
using StackExchange.Redis;

public static partial class FailedItemHelper
{
   public const long MAX_LOADING_USERS = 20;
   public const int LOADING_USER_FAILED_ITEMS_WAITING_TIME_MILLISECONDS = 500;
   public const int CHUNK_SIZE = 1000;
   private static readonly NLog.Logger logger = NLog.LogManager.GetLogger("imports.Core.Logic.FailedItemsHelper");
   /// <summary>
   /// Message prefixes shared by both text builders below, so adding an entry changes both outputs.
   /// </summary>
   private static readonly List<string> _supportedStaticFailedItems = new()
   {
      "Failed importing master key -",
      "Failed importing data -",
      "Failed importing object metadata -",
      "Failed importing object body -",
      "Failed setting metadata property",
      "Failed setting property"
   };


   /// <summary>
   /// Removes failed items for specific item id from Redis.
   /// </summary>
   /// <param name="syncDirection">the moving direction of the item (Import or Export) </param>
   public static void ClearFailedItemsInRedis(string importDomain, string itemId, IDatabase db, IRetryExecuter retryExecuter, SyncDirection syncDirection)
   {
      ThrowIf.Argument.IsEmpty(importDomain);
      ThrowIf.Argument.IsEmpty(itemId);

      logger.Trace("Removing failed items for itemId: '{0}' was initiated at: {1}", itemId, "<unreadable>", syncDirection);
      // The delete is run through retryExecuter, tagged as a KeyDelete operation. The boolean that
      // KeyDelete returns is not used.
      retryExecuter.Execute(() => { return db.KeyDelete(GetKey(importDomain, itemId, syncDirection)); }, StackExchangeOperation.KeyDelete);
   }

   public static string GetTotalSupportedFailedItemsCount()
   {
      StringBuilder sb = new StringBuilder("Displaying count of failed items that were found");
      foreach (var itemName in _supportedStaticFailedItems)
      {
         sb.Append($"\n\t '{itemName}' +");
      }
      // Each entry adds a line ending in " +". TrimEnd removes only the last "+", so the space
      // before it stays ahead of " and the list...".
      return sb.ToString().TrimEnd('+') + " and the list of dynamic failed items";
   }

   public static string GetSupportedFailedItems()
   {
      StringBuilder sb = new StringBuilder("Displaying failed items that were found (");
      foreach (var itemName in _supportedStaticFailedItems)
      {
         sb.Append($"'{itemName}', ");
      }
      var failedItem = sb.ToString();
      // Cuts the trailing ", " after the last entry, so "...'Failed setting property', " becomes
      // "...'Failed setting property'". With an empty list it would cut " (" instead.
      failedItem = failedItem.Substring(0, failedItem.Length - 2);
      return failedItem + ") and the items that match the following listings:";
   }
}
