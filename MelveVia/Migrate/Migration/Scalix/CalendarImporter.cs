/*
 * Creates and saves one calendar record for a user's mailbox folder. The constructor stores the
 * configuration, mailbox and user id. SaveCalendar first checks the global stop flag, then builds
 * an InternalCalendar, picks its id and name from the folder kind, and saves it.
 */
#pragma warning disable
#nullable enable

using System;

namespace MelveVia.Migrate.Migration.Scalix;

internal sealed class CalendarImporter
{
    private MailboxInfo mailbox;
    private string userId;
    private MelveVia.Migrate.Migration.Core.Configuration configuration;

    public CalendarImporter(MelveVia.Migrate.Migration.Core.Configuration configuration, MailboxInfo mailbox, string userId)
    {
        this.configuration = configuration;
        this.mailbox = mailbox;
        this.userId = userId;
    }

    private static NLog.Logger logger = NLog.LogManager.GetLogger(StringTable.GetString(1591308599));
    public void SaveCalendar()
    {
        // When the controller's Stop flag is set, the method throws before any calendar is built
        // or saved.
        if (MelveVia.Migrate.Migration.Core.Controller.Stop)
        {
            throw new Exception(StringTable.GetString(1591308584));
        }
        MelveVia.Migrate.Migration.Core.InternalCalendar calendar = new MelveVia.Migrate.Migration.Core.InternalCalendar(this.configuration, this.userId);
        calendar.UserId = this.userId;
        // The main calendar's id joins the user id, a separator string and the import domain. Any
        // other folder uses its source id as both id and name.
        if (this.mailbox.GetFolderType() == CalendarKind.CalendarMain)
        {
            calendar.Id = this.userId + StringTable.GetString(1591308547) + this.configuration.ImportDomain;
            calendar.Name = MelveVia.Migrate.Migration.Core.InternalCalendar.MAIN_CALENDAR;
        }
        else
        {
            calendar.Id = this.mailbox.GetSourceId();
            calendar.Name = this.mailbox.GetSourceId();
        }
        calendar.Save();
    }
}
#pragma warning restore
