/*
 * Persists one Dropbox item, tying Dropbox identifiers and display paths to the internal document
 * fields, ACL lists, and flags for ownership, root status and unsharing. Most string setters turn
 * null into an empty string, so those properties are never null once set through them.
 * DropboxParentPathDisplay is computed from DropboxPathDisplay rather than stored. ToString
 * serialises the whole item to JSON.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core
{
    public class InternalDropboxItem : InternalBase
    {
        #region Private Variables
        /// <summary>
        /// String fields start empty, and their setters replace null with empty, keeping them
        /// non-null. The exception is userId: it starts null and its setter keeps null.
        /// </summary>
        private string cloudMigratorHash = string.Empty;
        private string cloudMigratorUniqueSourceRef = string.Empty;
        private string cloudMigratorVersion = string.Empty;
        private bool isOwner;
        private string dropboxId = string.Empty;
        private string dropboxParentSharedFolderId = string.Empty;
        private string dropboxPathDisplay = string.Empty;
        private string dropboxSharedFolderId = string.Empty;
        /// <summary>
        /// Both ACL lists start empty, but their setters accept null, so a caller can still leave
        /// them null.
        /// </summary>
        private List<AclItem> internalDocumentPermissions = new List<AclItem>();
        private string internalDocumentId = string.Empty;
        private string internalDocumentOriginalLocation = string.Empty;
        private string internalDocumentOriginalUriLocation = string.Empty;
        private string internalDocumentParentFolderId = string.Empty;
        private string internalDocumentPath = string.Empty;
        private bool isRoot = false;
        private string userId = null;
        private List<AclItem> sharedMembersDestination = new List<AclItem>();
        private bool unshareChildFolder = false;  //Indicates whether a child folder should be unshared if 
                                                 //this item is (for example) a shared drive
        private string dropboxParentPathDisplay = string.Empty;
        #endregion

        #region Constructor
        public InternalDropboxItem( Configuration configuration, string userId )
            : base( configuration, userId )
        {
        }

        public InternalDropboxItem()
            : base()
        { }
        #endregion

        #region Public Properties
        public string CloudMigratorHash 
        { 
            get { return (cloudMigratorHash); }
            set { cloudMigratorHash = value ?? string.Empty; }
        }

        public string CloudMigratorUniqueSourceRef 
        {
            get { return ( cloudMigratorUniqueSourceRef ); }
            set { cloudMigratorUniqueSourceRef = value ?? string.Empty; }
        }

        public string CloudMigratorVersion                          
        {
            get { return ( cloudMigratorVersion ); }
            set { cloudMigratorVersion = value ?? string.Empty; }
        }

        public string DropboxId 
        { 
            get { return dropboxId; }
            set { dropboxId = value ?? string.Empty; }
        }

        public string DropboxParentSharedFolderId
        {
            get { return ( dropboxParentSharedFolderId ); }
            set { dropboxParentSharedFolderId = value ?? string.Empty; }
        }

        [LongText(true)]
        public string DropboxPathDisplay
        {
            get { return dropboxPathDisplay; }
            set { dropboxPathDisplay = value ?? string.Empty; }
        }

        [LongText(true)]
        public string DropboxParentPathDisplay
        {
            get
            {
                // An empty path has no parent, so the fallback GetString(102) is returned.
                if ( string.IsNullOrEmpty( DropboxPathDisplay ) )
                {
                    return ( GccLocalization.GetString( 102 ) );
                }

                // The DropboxPathDisplayValue is the entire path to and including the name of
                // the item, so search for the last '/' and chop off the rest of the value to
                // get the parent path
                int lastSlashChar = DropboxPathDisplay.LastIndexOf( '/' );
                // Examples: "/Team/Docs/a.txt" gives "/Team/Docs". "/a.txt" has its slash at index
                // 0, which leaves an empty prefix and falls back to GetString(102). "a.txt" has no
                // slash, reaches the last return and also yields GetString(102).
                if ( lastSlashChar != -1 )
                {
                    string parentPath = DropboxPathDisplay.Substring( 0,
                                                 lastSlashChar );
                    return ( string.IsNullOrEmpty( parentPath ) ? GccLocalization.GetString( 102 ) : parentPath );
                }

                return ( GccLocalization.GetString( 102 ) );
            }
            set { dropboxParentPathDisplay = value ?? string.Empty; }
        }


        [AllowNullAttribute(true)]
        public string DropboxSharedFolderId
        {
            get { return dropboxSharedFolderId; }
            set { dropboxSharedFolderId = value ?? string.Empty; }
        }

        public List<AclItem> InternalDocumentAcls    
        {
            get { return internalDocumentPermissions; }
            set { internalDocumentPermissions = value; }
        }

        public string InternalDocumentId
        {
            get { return internalDocumentId; }
            set { internalDocumentId = value ?? string.Empty; }
        }

        [LongText(true)]
        public string InternalDocumentOriginalLocation
        {
            get { return internalDocumentOriginalLocation; }
            set { internalDocumentOriginalLocation = value ?? string.Empty; }
        }

        public string InternalDocumentOriginalUriLocation 
        { 
            get { return internalDocumentOriginalUriLocation; }
            set { internalDocumentOriginalUriLocation = value ?? string.Empty; }
        }

        public string InternalDocumentParentFolderId
        {
            get { return internalDocumentParentFolderId; }
            set { internalDocumentParentFolderId = value ?? string.Empty; }
        }

        [LongText(true)]
        public string InternalDocumentPath      
        {
            get { return internalDocumentPath; }
            set { internalDocumentPath = value ?? string.Empty; }
        }

        public bool IsOwner
        {
            get { return isOwner; }
            set { isOwner = value; }
        }

        public bool IsRoot
        {
            get { return isRoot; }
            set { isRoot = value; }
        }

        public List<AclItem> SharedMembersDestination
        {
            get { return ( sharedMembersDestination ); }
            set { sharedMembersDestination = value; }
        }

        public bool UnshareChildFolder
        {
            get { return ( unshareChildFolder ); }
            set { unshareChildFolder = value; }
        }

        /// <summary>
        /// Overrides the base UserId with a backing field of its own. Unlike the string properties
        /// above, it is not null-coerced.
        /// </summary>
        [CreateIndex(false)]
        public override string UserId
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

        public override string ToString()
        {
            // Newtonsoft.Json serialises the public properties, so the output includes the derived
            // parent path and both ACL lists.
            return ( JsonConvert.SerializeObject( this ) );
        }
        #endregion
    }
}
