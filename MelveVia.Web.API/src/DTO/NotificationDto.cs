using ObbeNo.Common.Notification;

namespace MelveVia.Web.API.DTO
{
    using ObbeNo.Common.Notification;
    using System;

    /// <summary>
    /// Notification DTO.
    /// </summary>
    public class NotificationDto
    {
        /// <summary>
        /// Fields carry no logic; an empty instance has Id 0, all Guid ids null and all strings
        /// empty.
        /// </summary>
        private long id;
        /// <summary>
        /// Nullable so a notification can carry no owning user; consumers must handle null.
        /// </summary>
        private Guid? userId;
        private NotificationType type;
        /// <summary>
        /// Nullable, like ProjectId, so a notification need not tie to a configuration or a
        /// project.
        /// </summary>
        private Guid? configurationId;
        private Guid? projectId;
        /// <summary>
        /// Type and MetaType have no string converter here, so under default System.Text.Json
        /// settings they serialize as numbers, and reordering those enum members changes the JSON.
        /// </summary>
        private MetaType metaType;
        private bool isPinned;
        private bool isDismissible;
        private string user = string.Empty;

        /// <summary>
        /// The date is carried as preformatted text, not a DateTime, so this type does no parsing
        /// or time-zone conversion.
        /// </summary>
        private string date = string.Empty;

        private string title = string.Empty;

        private string message = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="NotificationDto"/> class.
        /// </summary>
        public NotificationDto()
        {
        }

        /// <summary>
        /// Gets or sets id.
        /// </summary>
        public long Id
        {
            get => id;
            set => id = value;
        }

        /// <summary>
        /// Gets or sets user id.
        /// </summary>
        public Guid? UserId
        {
            get => userId;
            set => userId = value;
        }

        /// <summary>
        /// Gets or sets user.
        /// </summary>
        public string User
        {
            get => user;
            set => user = value;
        }

        /// <summary>
        /// Gets or sets date.
        /// </summary>
        public string Date
        {
            get => date;
            set => date = value;
        }

        /// <summary>
        /// Gets or sets title.
        /// </summary>
        public string Title
        {
            get => title;
            set => title = value;
        }

        /// <summary>
        /// Gets or sets type.
        /// </summary>
        public NotificationType Type
        {
            get => type;
            set => type = value;
        }

        /// <summary>
        /// Gets or sets message.
        /// </summary>
        public string Message
        {
            get => message;
            set => message = value;
        }

        /// <summary>
        /// Gets or sets configuration id.
        /// </summary>
        public Guid? ConfigurationId
        {
            get => configurationId;
            set => configurationId = value;
        }

        /// <summary>
        /// Gets or sets project id.
        /// </summary>
        public Guid? ProjectId
        {
            get => projectId;
            set => projectId = value;
        }

        /// <summary>
        /// Gets or sets meta type.
        /// </summary>
        public MetaType MetaType
        {
            get => metaType;
            set => metaType = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether is pinned.
        /// </summary>
        public bool IsPinned
        {
            get => isPinned;
            set => isPinned = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether is dismissible.
        /// </summary>
        public bool IsDismissible
        {
            get => isDismissible;
            set => isDismissible = value;
        }
    }
}
