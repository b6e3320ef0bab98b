using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;
using System;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// This class is pretty useless... it only exists to save the fact that a unique collection of data
    /// has been migrated out
    /// </summary>
    public class InternalImapSettings : InternalValueBase, IBasicInternalItem
    {
        #region Constructor
        /// <summary>
        /// A fresh Guid Id means every instance is a new record.
        /// </summary>
        public InternalImapSettings( Configuration configuration )
            : base( configuration, null )
        {
            this.Id = Guid.NewGuid().ToString();
        }
        #endregion

        /// <summary>
        /// This property is totally useless... it only exists to satify the IBasicInternalItem interface
        /// </summary>
        [NotPersistableAttribute]
        public string ExtraInfo
        {
            get { return string.Empty; }
            set { throw new NotSupportedException( GccLocalization.GetString( 101 ) ); }
        }
    }
}
