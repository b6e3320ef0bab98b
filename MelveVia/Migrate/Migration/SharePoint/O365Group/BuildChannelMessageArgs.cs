/*
 * Carries the inputs for turning one channel message into a mail; Message is the channel message
 * type named through the alias, not a mail.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using Message = MelveVia.Migrate.Migration.Core.InternalObjects.ChannelMessage.Message;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group;

/// <summary>
/// What <see cref="Interfaces.ITeamMessageBuilder.BuildInternalMailFromChannelMessage"/> needs to turn one
/// channel message into a mail.
/// </summary>
public class BuildChannelMessageArgs
{
    /// <summary>
    /// No property has an initializer, so these lists stay null until the caller sets them.
    /// </summary>
    public List<string> ToEmailAddress { get; set; }
    public string FromEmailAddress { get; set; }
    public string Subject { get; set; }
    public string ChannelName { get; set; }
    public Message Message { get; set; }
    public string ImportUserId { get; set; }
    public List<string> References { get; set; }
    public Configuration Configuration { get; set; }
    public UserConfiguration UserConfiguration { get; set; }
    public IDictionary<string, UserGroupDetailed> AllUsers { get; set; }
}
