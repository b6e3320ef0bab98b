/*
 * Base for exporters that read items from Exchange folders. It holds the service, batch size and
 * folder migrator for derived exporters. The short ProcessFolderItems overload forwards to a
 * fuller overload, passing null for that overload's fifth and seventh arguments.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.ExchangeWS;
using Independentsoft.Exchange;
using ExchangeService = MelveVia.Migrate.Migration.ExchangeWS.ExchangeService;
using Restriction = Independentsoft.Exchange.Restriction;

internal abstract partial class ExchangeItemExporter(Configuration conf, string loggerName) : ItemExporterBase(conf, loggerName)
{
    #region Members
    protected ExchangeService exchangeService;
    protected int BatchSize;
    protected ExchangeFolderMigrator ItemFolder;
    #endregion

    private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("MelveVia.Migrate.Migration.ExchangeWS.ItemExporterBase");

    protected void ProcessFolderItems(IUserStatistics stats, List<ExchangeFolder> folderList, List<PropertyPath> itemPaths, Restriction restriction, FolderItemCallback action)
        => ProcessFolderItems(stats, folderList, itemPaths, restriction, null, action, null);
}
