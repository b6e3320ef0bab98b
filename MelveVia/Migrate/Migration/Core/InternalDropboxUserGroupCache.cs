/*
 * Keeps dictionaries of Dropbox users and groups keyed by string, plus an ApiLimit text, as one
 * stored record. The constructor uses the name joined with GetString(86) both as the base user key
 * and as Id. Load and Save create the database accessors lazily and then read or write this record
 * by that Id. Call Load before reading cached entries and Save after changing them. Clear acts
 * only once an accessor exists.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// This class is used to cache Dropbox users and groups to avoid hitting already-hit
    /// API objects for users and groups.  So this helps with performance.
    /// </summary>
    public class InternalDropboxUserGroupCache : InternalBase
    {
        #region Private Variables
        private Dictionary<string, DropboxBasicUser> cachedUsers = new Dictionary<string, DropboxBasicUser>();
        private Dictionary<string, DropboxBasicGroup> cachedGroups = new Dictionary<string, DropboxBasicGroup>();
        private string apiLimit = string.Empty;
        #endregion

        #region Constructor
        public InternalDropboxUserGroupCache( Configuration configuration,
                                              string name )
            : base( configuration, string.Concat( name, GccLocalization.GetString( 86 ) ) )
        {
            // Id matches the key passed to the base constructor, so Load below reads back the same
            // record that Save wrote for this name.
            this.Id = name + GccLocalization.GetString( 86 );
        }
        #endregion

        #region Public Properties
        public Dictionary<string, DropboxBasicUser> Users
        {
            get { return cachedUsers; }
            set { cachedUsers = value; }
        }

        public Dictionary<string, DropboxBasicGroup> Groups
        {
            get { return cachedGroups; }
            set { cachedGroups = value; }
        }

        public string ApiLimit
        {
            get { return ( apiLimit ); }
            set { apiLimit = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The accessors are created on first use, so Load can be the first call on a new instance;
        /// the result is whatever the accessor's Load returns.
        /// </summary>
        public virtual bool Load()
        {
            if ( _dbAccess == null )
            {
                CreateDbAccessors( UserId );
            }

            // Loads by the Id set in the constructor.
            return ( _dbAccess.Load( this, this.Id ) );
        }

        public override bool Save()
        {
            if ( _dbAccess == null )
            {
                CreateDbAccessors( UserId );
            }

            return ( _dbAccess.Save( this ) );
        }

        /// <summary>
        /// Clears the saved data
        /// </summary>
        public void Clear()
        {
            // The accessor is created only by Load or Save, so calling Clear before either of them
            // does nothing.
            if ( _dbAccess != null )
            {
                _dbAccess.Clear();
            }
        }
        #endregion
    }
}
