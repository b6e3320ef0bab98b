/*
 * Tests how mail, task and calendar data are mapped between the migration's internal models and
 * Exchange or Microsoft Graph forms. The cases cover category colours from a Graph master list,
 * the raw EWS upload XML wrapped around base64 MIME, the flag state of an uploaded task, an error
 * when task attachments cannot be fetched, and calendar free/busy rights turned into a read-access
 * level. Several targets are not public, so they are found by type name in the MailMessage
 * assembly and called through reflection. Service calls go to a DispatchProxy whose answers are
 * set per test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.ExchangeWS;
using MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver;
using MelveVia.Migrate.Migration.Microsoft.Helpers;
using MelveVia.Migrate.Migration.Microsoft.Models;
using Xunit;
using Answering = MelveVia.Tests.SharePoint.TeamsTests.Answering;
using CalendarPermissionReadAccess = Independentsoft.Exchange.CalendarPermissionReadAccess;
using ExchangeImportance = Independentsoft.Exchange.Importance;

namespace MelveVia.Tests.Microsoft
{
    // How items of a Microsoft 365 or Exchange mailbox are carried over.
    public class ItemMappingTests
    {
        [Fact]
        public void A_calendar_category_takes_its_colour_from_the_master_list()
        {
            // The master list compares keys without regard to case, which is why the lowercase
            // lookup of travel finds the Travel entry.
            var master = new Dictionary<string, MsGraphOutlookCategory>(StringComparer.OrdinalIgnoreCase)
            {
                ["Travel"] = new MsGraphOutlookCategory { Color = CategoryColor.Blue },
                ["Plain"] = new MsGraphOutlookCategory { Color = CategoryColor.None },
            };

            // The third argument says whether the master list was read. With true and a coloured
            // entry, ColorIndex is the CategoryColor value cast to int.
            Assert.Equal((int)CategoryColor.Blue, CalendarCategoryColorResolver.Resolve("travel", master, true).ColorIndex);
            // No colour, or no master list read, is written as -2.
            Assert.Equal(-2, CalendarCategoryColorResolver.Resolve("Plain", master, true).ColorIndex);
            Assert.Equal(-2, CalendarCategoryColorResolver.Resolve("Travel", master, false).ColorIndex);
            // A name not in the list keeps the default colour.
            Assert.Equal(new ColoredCategory().ColorIndex, CalendarCategoryColorResolver.Resolve("Unknown", master, true).ColorIndex);
        }

        [Fact]
        public void The_Exchange_upload_request_is_one_document_around_the_message_data()
        {
            // Each field shows up in a different part of the request: FolderId and ChangeKey in
            // the target folder, ServerVersion in the header, and the rest in the Message element.
            // The category holds an ampersand, so parsing also proves the fragments escape XML
            // text.
            var message = new MailMessage("id-1")
            {
                ServerVersion = Independentsoft.Exchange.RequestServerVersion.Exchange2010_SP2,
                FolderId = "AAMkFolder",
                ChangeKey = "CK1",
                ItemClass = "IPM.Note",
                Categories = new List<string> { "Red & Blue" },
                Importance = ExchangeImportance.High,
                Flags = MailMessageFlag.Read,
            };
            var data = Convert.ToBase64String(Encoding.ASCII.GetBytes("Subject: hello\r\n\r\nbody"));

            // The start and end fragments are plain strings meant to be joined around the base64
            // data; XDocument.Parse succeeding proves that together they form one well-formed
            // document.
            var request = XDocument.Parse(message.GetStartMessageFragment() + data + message.GetEndMessageFragment());

            // t and m are the EWS types and messages namespaces; an element placed in the wrong
            // one would not be found by Descendants.
            XNamespace t = "http://schemas.microsoft.com/exchange/services/2006/types";
            XNamespace m = "http://schemas.microsoft.com/exchange/services/2006/messages";
            var folder = request.Descendants(t + "FolderId").Single();
            var item = request.Descendants(m + "Items").Single().Element(t + "Message");
            Assert.Equal("AAMkFolder", (string)folder.Attribute("Id"));
            Assert.Equal("CK1", (string)folder.Attribute("ChangeKey"));
            Assert.Equal("Exchange2010_SP2", (string)request.Descendants(t + "RequestServerVersion").Single().Attribute("Version"));
            Assert.Equal(data, item.Element(t + "MimeContent").Value);
            Assert.Equal("IPM.Note", item.Element(t + "ItemClass").Value);
            Assert.Equal("Red & Blue", item.Element(t + "Categories").Element(t + "String").Value);
            Assert.Equal("High", item.Element(t + "Importance").Value);
            // The Read flag is written as an extended property with value 1, found here as the
            // Message's first ExtendedProperty element.
            Assert.Equal("1", item.Element(t + "ExtendedProperty").Element(t + "Value").Value);
        }

        [Fact]
        public void An_open_follow_up_task_is_uploaded_still_flagged()
        {
            var service = DispatchProxy.Create<IAuthenticatedService, Answering>();
            ((Answering)(object)service).Answers = new();
            var task = new InternalMailMessage
            {
                Id = "task-1", IsTask = true, MailFlagStatus = MailFlagStatus.FollowUp,
                Rfc822Message = Encoding.ASCII.GetBytes("Subject: call back\r\n\r\nbody")
            };
            // The type is looked up with throwOnError set to true, so if the name no longer
            // resolves the test fails with a TypeLoadException rather than a null reference.
            var mapper = typeof(MailMessage).Assembly.GetType("ExchangeItemMapper", true)!.GetMethod("CreateExchangeWsMailMessage")!;

            // The arguments follow the method's parameter order: service, configuration, target
            // folder, user, then the internal item.
            var message = (MailMessage)mapper.Invoke(null, new object[]
            {
                service, new Configuration(false), new Independentsoft.Exchange.FolderId("AAMkTasks", "CK1"), new UserConfiguration { ImportName = "alice" }, task
            });

            // An internal FollowUp status is expected as Marked on the Exchange message, so the
            // task stays flagged after upload.
            Assert.Equal(MailMessageFlagStatus.Marked, message.FlagStatus);
        }

        [Fact]
        public void An_exchange_task_whose_attachments_cannot_be_fetched_fails_instead_of_going_without_them()
        {
            // Only GetAttachments is scripted, and it throws the mailbox-store-unavailable code,
            // which ExchangeService does not retry.
            var service = DispatchProxy.Create<IAuthenticatedService, Answering>();
            ((Answering)(object)service).Answers = new()
            {
                ["GetAttachments"] = _ => throw new Independentsoft.Exchange.ServiceRequestException("The mailbox store is unavailable.", ExchangeService.ErrorMailboxStoreUnavailable),
            };
            var exchange = new ExchangeService(new ExchangeServiceConfiguration { Service = service, MaxWait = 0, UserEmail = "alice@example.com" }, null);
            var task = new Independentsoft.Exchange.Task { Subject = "Report" };
            task.Attachments.Add(new Independentsoft.Exchange.AttachmentInfo { Id = "task-1:1", Name = "figures.xlsx" });
            // A fresh temporary root and a random ApplicationName keep this test's storage folders
            // apart from other runs. CreateRequiredFolders lays out the folder structure under
            // that root before the conversion runs.
            var root = System.IO.Directory.CreateTempSubdirectory("exchange-task").FullName;
            var configuration = new Configuration(false)
            {
                ApplicationName = Guid.NewGuid().ToString(), StorageLocation = MelveVia.Migrate.Common.StorageLocation.OtherFolder, StorageLocationFolder = root,
                MigrationPlatformImport = MigrationPlatformImport.ExchangeOffice365,
            };
            FolderStructure.CreateRequiredFolders(configuration, false);
            var convert = typeof(MailMessage).Assembly.GetType("TaskConverter", true)!.GetMethod("ConvertTaskToInternalTask")!;

            // MethodInfo.Invoke wraps any exception in TargetInvocationException, so the service
            // error is checked on InnerException. This proves the error reached the caller rather
            // than the task being converted without its attachment.
            var error = Assert.Throws<TargetInvocationException>(() => convert.Invoke(null, new object[] { configuration, task, exchange, null, "alice", string.Empty }));

            Assert.Contains(ExchangeService.ErrorMailboxStoreUnavailable, error.InnerException!.Message);
            System.IO.Directory.Delete(root, true);
        }

        [Fact]
        public void A_calendar_share_holding_both_free_busy_rights_keeps_subject_and_location()
        {
            // MapReadAccessFromRights is private and static, hence the NonPublic and Static flags.
            // Read wraps a mask in a SharedUser and casts the boxed result.
            var map = typeof(MailMessage).Assembly.GetType("CalendarImporter", true)!.GetMethod("MapReadAccessFromRights", BindingFlags.NonPublic | BindingFlags.Static)!;
            CalendarPermissionReadAccess Read(int mask) => (CalendarPermissionReadAccess)map.Invoke(null, new object[] { new SharedUser { SecurityMask = mask } });

            // Free/busy alone gives TimeOnly, and adding the detail right raises it to time,
            // subject and location. The read right gives full details even when the detail right
            // is also set.
            Assert.Equal(CalendarPermissionReadAccess.TimeAndSubjectAndLocation, Read(InternalCalendar.RIGHTS_FREE_BUSY | InternalCalendar.RIGHTS_FREE_BUSY_DETAIL));
            Assert.Equal(CalendarPermissionReadAccess.TimeOnly, Read(InternalCalendar.RIGHTS_FREE_BUSY));
            Assert.Equal(CalendarPermissionReadAccess.FullDetails, Read(InternalCalendar.RIGHTS_READ | InternalCalendar.RIGHTS_FREE_BUSY_DETAIL));
        }
    }
}
