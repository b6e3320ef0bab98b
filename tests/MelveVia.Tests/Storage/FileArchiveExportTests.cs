using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EmailArchive;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.MailArchive;
using Xunit;
using static MelveVia.Tests.Storage.BackupRestoreTests;

namespace MelveVia.Tests.Storage
{
    // The file archive export (002), which the worker's MigrationRunner starts for a legacy file
    // archive source: which users it exports and how an archive path is refused. Past these checks
    // the archive writer opens its duplicate store; the mbox/eml parsing behind it is in
    // Engine/MailArchiveParserTests.
    // Registers services in the global DIProvider: one class of this collection at a time.
    [Collection("DIProvider")]
    public class FileArchiveExportTests
    {
        static FileArchiveExportTests() => RegisterStatistics();

        // As UserExporterBase.Process hands the user and the import monitor to the account step.
        private sealed class Export(Configuration configuration) : FileArchiveUserExporter(configuration)
        {
            public void Account(UserConfiguration user, IImportMonitor monitor, IUserStatistics statistics)
            {
                _user = user;
                _monitor = monitor;
                ProcessAccount(statistics);
            }
        }

        [Fact]
        public void Only_mailbox_and_shared_mailbox_users_are_exported_and_then_their_stored_mail_is_imported()
        {
            var configuration = new Configuration(false);
            var calls = new List<string>();
            var monitor = Proxy<IImportMonitor>.Create((method, args) => { calls.Add(method.Name + ":" + args[1]); return null; });

            new Export(configuration).Account(new UserConfiguration(configuration) { ObjectType = UserType.Group, ProcessMail = true }, monitor, new UserStatistics());
            Assert.Empty(calls);

            // Mail switched off: nothing is read, but the monitor still takes what is stored.
            var statistics = new UserStatistics();
            var before = statistics.State;
            new Export(configuration).Account(new UserConfiguration(configuration) { ObjectType = UserType.SharedMailbox, ProcessMail = false }, monitor, statistics);
            Assert.Equal(new[] { "ProcessStoredIds:" + MessageType.Mail }, calls);
            Assert.Equal(before, statistics.State);
        }

        [Fact]
        public void A_mailbox_without_an_archive_path_fails_once_it_is_in_progress()
        {
            var configuration = new Configuration(false);
            var statistics = new UserStatistics();
            var user = new UserConfiguration(configuration) { ObjectType = UserType.Mailbox, ProcessMail = true, ArchivePath = "" };

            Assert.Throws<MailArchiveExportException>(() => new Export(configuration).Account(user, Proxy<IImportMonitor>.Create(), statistics));
            Assert.Equal(MigrationState.InProgress, statistics.State);
        }
    }
}
