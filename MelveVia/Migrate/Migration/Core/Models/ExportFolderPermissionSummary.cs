/*
 * Describes who has access to one exported folder: its id, the member email addresses, and a
 * dictionary of role strings. ToString renders the instance as JSON with Newtonsoft.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core.Models
{
    public class ExportFolderPermissionSummary
    {
        /// <summary>
        /// Fields start as empty values, so a new instance serializes with an empty id and empty
        /// collections rather than nulls. The setters can still store null.
        /// </summary>
        private string id = string.Empty;
        private List<string> memberEmails = [];
        private Dictionary<string, string> memberRoles = new();

        public string Id
        {
            get => id;
            set => id = value;
        }

        public List<string> MemberEmails
        {
            get => memberEmails;
            set => memberEmails = value;
        }

        public Dictionary<string, string> MemberRoles
        {
            get => memberRoles;
            set => memberRoles = value;
        }

        /// <summary>
        /// The JSON holds the three public properties Id, MemberEmails and MemberRoles, which is
        /// handy for logging a summary.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
