/*
 * Converts Microsoft Graph TeamsTab objects into InternalTeamChannelTab records on export, and
 * builds TeamsTab payloads from those records on import. Export copies the tab's id, name, app id
 * and configuration URLs. Import rewrites the content URL to the migrated document's destination
 * location, found through InternalDocumentRecord lookups keyed by the optional user id. It then
 * binds the tab to the target tenant's app id from ConvertAppId. BuildTeamsTabUpdate produces a
 * minimal patch for a tab that already exists on the destination.
 */
using System.Collections.Generic;
using System.Web;
using MelveVia.Grpc.Common;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.SharePoint.O365Group.Interfaces;
using Microsoft.Graph.Models;
using Newtonsoft.Json.Linq;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group;

public class TeamChannelTabBuilder : ITeamChannelTabBuilder
{
    private readonly Configuration _configuration;
    /// <summary>
    /// Stays null when the one-argument constructor is used; it is passed to every
    /// InternalTeamChannelTab and document lookup this builder makes.
    /// </summary>
    private readonly string? _userId;

    public TeamChannelTabBuilder(Configuration config)
    {
        ThrowIf.Argument.IsNull(config, nameof(config));
        _configuration = config;
    }


    public TeamChannelTabBuilder(Configuration config, string userId)
    {
        ThrowIf.Argument.IsNull(config, nameof(config));
        ThrowIf.Argument.IsEmpty(userId, nameof(userId));
        _configuration = config;
        _userId = userId;
    }

    public InternalTeamChannelTab BuildInternalTeamChannelTab(TeamsTab tab, string channelName)
    {
        ThrowIf.Argument.IsNull(tab, nameof(tab));
        ThrowIf.Argument.IsEmpty(channelName, nameof(channelName));

        // Null configuration strings become empty strings, so the stored record holds empty rather
        // than null URLs.
        var internalTab = new InternalTeamChannelTab(_configuration, _userId)
        {
            Id = tab.Id,
            DisplayName = tab.DisplayName,
            TabConfiguration = new TabConfiguration
            {
                EntityId = tab.Configuration.EntityId ?? string.Empty,
                ContentUrl = tab.Configuration.ContentUrl ?? string.Empty,
                WebsiteUrl = tab.Configuration.WebsiteUrl ?? string.Empty,
                RemoveUrl = tab.Configuration.RemoveUrl ?? string.Empty
            },
            TeamsAppId = tab.TeamsApp.Id,
            ChannelName = channelName
        };

        return internalTab;
    }

    public TeamsTab BuildTeamsTabUpdate(InternalTeamChannelTab srcTab, InternalTeamChannelTab destTab)
    {
        ThrowIf.Argument.IsNull(srcTab, nameof(srcTab));
        ThrowIf.Argument.IsNull(destTab, nameof(destTab));

        var teamsTab = new TeamsTab
        {
            Id = destTab.Id
        };

        // Only a changed display name is sent, so the payload carries just the id plus the
        // differing field; the comparison is ordinal and case-sensitive, so "Notes" versus "notes"
        // counts as a change.
        if (!string.Equals(srcTab.DisplayName, destTab.DisplayName))
        {
            teamsTab.DisplayName = srcTab.DisplayName;
        }

        return teamsTab;
    }

