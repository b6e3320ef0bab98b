/*
 * Stores a label name for a user under a random GUID Id. Because that Id cannot be known in
 * advance, Exists searches by label name and user id instead.
 */
using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;

namespace MelveVia.Migrate.Migration.Core
{
    public class InternalLabel : InternalBase
    {
        #region Private Variables
        private string _labelName;
        #endregion

        #region Constructor
        public InternalLabel( Configuration configuration,
                              string userId )
            : base( configuration, userId )
        {
            this.Id = Guid.NewGuid().ToString();
        }
        #endregion

        #region Public Properties
        public string LabelName
        {
            get { return ( _labelName ); }
            set { _labelName = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Checks if the entry exists
        /// </summary>
        public override bool Exists()
        {
            try
            {
                // Matches on two columns: GetString(100) against LabelName, and GetString(82)
                // against the user id. GetString(82) is the same user column key the document
                // lookup uses. Any returned entry counts as a match.
                MelveVia.Migrate.Common.TableEntry[] tableEntries = _dbAccess.GetEntries( GccLocalization.GetString( 100 ), LabelName, GccLocalization.GetString( 82 ), base.UserId );
                if ( tableEntries == null || tableEntries.Length == 0 )
                {
                    return ( false );
                }

                return ( true );
            }
            catch ( Exception )
            {
                // Any exception reports the label as existing, so a failed lookup leads callers
                // down the already-exists path.
                return ( true );
            }
        }
        #endregion
    }
}
