/*
 * Keeps one list of Active Directory principals stored as a single record, since its user id comes
 * from a class constant and its Id is fixed to the same value that Load reads.
 */
using System.Collections.Generic;

using MelveVia.Migrate.Common;

using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core
{
    public class InternalAdUserCache : InternalBase
    {
        private List<ActiveDirectoryPrincipal> _items = new List<ActiveDirectoryPrincipal>();

        #region Constructors

        public InternalAdUserCache(Configuration configuration) : base(configuration, T8dd592349cc73e6e39aa)
        {
            Id = System.Guid.Empty.ToString();
        }

        #endregion Constructors

        #region Members

        public List<ActiveDirectoryPrincipal> Items { get => _items; set => _items = value; }

        #endregion Members

        #region Methods

        /// <summary>
        /// Creates the accessor on first use, then loads the one fixed-Id record into this
        /// instance.
        /// </summary>
        public virtual bool Load()
        {
            if (_dbAccess == null)
            {
                CreateDbAccessors(UserId);
            }
            return _dbAccess.Load(this, System.Guid.Empty.ToString());
        }
        public override bool Save()
        {
            if (_dbAccess == null)
            {
                CreateDbAccessors(UserId);
            }
            // Passing true allows an update, so saving a second time replaces the stored record.
            return _dbAccess.Save(this, true);
        }
        public void Clear()
        {
            // Before any Load or Save no accessor exists, so Clear does nothing.
            if (_dbAccess != null)
            {
                _dbAccess.Clear();
            }
        }

        #endregion Methods
    }
}
