using System;
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Single cache record per name, with Id fixed to the empty Guid; Load reads that same key.
    /// </summary>
    public class InternalGroupCache : InternalBase
    {
        #region Private Variables
        private HashSet<string> items = new HashSet<string>();
        private Dictionary<string, string> idEmails = new Dictionary<string, string>();
        #endregion

        #region Constructor
        public InternalGroupCache( Configuration configuration,
                                   string name )
            : base( configuration, string.Concat( name, GccLocalization.GetString( 87 ) ) )
        {
            // The fixed Id matches the key used in Load, so Save and Load address the same row.
            this.Id = Guid.Empty.ToString();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Use to cache groups looked up in the directory (which is a slow process) This value is the group's email address
        /// </summary>
        [LongText( true )]
        public HashSet<string> Items
        {
            get { return items; }
            set { items = value; }
        }

        /// <summary>
        /// Use to cache group/owner pairs looked up in the directory (which is a slow process) This value is the group owner
        /// </summary>
        [LongText( true )]
        public Dictionary<string, string> IdEmails
        {
            get { return idEmails; }
            set { idEmails = value; }
        }
        #endregion

        #region Public Methods
        public virtual bool Load()
        {
            if ( _dbAccess == null )
            {
                CreateDbAccessors( UserId );
            }

            return ( _dbAccess.Load( this, Guid.Empty.ToString() ) );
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
            // Clears nothing if no accessor has been created yet.
            if ( _dbAccess != null )
            {
                _dbAccess.Clear();
            }
        }
        #endregion
    }
}
