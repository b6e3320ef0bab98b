/*
 * Drives the console's windows from inside the test process against the service that
 * MigrationServiceRun starts once for this class, reaching the forms' private fields, properties
 * and methods by reflection. The tests run on one thread with no message loop of their own. Pump
 * therefore polls a condition while processing window messages. ReadMessageBox and the About test
 * instead use a WinForms timer whose ticks fire inside the modal dialog's own loop, where they
 * read the dialog's text and close it so the click that opened it can return. Each test shows or
 * builds its form, acts on it, asserts and hides it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autofac;
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using ObbeNo.DataAccess;
using ObbeNo.MigrationService.Manager.UI;
using Xunit;

namespace MelveVia.Console.Tests
{
    // The console's jobs from its window, against the started migration service.
    public sealed class ConsoleJobTests : IClassFixture<MigrationServiceRun>
    {
        /// <summary>
        /// Every reflection lookup here uses these flags, since the members it reads are instance
        /// members that are not public.
        /// </summary>
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>
        /// The fixture is taken only so that xUnit starts the service before this class's tests and
        /// disposes it after them; none of its members are used.
        /// </summary>
        public ConsoleJobTests(MigrationServiceRun service)
        {
        }

        [ConsoleFact]
        public void TheSecondaryMachinesTabListsTheServiceMachine()
        {
            var options = new MigratorCommandLineOptions();
            options.ParseArgs(new[] { "/ShowRemoteConnectionTab" });
            var form = new SecondaryServicesForm(options);
            form.Show();
            var list = (BindingList<ServiceInfo>)typeof(SecondaryServicesForm).GetProperty("TasksBindingList", Private).GetValue(form);

            // The list fills from the service's replies while window messages are processed, so
            // the test pumps until the first row arrives, for up to 60 seconds.
            Pump(() => list.Count > 0);

            // Single also asserts that exactly one machine is listed: this machine, reporting
            // itself as the primary.
            Assert.Equal(Environment.MachineName, list.Single().MachineName);
            Assert.True(list[0].IsPrimaryService);

            // The grid shows that row, with the primary's mark.
            var grid = (DataGridView)typeof(SecondaryServicesForm).GetField("dataGridViewSecondaryServices", Private).GetValue(form);
            // The grid binds its rows only while messages are processed, so it needs its own pump
            // after the list has filled.
            Pump(() => grid.Rows.Count > 0);
            var row = grid.Rows.Cast<DataGridViewRow>().Single();
            Assert.Same(list[0], row.DataBoundItem);
            // The column is found by the name StringResolver returns for that id, and a non-null
            // cell value there is taken as the primary's mark.
            Assert.NotNull(row.Cells[StringResolver.GetString(232540464)].Value);
            form.Hide();
        }

        [ConsoleFact]
        public void TheManualUpdateCheckRequestsTheVersionAndReportsWhyItGotNone()
        {
            var form = new SecondaryServicesForm(new MigratorCommandLineOptions());
            form.Show();
            // PerformClick runs the menu handler on this thread, and that handler shows a modal
            // message box; ReadMessageBox's timer reads and closes the box, which lets
            // PerformClick return.
            var shown = ReadMessageBox(() => ((ToolStripMenuItem)typeof(SecondaryServicesForm).GetField("menuItemCheckUpdates", Private).GetValue(form)).PerformClick());

            // The version's address is a hidden string (the stand-in's text is no URI), so the
            // request fails before it leaves the machine, and the check reports the request's error.
            var requestError = Assert.Throws<UriFormatException>(() => new Uri(StringResolver.GetString(232540941)));
            Assert.StartsWith("Unable to verify if new version", shown);
            // Comparing against the message of the exception that new Uri throws for the same
            // string ties the reported error to the unparsable address.
            Assert.EndsWith("ERROR: " + requestError.Message, shown);
            form.Hide();
        }

        [ConsoleFact]
        public void TheMachineUpdateReadsTheInstallerUrlFromTheGlobalSettings()
        {
            var form = new SecondaryServicesForm(new MigratorCommandLineOptions());
            // The form builds its container lazily, and reading Value forces it, so the test
            // resolves the same connection factory and therefore writes to the same database as
            // the form.
            var container = ((Lazy<Autofac.IContainer>)typeof(SecondaryServicesForm).GetField("_migratorServiceContainer", Private).GetValue(form)).Value;
            var connectionFactory = container.Resolve<IConnectionFactory>();
            // A fresh GUID in the URL keeps a value saved by an earlier run from passing the test.
            var url = "http://127.0.0.1/" + Guid.NewGuid().ToString("N") + "/installer.msi";
            // The setting is saved before the update form is created, because the assertion made
            // right after Show expects the form to have read it by then.
            new GlobalSettings(connectionFactory.ConnectionString, connectionFactory.DatabaseProvider) { InstallerUrl = url }.Save();

            var update = new MainForm(container, new List<ServiceInfo> { new ServiceInfo { MachineName = Environment.MachineName, Version = new Version() } });
            update.Show();

            Assert.Equal(url, typeof(MainForm).GetField("_installerUrl", Private).GetValue(update));
            update.Hide();
        }

        [ConsoleFact]
        public void TheLogExportWritesTheServiceLogsToTheFile()
        {
            var form = new SecondaryServicesForm(new MigratorCommandLineOptions());
            var container = ((Lazy<Autofac.IContainer>)typeof(SecondaryServicesForm).GetField("_migratorServiceContainer", Private).GetValue(form)).Value;
            var export = new LogExportForm(container.Resolve<IGrpcClientsFactory>(), Environment.MachineName);
            // GetTempFileName creates an empty file, and FileMode.Create below truncates it again
            // before the download writes to it.
            var file = Path.GetTempFileName();
            try
            {
                using (var stream = new FileStream(file, FileMode.Create, FileAccess.Write))
                {
                    // Its continuation runs on the window's thread, which Pump drives.
                    var download = (Task)typeof(LogExportForm).GetMethod("Download", Private).Invoke(export, new object[] { stream, LogType.CurrentApplication });
                    Pump(() => download.IsCompleted);
                    // Once the task is complete, GetResult returns at once and rethrows any
                    // failure the download had.
                    download.GetAwaiter().GetResult();
                }

                var bytes = File.ReadAllBytes(file);
                // "PK" is the signature every ZIP archive begins with, so the export must have
                // written an archive.
                Assert.Equal(new byte[] { (byte)'P', (byte)'K' }, bytes.Take(2).ToArray());
            }
            finally
            {
                // The temporary file is deleted even when an assertion or the download fails.
                File.Delete(file);
            }
        }

        [ConsoleFact]
        public void HelpAboutShowsTheVersion()
        {
            var form = new SecondaryServicesForm(new MigratorCommandLineOptions());
            form.Show();
            string shown = null;
            // This uses the same timer technique as ReadMessageBox: the About box is modal, so the
            // Tick handler runs inside its loop, copies the product label and closes the box,
            // letting PerformClick return.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var about = Application.OpenForms.OfType<AboutBox>().FirstOrDefault();
                if (about != null)
                {
                    shown = about.Controls["labelProduct"].Text;
                    about.Close();
                }
            };
            timer.Start();

            ((ToolStripMenuItem)typeof(SecondaryServicesForm).GetField("menuItemAbout", Private).GetValue(form)).PerformClick();
            timer.Stop();

            // If no About box was ever found, shown stays null and this assertion fails.
            Assert.Contains(VersionHelper.GetAppVersion().ToString(), shown);
            form.Hide();
        }

        // Runs the action on the window's thread and returns the text of the message box it shows,
        // which is closed.
        private static string ReadMessageBox(Action action)
        {
            string shown = null;
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // The box is recognised by its type name and its text is read from a private
                // field, so both that name and the field msgbox_text must exist on the box's
                // class.
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.Contains("MessageBox"));
                // Only the first box found is read and closed; later ticks leave any other box
                // alone.
                if (box != null && shown == null)
                {
                    shown = (string)box.GetType().GetField("msgbox_text", Private).GetValue(box);
                    box.Close();
                }
            };
            timer.Start();
            // The action runs synchronously on this thread, so the timer can tick only while a
            // message loop runs inside the action, such as the modal box's.
            action();
            timer.Stop();
            return shown;
        }

        private static void Pump(Func<bool> condition)
        {
            // The deadline is 60 seconds; after that the assertion fails with "Timed out." if the
            // condition still does not hold.
            var end = DateTime.UtcNow.AddSeconds(60);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "Timed out.");
                // DoEvents processes pending window messages, which lets bindings and
                // continuations posted to this thread run; without it, conditions that wait on
                // them would never become true. Each poll is followed by a 50 ms sleep.
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }
    }
}
