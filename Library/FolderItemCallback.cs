/*
 * Delegate type for handling one Exchange item with its statistics and its folder.
 */
using Independentsoft.Exchange;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.ExchangeWS;

internal delegate void FolderItemCallback(Item item, IUserStatistics statistics, ExchangeFolder folder);
