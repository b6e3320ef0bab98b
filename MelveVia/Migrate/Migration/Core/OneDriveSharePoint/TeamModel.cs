/*
 * Groups a team's visibility and text with its channel list and four settings objects;
 * InternalO365Group holds one as Team. No member is initialized, so each starts null.
 */
namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    public class TeamModel
    {
        public TeamModel() { }

        public string Visibility { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public List<ChannelModel> Channels { get; set; }
        public MemberSettingsModel MemberSettings { get; set; }
        public GuestSettingsModel GuestSettings { get; set; }
        public FunSettingsModel FunSettings { get; set; }
        public MessagingSettingsModel MessagingSettings { get; set; }
    }
}
