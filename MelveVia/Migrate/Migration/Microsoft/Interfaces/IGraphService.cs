/*
 * Single entry point to the Graph API wrappers, with fourteen getter-only properties, one per area
 * such as users, teams, mail, calendars and events, so callers reach every service through one
 * object.
 */
using MelveVia.Migrate.Migration.Microsoft.Service;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;

public interface IGraphService
{
    IUsersService Users { get; }
    ITeamsService Teams { get; }
    IGroupsService Groups { get; }
    IChatsService Chats { get; }
    ISitesService Sites { get; }
    IPlannersService Planners { get; }
    IDrivesService Drives { get; }
    ISharesService Shares { get; }

    IPlacesService Places { get; }

    IEmailService Email { get; }

    IMailFolderService MailFolders { get; }

    IOutlookService Outlook { get; }

    ICalendarService Calendar { get; }

    IEventsService Events { get; }
}
