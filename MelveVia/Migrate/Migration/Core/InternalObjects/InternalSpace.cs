namespace MelveVia.Migrate.Migration.Core.InternalObjects
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a Spaces in Google Chat.
    /// </summary>
    public class InternalSpace : InternalBase
    {
        /// <summary>
        /// Every field without an initializer stays null or at its default until set; DateTime
        /// fields start at DateTime.MinValue.
        /// </summary>
        private string _id;

        private string _sourceId;

        private string _name;

        private string _threadedState;

        private string _description;

        private string _guidelines;

        private string _historyState;

        /// <summary>
        /// Starts at the enum's default value until set.
        /// </summary>
        private SpaceType _spaceType;

        private DateTime _messageQueryDateTime;

        private DateTime _chatStartDate;

        private DateTime _latestMessageDate;

        /// <summary>
        /// Members, Messages and SpaceMessages start empty, so they can be added to without a null
        /// check.
        /// </summary>
        private List<InternalSpaceMember> _members = new List<InternalSpaceMember>();

        private List<string> _messages = new List<string>();

        /// <summary>
        /// Null means the source gave no value, which is kept apart from an explicit false.
        /// </summary>
        private bool? _externalUserAllowed;

        private List<InternalSpaceMessage> _spaceMessages = new List<InternalSpaceMessage>();

        /// <summary>
        /// Access and permission settings stay null until set, so readers must check for null
        /// before walking them.
        /// </summary>
        private InternalAccessSettings _accessSettings;

        private string _predefinedPermissionSettings;

        private InternalPermissionSettings _permissionSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalSpace"/> class.
        /// </summary>
        public InternalSpace()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalSpace"/> class.
        /// </summary>
        /// <param name="configuration">Configuration</param>
        /// <param name="userId">userId</param>
        public InternalSpace(Configuration configuration, string userId)
            : base(configuration, userId)
        {
        }

        /// <inheritdoc/>
        [Common.PrimaryKeyAttribute(true, false, false)]
        public override string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Gets or sets the _sourceId of a space.
        /// </summary>
        public string SourceId
        {
            get { return _sourceId; }
            set { _sourceId = value; }
        }

        /// <summary>
        /// Gets or sets the name of a space.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Gets or sets the threaded state of a space.
        /// </summary>
        public string ThreadedState
        {
            get { return _threadedState; }
            set { _threadedState = value; }
        }

        /// <summary>
        /// Gets or sets the description of a space.
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>
        /// Gets or sets the guidelines of a space.
        /// </summary>
        public string Guidelines
        {
            get { return _guidelines; }
            set { _guidelines = value; }
        }

        /// <summary>
        /// Gets or sets the history state of a space.
        /// </summary>
        public string HistoryState
        {
            get { return _historyState; }
            set { _historyState = value; }
        }

        /// <summary>
        /// Gets or sets the space type of a space.
        /// </summary>
        public SpaceType SpaceType
        {
            get { return _spaceType; }
            set { _spaceType = value; }
        }

        /// <summary>
        /// Gets or sets the message query date time when the messages are retrieved.
        /// </summary>
        public DateTime MessageQueryDateTime
        {
            get { return _messageQueryDateTime; }
            set { _messageQueryDateTime = value; }
        }

        /// <summary>
        /// Gets or sets the date when the first message of the space occurred.
        /// </summary>
        public DateTime ChatStartDate
        {
            get { return _chatStartDate; }
            set { _chatStartDate = value; }
        }

        /// <summary>
        /// Gets or sets the date of the latest message in the space.
        /// </summary>
        public DateTime LatestMessageDate
        {
            get { return _latestMessageDate; }
            set { _latestMessageDate = value; }
        }

        /// <summary>
        /// Gets or sets the Members of the space.
        /// </summary>
        public List<InternalSpaceMember> Members
        {
            get { return _members; }
            set { _members = value; }
        }

        /// <summary>
        /// Gets or sets the Message content.
        /// </summary>
        public List<string> Messages
        {
            get { return _messages; }
            set { _messages = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether external users are allowed to join.
        /// </summary>
        public bool? ExternalUserAllowed
        {
            get { return _externalUserAllowed; }
            set { _externalUserAllowed = value; }
        }

        /// <summary>
        /// Gets or sets the internal message collection.
        /// </summary>
        [Common.NotPersistableAttribute]
        public List<InternalSpaceMessage> SpaceMessages
        {
            get { return _spaceMessages; }
            set { _spaceMessages = value; }
        }

        /// <summary>
        /// Gets or sets the Google space access settings.
        /// </summary>
        public InternalAccessSettings AccessSettings
        {
            get { return _accessSettings; }
            set { _accessSettings = value; }
        }

        /// <summary>
        /// Gets or sets the predefined permission settings of the Google space.
        /// </summary>
        public string PredefinedPermissionSettings
        {
            get { return _predefinedPermissionSettings; }
            set { _predefinedPermissionSettings = value; }
        }

        /// <summary>
        /// Gets or sets the permission settings of the Google space.
        /// </summary>
        public InternalPermissionSettings PermissionSettings
        {
            get { return _permissionSettings; }
            set { _permissionSettings = value; }
        }

        /// <summary>
        /// Represents an internal access setting.
        /// </summary>
        public class InternalAccessSetting
        {
            /// <summary>
            /// Both values are kept as raw strings, so unknown values pass through unchanged.
            /// </summary>
            private string _audience;

            private string _accessState;

            /// <summary>
            /// Initializes a new instance of the <see cref="InternalAccessSetting"/> class.
            /// Required for Deserialization.
            /// </summary>
            public InternalAccessSetting()
            {
            }

            /// <summary>
            /// Gets or sets the name of the audience that can access the Google Chat Space.
            /// (e.g., domain-specific, public, internal).
            /// </summary>
            public string Audience
            {
                get { return _audience; }
                set { _audience = value; }
            }

            /// <summary>
            /// Gets or sets the access state of the Google Chat Space.
            /// Indicates whether the chat is discoverable, restricted, or public.
            /// </summary>
            /// <example>
            /// Possible values: "DISCOVERABLE", "PUBLIC", "RESTRICTED".
            /// </example>
            public string AccessState
            {
                get { return _accessState; }
                set { _accessState = value; }
            }
        }

        /// <summary>
        /// Represents the access settings for the Google chat Internal Space.
        /// </summary>
        public class InternalAccessSettings
        {
            /// <summary>
            /// Wraps a single setting, so the stored data keeps the source's nested shape.
            /// </summary>
            private InternalAccessSetting _access;

            /// <summary>
            /// Initializes a new instance of the <see cref="InternalAccessSettings"/> class.
            /// Required for Deserialization.
            /// </summary>
            public InternalAccessSettings()
            {
            }

            /// <summary>
            /// Gets or sets the access setting for the Google chat Internal Space.
            /// </summary>
            public InternalAccessSetting Access
            {
                get { return _access; }
                set { _access = value; }
            }
        }

        /// <summary>
        /// Represents the permission of the Google Chat Space.
        /// </summary>
        public class InternalPermissionSetting
        {
            /// <summary>
            /// Null means the source gave no value for that role, which is kept apart from false.
            /// </summary>
            private bool? _managersAllowed;

            private bool? _membersAllowed;

            /// <summary>
            /// Initializes a new instance of the <see cref="InternalPermissionSetting"/> class.
            /// Required for Deserialization.
            /// </summary>
            public InternalPermissionSetting()
            {
            }

            /// <summary>
            /// Gets or sets a value indicating whether managers are allowed.
            /// </summary>
            public bool? ManagersAllowed
            {
                get { return _managersAllowed; }
                set { _managersAllowed = value; }
            }

            /// <summary>
            /// Gets or sets a value indicating whether members are allowed.
            /// </summary>
            public bool? MembersAllowed
            {
                get { return _membersAllowed; }
                set { _membersAllowed = value; }
            }
        }

        /// <summary>
        /// Represents the overall permission settings of the Google Chat Space.
        /// </summary>
        public class InternalPermissionSettings
        {
            /// <summary>
            /// Each permission stays null when the source does not carry it.
            /// </summary>
            private InternalPermissionSetting _manageApps;

            private InternalPermissionSetting _manageMembersAndGroups;

            private InternalPermissionSetting _manageWebhooks;

            private InternalPermissionSetting _modifySpaceDetails;

            private InternalPermissionSetting _replyMessages;

            private InternalPermissionSetting _toggleHistory;

            private InternalPermissionSetting _useAtMentionAll;

            private InternalPermissionSetting _postMessages;

            /// <summary>
            /// Initializes a new instance of the <see cref="InternalPermissionSettings"/> class.
            /// Required for Deserialization.
            /// </summary>
            public InternalPermissionSettings()
            {
            }

            /// <summary>
            /// Gets or sets the permission to manage the Apps within the Google Chat Space.
            /// </summary>
            public InternalPermissionSetting ManageApps
            {
                get { return _manageApps; }
                set { _manageApps = value; }
            }

            /// <summary>
            /// Gets or sets the permission to manage members and groups.
            /// </summary>
            public InternalPermissionSetting ManageMembersAndGroups
            {
                get { return _manageMembersAndGroups; }
                set { _manageMembersAndGroups = value; }
            }

            /// <summary>
            /// Gets or sets the permission to manage webhooks within the Google Chat Space.
            /// </summary>
            public InternalPermissionSetting ManageWebhooks
            {
                get { return _manageWebhooks; }
                set { _manageWebhooks = value; }
            }

            /// <summary>
            /// Gets or sets the permission to modify space details of the Google Chat Space.
            /// </summary>
            public InternalPermissionSetting ModifySpaceDetails
            {
                get { return _modifySpaceDetails; }
                set { _modifySpaceDetails = value; }
            }

            /// <summary>
            /// Gets or sets the permission to reply to messages within the Google Chat Space.
            /// </summary>
            public InternalPermissionSetting ReplyMessages
            {
                get { return _replyMessages; }
                set { _replyMessages = value; }
            }

            /// <summary>
            /// Gets or sets the permission of managers and members to toggle history in the Google Chat Space.
            /// </summary>
            public InternalPermissionSetting ToggleHistory
            {
                get { return _toggleHistory; }
                set { _toggleHistory = value; }
            }

            /// <summary>
            /// Gets or sets the permission to use @all to mention all members
            /// in the Google Chat Space.
            /// </summary>
            public InternalPermissionSetting UseAtMentionAll
            {
                get { return _useAtMentionAll; }
                set { _useAtMentionAll = value; }
            }

            /// <summary>
            /// Gets or sets the permission to post messages in the Google Chat Space.
            /// </summary>
            public InternalPermissionSetting PostMessages
            {
                get { return _postMessages; }
                set { _postMessages = value; }
            }
        }
    }
}
