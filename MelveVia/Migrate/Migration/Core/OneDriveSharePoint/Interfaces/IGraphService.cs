/*
 * Bundles the Graph sub-services behind one object, so callers reach users, teams, groups, chats,
 * sites, planners, drives and places through a single dependency.
 */
namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces
{
    public interface IGraphService
    {
        IUsersService Users { get; }
        ITeamsService Teams { get; }

        IGroupsService Groups { get; }

        IChatsService Chats { get; }
        ISitesService Sites { get; }

        IPlannersService Planners { get; }

        IDrivesService Drives { get; }

        IPlacesService Places { get; }
    }
}
