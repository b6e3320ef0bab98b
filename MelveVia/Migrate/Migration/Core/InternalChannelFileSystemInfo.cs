/*
 * Record with a display name, source and destination web URLs, a description, two flags and an
 * optional creation time. Strings start empty and the flags start false.
 */
using System;

using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    public class InternalChannelFileSystemInfo : InternalBase
    {
        #region Fields

        private bool _isSharedOrPrivate;
        private DateTimeOffset? _createdDateTime;
        private bool _isPrimary;
        private string _displayName = string.Empty;
        private string _sourceWebUrl = string.Empty;
        private string _destinationWebUrl = string.Empty;
        private string _description = string.Empty;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// The name argument is passed as the base userId, so it becomes UserId and, when non-null,
        /// triggers creation of the accessor.
        /// </summary>
        public InternalChannelFileSystemInfo(Configuration configuration, string name) : base(configuration, name)
        {
        }
        /// <summary>
        /// Leaves configuration, UserId and Id null, so SetConfiguration must come before any
        /// persistence call builds the accessor.
        /// </summary>
        public InternalChannelFileSystemInfo() { }

        #endregion Constructors

        #region Members

        public string DisplayName { get => _displayName; set => _displayName = value; }
        public string SourceWebUrl { get => _sourceWebUrl; set => _sourceWebUrl = value; }
        public string DestinationWebUrl { get => _destinationWebUrl; set => _destinationWebUrl = value; }
        public string Description { get => _description; set => _description = value; }        

        public bool IsSharedOrPrivate
        {
            get => _isSharedOrPrivate;
            set => _isSharedOrPrivate = value;
        }

        /// <summary>
        /// Nullable, so it stays null until a creation time is assigned.
        /// </summary>
        public DateTimeOffset? CreatedDateTime
        {
            get => _createdDateTime;
            set => _createdDateTime = value;
        }

        public bool IsPrimary
        {
            get => _isPrimary;
            set => _isPrimary = value;
        }

        #endregion Members
    }
}
