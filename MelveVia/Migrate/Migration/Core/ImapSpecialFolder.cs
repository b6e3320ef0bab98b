/*
 * Plain data holder pairing an attribute string with a special folder type; it contains no logic.
 */
using Chilkat;
using System;

namespace MelveVia.Migrate.Migration.Core
{
    public class ImapSpecialFolder
    {
        public string Attribute
        {
            get;
            set;
        }

        public ImapSpecialFolderType FolderType
        {
            get;
            set;
        }
    }
}
