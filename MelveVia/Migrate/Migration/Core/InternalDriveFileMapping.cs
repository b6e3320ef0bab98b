/*
 * Persists a single destination id; the base receives an empty user id, and Save always forwards
 * to the base overload with true.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;

namespace MelveVia.Migrate.Migration.Core
{
    public class InternalDriveFileMapping : InternalBase
    {
        #region Private Variables
        private string destinationId;
        #endregion

        #region Constructor
        public InternalDriveFileMapping( Configuration configuration )
            : base( configuration, string.Empty )
        {
        }
        #endregion

        #region Public Properties
        public string DestinationId 
        { 
            get { return destinationId; }
            set { destinationId = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Replaces the parameterless base Save so that callers always get the Save(true) behaviour
        /// of the base class.
        /// </summary>
        public override bool Save()
        {
            return base.Save( true );
        }
        #endregion
    }
}
