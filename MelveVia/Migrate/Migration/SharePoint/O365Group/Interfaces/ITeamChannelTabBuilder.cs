/*
 * Converts between Graph TeamsTab objects and InternalTeamChannelTab records, and builds an update
 * TeamsTab from a source and destination tab pair.
 */
using System.Linq.Expressions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;

public interface ITeamChannelTabBuilder
{
    InternalTeamChannelTab BuildInternalTeamChannelTab(TeamsTab tab, string channelName);

    TeamsTab BuildTeamsTabUpdate(InternalTeamChannelTab srcTab, InternalTeamChannelTab destTab);

    TeamsTab BuildTeamsTab(InternalTeamChannelTab tab);
}
