/*
 * Mutable model of one channel member: OData type, user bind reference, id, roles, display name,
 * user id and email. Its ToString produces a JSON dump of the member.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    public class ChannelMember
    {
        private string m_odataType;
        /// <summary>
        /// Exposed as UserOdataBind.
        /// </summary>
        private string m_oDataBindUser;
        private string m_id;
        private IList<string> m_roles;
        private string m_displayName;
        private string m_userId;
        private string m_email;

        public string OdataType
        {
            get => m_odataType;
            set => m_odataType = value;
        }

        public string UserOdataBind
        {
            get => m_oDataBindUser;
            set => m_oDataBindUser = value;
        }

        public string Id
        {
            get => m_id;
            set => m_id = value;
        }

        public IList<string> Roles
        {
            get => m_roles;
            set => m_roles = value;
        }

        public string DisplayName
        {
            get => m_displayName;
            set => m_displayName = value;
        }

        public string UserId
        {
            get => m_userId;
            set => m_userId = value;
        }

        public string Email
        {
            get => m_email;
            set => m_email = value;
        }

        /// <summary>
        /// Uses System.Text.Json with default options, not Newtonsoft. Keys keep the C# property
        /// names, such as "UserOdataBind", and null fields are written as JSON null.
        /// </summary>
        public override string ToString()
        {
            return JsonSerializer.Serialize(this);
        }
    }
}
