/*
 * Carries the mutable state for handling one channel's messages: the SharePoint Online and
 * OneDrive importer services, the group id, channel details and chat ids, along with flags for a
 * private channel, the last channel to process and a completed export. All members are plain
 * settable properties with no checks.
 */
namespace MelveVia.Migrate.Migration.Microsoft.Models.Args;

using System;
using System.Collections.Generic;
using Interfaces;

public class MicrosoftTeamChannelMessageArgs
{
    public MicrosoftTeamChannelMessageArgs()
    {
    }

    private ISharePointOnlineService _sharePointOnlineService;
    private IOneDriveImporter _oneDriveImporter;
    /// <summary>
    /// Guid.Empty until a caller assigns the group.
    /// </summary>
    private Guid _groupId;
    private Dictionary<string, object> _channelDetails;
    /// <summary>
    /// Starts as an empty list, so callers can add chat ids without creating one.
    /// </summary>
    private List<string> _chatIds = new();
    /// <summary>
    /// Defaults to true, so a channel counts as private until a caller sets it to false.
    /// </summary>
    private bool _isPrivateChannel = true;
    /// <summary>
    /// Starts as an empty string rather than null.
    /// </summary>
    private string _channelUrl = string.Empty;
    private bool _isLastChannelToProcess;
    private bool _isChannelExportComplete;

    public ISharePointOnlineService SharePointOnlineService { get => _sharePointOnlineService; set => _sharePointOnlineService = value; }
    public IOneDriveImporter OneDriveImporter { get => _oneDriveImporter; set => _oneDriveImporter = value; }
    public Guid GroupId { get => _groupId; set => _groupId = value; }
    public Dictionary<string, object> ChannelDetails { get => _channelDetails; set => _channelDetails = value; }
    public List<string> ChatIds { get => _chatIds; set => _chatIds = value; }
    public bool IsPrivateChannel { get => _isPrivateChannel; set => _isPrivateChannel = value; }
    public string ChannelUrl { get => _channelUrl; set => _channelUrl = value; }
    public bool IsLastChannelToProcess { get => _isLastChannelToProcess; set => _isLastChannelToProcess = value; }
    public bool IsChannelExportComplete { get => _isChannelExportComplete; set => _isChannelExportComplete = value; }
}
