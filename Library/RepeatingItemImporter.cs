/*
 * Imports task records for one mailbox into Exchange through the web service client.
 * ImportRepeatingItems reads every entry from the account's task database, loads each as an
 * InternalTask, resolves the target tasks folder from the task's calendar name and hands the task
 * to UploadTask. UploadTask uses the folder migrator both to skip tasks it already maps and to
 * record the new Exchange item id, so a rerun reports earlier tasks as existing instead of
 * creating them again. Each outcome, whether success, already existing or failure, is written back
 * through ItemResultsHelper.
 */
using System;
using System.Collections.Generic;

using Independentsoft.Exchange;

using NLog;

using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft;
using MelveVia.Migrate.Migration.ExchangeWS;
using ItemAttachment = MelveVia.Migrate.Migration.Core.ItemAttachment;

internal sealed class RepeatingItemImporter : ImportJobBase
{
    /// <summary>
    /// Client used for every item and attachment creation call in UploadTask.
    /// </summary>
    protected ExchangeService ExchangeClient;
    /// <summary>
    /// Supplies target folders and holds the map from task id to Exchange item id that UploadTask
    /// both reads and writes.
    /// </summary>
    protected ExchangeFolderMigrator Registry;
    private string _primarySmtpAddress;

    public RepeatingItemImporter( Configuration configuration, ExchangeService service, string primarySmtpAddress, ExchangeFolderMigrator folderMigrator, ExchangeCategoryManager categoryManager ) : base( configuration )
    {
        ExchangeClient = service;
        _primarySmtpAddress = primarySmtpAddress;
        Registry = folderMigrator;
        ExportSink = categoryManager;
    }

    private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger( nameof( RepeatingItemImporter ) );

    /// <summary>
    /// Import all items in the task migration database for that specific exchange account
    /// </summary>
    /// <param name="userStats">reference to the user's import statistics</param>
    public void ImportRepeatingItems( IUserStatistics userStats )
    {
        Logger.Debug( "Import::ImportTask()" );
        InternalTask itask;
        IDbAccess importDb = DbAccessFactory.Create( Configuration, typeof( InternalTask ), _primarySmtpAddress, true, false, false );
        TableEntry[] entries = importDb.GetEntries( "", _primarySmtpAddress );
        // The status is set to in progress even when the entry array is empty and the loop below
        // does nothing.
        userStats.UpdateStatus( _primarySmtpAddress, MigrationState.InProgress );

        foreach (TableEntry entry in entries)
        {
            // A fresh InternalTask per entry, so no loaded field from the previous task carries
            // over.
            itask = new InternalTask( Configuration, _primarySmtpAddress );
            itask.Load( entry.Id );
            FolderId taskFolderId = Registry.GetTasksFolder( itask.CalendarName );
            UploadTask( itask, userStats, importDb, taskFolderId );
        }
    }

    private void UploadTask( InternalTask itask, IUserStatistics userStats, IDbAccess importDb, FolderId taskFolderId )
    {
        try
        {
            // Checking both the task id and its metadata id catches a task recorded under either
            // key, for example by an earlier run.
            if (Registry.ContainsTaskItem( itask.Id ) || Registry.ContainsTaskItem( itask.GetMetadataId() ))
            {
                ItemResultsHelper.ProcessResults(Configuration, importDb, userStats,
                    new[] { new BatchResult(itask.Id, ItemResult.RESULT_SUCCESS_EXISTS, "Task was already migrated.", string.Format(ImportResources.Resources.FrmImportTask, itask.Title), null, null) },
                    MessageType.Task,
                    new IImportMessage[] { new ImportMessageBase(itask.Id, 0L) },
                    _primarySmtpAddress, false, false, true);
            }
            else
            {
                Logger.Debug("Importing task {0}", itask.Id);
                TaskConverter converter = TaskConverter.ConvertInternalTaskToTask(Configuration, itask);
                if (PlatformVersionHelper.IsExchangeWSImportVersionNewerThan2007(Configuration.MigrationPlatformImport))
                {
                    // Categories are only pushed when the import platform is newer than Exchange
                    // 2007; otherwise the task is created without this step.
                    AddCategories(itask.Categories, null);
                }

                ItemId itemId = ExchangeClient.CreateItem(converter.GetTask(), taskFolderId, 0);
                // Attachments are added in a single call after the item exists, because the call
                // needs its ItemId; each file's byte length is added to MessageSize so the
                // reported size includes attachments.
                if (itask.Attachments.Count > 0)
                {
                    var attachments = new List<Independentsoft.Exchange.Attachment>();
                    for (int i = 0; i < itask.Attachments.Count; i++)
                    {
                        ItemAttachment attachment = itask.Attachments[i];
                        attachments.Add(new FileAttachment(attachment.Content, attachment.FileName));
                        converter.MessageSize += attachment.Content.Length;
                    }
                    Logger.Debug("Adding {0} attachments to task", attachments.Count);
                    ExchangeClient.CreateAttachment(attachments, itemId, 0);
                }

                // Recording the mapping after creation is what lets the duplicate check above skip
                // this task next time.
                Registry.GetTaskItems()[itask.Id] = itemId;
                ItemResultsHelper.ProcessResults(Configuration, importDb, userStats,
                    new[] { new BatchResult(itask.Id, ItemResult.RESULT_SUCCESS, "Task was imported", string.Format(ImportResources.Resources.FrmImportTask, itask.Title), null, null) },
                    MessageType.Task,
                    new IImportMessage[] { converter },
                    _primarySmtpAddress, true, false, true);
            }
        }
        catch (Exception ex)
        {
            // Any exception from conversion, item creation or attachment upload is reported as a
            // failure for this task only, so the loop in ImportRepeatingItems goes on to the next
            // entry.
            ItemResultsHelper.ProcessResults(Configuration, importDb, userStats,
                new[] { new BatchResult(itask.Id, ItemResult.RESULT_FAILURE, ex.Message, string.Format(ImportResources.Resources.FrmImportTask, itask.Title), null, null) },
                MessageType.Task, _primarySmtpAddress);
        }
    }
}
