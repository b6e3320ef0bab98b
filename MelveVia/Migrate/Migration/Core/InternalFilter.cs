/*
 * Stored filter record with free-text ExtraInfo. Each instance gets a new GUID as Id and passes a
 * null user id to the base.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;
using System;

namespace MelveVia.Migrate.Migration.Core
{
    public class InternalFilter : InternalValueBase, IBasicInternalItem
    {
        #region Private Variables
        private string extraInfo;
        #endregion

        #region Constructor
        public InternalFilter( Configuration configuration )
            : base( configuration, null )
        {
            // A fresh GUID per construction means every filter created becomes its own record
            // rather than replacing an earlier one.
            this.Id = Guid.NewGuid().ToString();
        }
        #endregion

        #region Properties
        public string ExtraInfo
        {
            get { return extraInfo; }
            set { extraInfo = value; }
        }
        #endregion
    }
}
