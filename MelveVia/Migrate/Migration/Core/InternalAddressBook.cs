/*
 * Address book record for one user that is looked up by Name. Each new instance gets a fresh
 * random Id, so finding an already stored book goes through GetExistingId.
 */
using MelveVia.Migrate.Common;

using System;

namespace MelveVia.Migrate.Migration.Core
{
    public class InternalAddressBook : InternalBase
    {
        #region Constants

        public const string MAIN_CONTACTS_FOLDER = "%%MAIN_CONTACTS_FOLDER%%";

        #endregion Constants

        #region Fields

        string _name;

        #endregion Fields

        #region Constructors

        public InternalAddressBook(Configuration configuration, string userId) : base(configuration, userId)
        {
            // A new GUID on every construction means two instances with the same Name never share
            // an Id.
            Id = System.Guid.NewGuid().ToString();
        }

        #endregion Constructors

        #region Members

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        #endregion Members

        #region Methods

        public string GetExistingId()
        {
            try
            {
                // The accessor is used as is; if it was never created because userId was null, the
                // call throws inside the try.
                var entries = _dbAccess.GetEntries(T8dd592349cc7358aeefa, Name, T8dd592349cc73bb07196, UserId);

                if (entries == null || entries.Length == 0)
                {
                    return null;
                }

                // With several matches, only the first entry's Id is returned.
                return entries[0].Id;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override bool Exists()
        {
            try
            {
                var entries = _dbAccess.GetEntries(T8dd592349cc7358aeefa, Name, T8dd592349cc73bb07196, UserId);

                if (entries == null || entries.Length == 0)
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                // Unlike GetExistingId, a failed lookup is reported as existing, so a caller
                // checking before inserting will skip the insert.
                return true;
            }
        }
        public bool Save(bool update)
        {
            // With update false the accessor inserts rather than updates.
            return base.Save(update);
        }

        #endregion Methods
    }
}
