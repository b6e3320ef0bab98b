using System.Collections.Generic;
using System.Text.Json;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    /// <summary>
    /// Configuration for creating a TeamChannel member for adding and matching members who can access shared channels.
    /// </summary>
    public class ChannelMemberModel
    {
        private string odataType;
        private string userOdataBind;
        private string id;
        /// <summary>
        /// All members start null, Roles included; nothing in this class fills a default role list.
        /// </summary>
        private IList<string> roles;
        private string displayName;
        private string userId;
        private string email;

        /// <summary>
        /// Example: @odata.type
        /// </summary>
        public string OdataType
        {
            get
            {
                return odataType;
            }
            set
            {
                odataType = value;
            }
        }

        /// <summary>
        /// Example: user@odata.bind
        /// </summary>
        public string UserOdataBind
        {
            get
            {
                return userOdataBind;
            }
            set
            {
                userOdataBind = value;
            }
        }

        /// <summary>
        /// Example: id
        /// </summary>
        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        /// <summary>
        /// Roles
        /// Example: roles
        /// </summary>
        public IList<string> Roles
        {
            get
            {
                return roles;
            }
            set
            {
                roles = value;
            }
        }

        /// <summary>
        /// Name to display for the member.
        /// Example: displayName
        /// </summary>
        public string DisplayName
        {
            get
            {
                return displayName;
            }
            set
            {
                displayName = value;
            }
        }

        /// <summary>
        /// AAD user ID of the member.
        /// Example: userId
        /// </summary>
        public string UserId
        {
            get
            {
                return userId;
            }
            set
            {
                userId = value;
            }
        }

        /// <summary>
        /// The email address associated with the user.
        /// Example: email
        /// </summary>
        public string Email
        {
            get
            {
                return email;
            }
            set
            {
                email = value;
            }
        }

        /// <summary>
        /// Channel model as JSON.
        /// </summary>
        public override string ToString()
        {
            return JsonSerializer.Serialize(this);
        }
    }
}
