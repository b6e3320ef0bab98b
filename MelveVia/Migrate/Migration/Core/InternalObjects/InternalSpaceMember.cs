/*
 * Holds one chat space member's id, role, email, state, given and family names, and a group flag
 * as plain settable properties. ToString renders the object's public properties as JSON through
 * Newtonsoft.Json.
 */
using MelveVia.Migrate.Common;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core.InternalObjects
{
    public class InternalSpaceMember
    {
        public InternalSpaceMember()
        {
        }

        public string MemberId { get; set; }

        public string Role { get; set; }

        public string Email { get; set; }

        public string State { get; set; }

        public string GivenName { get; set; }

        public string FamilyName { get; set; }

        public bool IsGroup { get; set; }

        /// <summary>
        /// Null strings are written as JSON null rather than being left out.
        /// </summary>
        public override string ToString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

    }
}
