/*
 * Holds a SharePoint user's integer id and a name-to-value map of its fields, which stays null
 * until assigned.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    public class UserCsom
    {
        private int _id;

        private Dictionary<string, object> _web;

        public int Id { get => _id; set => _id = value; }
        public Dictionary<string, object> FieldValues { get => _web; set => _web = value; }
    }
}