    public TeamsTab? BuildTeamsTab(InternalTeamChannelTab sourceTab)
    {
        ThrowIf.Argument.IsNull(sourceTab, nameof(sourceTab));
        var contentUrl = string.Empty;

        // Files, OneNote and Whiteboard tabs embed the document's location as JSON after "&topic="
        // in the URL-decoded content URL; only the part after the first such marker is parsed.
        if (IsConvertableApp(sourceTab.TeamsAppId))
        {
            // need to decode the JSON Url 
            var topicParts = HttpUtility.UrlDecode(sourceTab.TabConfiguration.ContentUrl).Split("&topic=", StringSplitOptions.RemoveEmptyEntries);
            if (topicParts.Length < 2)
            {
                return null;
            }
            dynamic jObject = JObject.Parse(topicParts[1]);
            // The JSON is expected to carry FileId, DriveId and Id.
            string fileJson = jObject.FileId;

            fileJson = HttpUtility.UrlDecode(fileJson);

            var name = "https://graph.microsoft.com/v1.0/drives/{0}/items/{1}";

            var folder = string.Format(name, (object)jObject.DriveId, (object)jObject.Id);

            // Both the decoded file id and its encoded form are offered, so a record stored under
            // either spelling is found.
            var reservePath = new List<string>
            {
                fileJson,
                TeamsUrlResolver.EncodeReferenceUrl(fileJson)
            };

            var record = InternalDocumentRecord.TryFindExistingMigratedDocumentByNameAndBaseOriginalLocation(_configuration, _userId, folder, reservePath);

            if (record is not null) contentUrl = record.DestinationLocation;

            if (!string.IsNullOrEmpty(contentUrl))
            {
                if (string.Equals(sourceTab.TeamsAppId, TeamsTabAppIdConstants.FilesTab, StringComparison.OrdinalIgnoreCase))
                {
                    // sharepoint file is true content url
                    var query = contentUrl.IndexOf("?");
                    if (query != -1)
                    {
                        contentUrl = contentUrl[..query];
                    }
                }
            }
        }
        else if (string.Equals(sourceTab.TeamsAppId, TeamsTabAppIdConstants.WordTab, StringComparison.OrdinalIgnoreCase)) // word online
        {
            var reservePath = new List<string>
            {
                sourceTab.TabConfiguration.ContentUrl,
                TeamsUrlResolver.EncodeReferenceUrl(sourceTab.TabConfiguration.ContentUrl),
            };
            // need to determine if we have the uploaded document and its new location
            var urlParts = sourceTab.TabConfiguration.ContentUrl.Split('/');
            // The last path segment is the file name: ".../Shared Documents/Plan.docx" gives
            // "Plan.docx".
            var name = urlParts[^1];

            var record = InternalDocumentRecord.TryFindExistingMigratedDocumentByNameAndBaseOriginalLocation(_configuration, _userId, name, reservePath);

            if (record is not null) contentUrl = record.DestinationLocation;
        }
        else if (string.Equals(sourceTab.TeamsAppId, TeamsTabAppIdConstants.WebsiteTab, StringComparison.OrdinalIgnoreCase))
        {
            // Website tabs keep their URL unchanged, as there is no migrated document to resolve.
            contentUrl = sourceTab.TabConfiguration.ContentUrl;
        }


        // Any other app, a missing topic or an unmatched document leaves the URL empty, and the
        // caller gets null rather than a tab without content.
        if (string.IsNullOrEmpty(contentUrl))
        {
            return null;
        }

        var realTabAppId = ConvertAppId(sourceTab.TeamsAppId);

        // The app is attached through an OData bind to the tenant app catalog rather than through
        // a TeamsApp object.
        var teamsTab = new TeamsTab
        {
            Configuration = new TeamsTabConfiguration
            {
                ContentUrl = contentUrl,
                OdataType = "microsoft.graph.teamsTabConfiguration"
            },
            DisplayName = sourceTab.DisplayName,
            AdditionalData = new Dictionary<string, object> { { "teamsApp@odata.bind", $"https://graph.microsoft.com/v1.0/appCatalogs/teamsApps/{realTabAppId}" } }
        };

        return teamsTab;
    }

    /// <summary>
    /// Checks if the TeamsAppId is a convertable app
    /// </summary>
    /// <param name="teamsAppId"></param>
    /// <returns></returns>
    private bool IsConvertableApp(string teamsAppId)
    {
        // Word and Website tabs are handled by their own branches in BuildTeamsTab, not here.
        return teamsAppId == TeamsTabAppIdConstants.FilesTab ||
               teamsAppId == TeamsTabAppIdConstants.OneNoteTab ||
               teamsAppId == TeamsTabAppIdConstants.WhiteboardTab;
    }

    /// <summary>
    /// For the appropriate app returns the Id that the app has on the target tenant. The short Ids shown in the constants here are not a 1:1 map
    /// There are separate Ids on the target that represent these tabs
    /// </summary>
    /// <param name="shortAppId"></param>
    /// <returns></returns>
    private string ConvertAppId(string shortAppId)
    {
        // Ids outside the three mapped apps, such as the Word and Website tabs, are returned
        // unchanged.
        var result = shortAppId;
        switch (shortAppId)
        {
            case TeamsTabAppIdConstants.FilesTab:
                result = TeamsTabAppIdConstants.FilesTabApplicationId;
                break;
            case TeamsTabAppIdConstants.OneNoteTab:
                result = TeamsTabAppIdConstants.OneNoteTabApplicationId;
                break;
            case TeamsTabAppIdConstants.WhiteboardTab:
                result = TeamsTabAppIdConstants.WhiteboardTabApplicationId;
                break;
        }
        return result;
    }
}
