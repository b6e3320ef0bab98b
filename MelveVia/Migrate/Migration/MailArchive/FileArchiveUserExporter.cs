/*
 * Exports one user's mail archive from a path that may name a single file or a directory.
 * ProcessAccount acts only for mailbox and shared mailbox users: it calls ExportArchive, then
 * hands the stored IDs to the monitor if there is one. Any failure is logged and rethrown.
 * Retrying failed items is not supported, and the platform-migration check does nothing.
 */
using System;
using System.IO;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EmailArchive;
using MelveVia.Migrate.Migration.Core.Windows;
using NLog;
namespace MelveVia.Migrate.Migration.MailArchive
{
	public class FileArchiveUserExporter : UserExporterBase
	{
		static FileArchiveUserExporter()
		{
			_logger = LogManager.GetLogger(StringResources.GetString(-1994541065));
		}

		public FileArchiveUserExporter(Configuration configuration)
			: base(configuration)
		{
		}

		public override ResultStatus Process(UserConfiguration user)
		{
			// Like every other user exporter, it runs the base class's process.
			return base.Process(user);
		}

		protected override void ProcessAccountFailedItems(IUserStatistics statistics)
		{
			ProcessFailedItemsNotSupported();
		}

		protected override void CheckProceedPlatformMigration(UserConfiguration user, IUserStatistics statistics)
		{
		}

		protected override void ProcessAccount(IUserStatistics statistics)
		{
			try
			{
				_logger.Info(StringResources.GetString(-1994541291));
				// Other object types are skipped without an error, and their stored IDs are not
				// processed.
				if (_user.ObjectType == UserType.Mailbox || _user.ObjectType == UserType.SharedMailbox)
				{
					ExportArchive(_user, statistics);
					// Stored IDs are processed only after the export returns without throwing.
					if (_monitor != null)
					{
						_monitor.ProcessStoredIds(statistics, MessageType.Mail, null);
					}
				}
			}
			catch (Exception exception)
			{
				_logger.Error(exception, StringResources.GetString(-1994541269));
				throw;
			}
		}

		internal void ExportArchive(UserConfiguration user, IUserStatistics statistics)
		{
			// Users with ProcessMail off return before any status update.
			if (!user.ProcessMail)
			{
				return;
			}
			statistics.UpdateStatus(StringResources.GetString(-1994541233), MigrationState.InProgress);
			// A null or empty path throws after the status has already been set to InProgress.
			if (string.IsNullOrEmpty(user.ArchivePath))
			{
				throw new MailArchiveExportException(StringResources.GetString(-1994541203));
			}
			_logger.Info(StringResources.GetString(-1994541396));
			// The writer is disposed when the block ends, including when processing throws.
			using (ArchiveEntryWriter archiveIngester = new ArchiveEntryWriter(_configuration, user, statistics, _monitor))
			{
				WindowsFileUtils.EnsureUncAvailability(Path.GetDirectoryName(user.ArchivePath));
				if (File.Exists(user.ArchivePath))
				{
					_logger.Trace(StringResources.GetString(-1994541365), new object[1] { user.ArchivePath });
					DirectoryInfo directoryInfo = new DirectoryInfo(user.ArchivePath);
					// For C:\Archives\Sales\mail.pst the name is Sales, the folder holding the
					// file; with no parent, the entry's own name is used.
					string name = ((directoryInfo.Parent != null) ? directoryInfo.Parent.Name : directoryInfo.Name);
					archiveIngester.ProcessFile(user.ArchivePath, name, false, false);
				}
				else if (Directory.Exists(user.ArchivePath))
				{
					_logger.Trace(StringResources.GetString(-1994541314), new object[1] { user.ArchivePath });
					// The same path is passed twice, as the directory to walk and as its root.
					archiveIngester.ProcessDirectory(user.ArchivePath, user.ArchivePath);
				}
				else
				{
					// A path that is neither a file nor a directory only logs an error, so the
					// export ends normally with nothing written.
					_logger.Error(StringResources.GetString(-1994541515), new object[1] { user.ArchivePath });
				}
			}
		}
	}
}
