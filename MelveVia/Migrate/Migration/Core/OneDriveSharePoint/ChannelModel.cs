/*
 * Plain data holder for one channel: identity, display text, membership type, its member list and
 * creation time; the nullable fields stay null when no value is set.
 */
namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint;

public class ChannelModel
{
    public ChannelModel()
    {
    }

    public string OdataType { get; set; }

    public string Id { get; set; }

    public string DisplayName { get; set; }

    public string Description { get; set; }

    public bool? IsFavoriteByDefault { get; set; }

    public string Email { get; set; }

    public string WebUrl { get; set; }

    public string MembershipType { get; set; }

    public List<ChannelMemberModel> ChannelMembers { get; set; }

    public DateTimeOffset? CreatedDateTime { get; set; }

    /// <summary>
    /// Not nullable, so it reads false unless a caller sets it.
    /// </summary>
    public bool IsPrimary { get; set; }
}
