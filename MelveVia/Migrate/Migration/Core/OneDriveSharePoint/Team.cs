/*
 * Models a team's display name, description, visibility, channels, and its member, guest, fun and
 * messaging settings as a plain mutable object.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    public class Team
    {
        /// <summary>
        /// No field has an initialiser, so Channels and each settings object stay null until
        /// assigned; callers must check before reading their members.
        /// </summary>
        private List<Channel> _channels;
        private string _description;
        private string _displayName;
        private FunSettings _funSettings;
        private GuestSettings _guestSettings;
        private MemberSettings _memberSettings;
        private MessagingSettings _messagingSettings;
        /// <summary>
        /// Visibility is free text rather than an enum, so any string is accepted.
        /// </summary>
        private string _visibility;
        public string Visibility { get => _visibility; set => _visibility = value; }
        public string DisplayName { get => _displayName; set => _displayName = value; }
        public string Description { get => _description; set => _description = value; }
        public List<Channel> Channels { get => _channels; set => _channels = value; }
        public MemberSettings MemberSettings { get => _memberSettings; set => _memberSettings = value; }
        public GuestSettings GuestSettings { get => _guestSettings; set => _guestSettings = value; }
        public FunSettings FunSettings { get => _funSettings; set => _funSettings = value; }
        public MessagingSettings MessagingSettings { get => _messagingSettings; set => _messagingSettings = value; }
    }
}
