using System;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Stored binary value keyed by a long text id; Value is written as JSON.
    /// </summary>
    public class InternalBinaryValue : InternalBase, IInternalBinaryValue
    {
        #region Fields

        private string _id;

        #endregion Fields

        #region Constructors
        public InternalBinaryValue() { }
        #endregion Constructors

        #region Members

        [PrimaryKey(true)]
        [LongText(true)]
        public override string Id
        {
            get => _id;
            set => _id = value;
        }

        [SerializeAs(SerializeAsType.Json)]
        public virtual object Value { get; set; }

        #endregion Members

        #region Methods

        /// <summary>
        /// This overload is disabled as we should never really use it on this class, however reflection calls call it indirectly..
        /// </summary>
        public override bool Save()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This overload is disabled as we should never really use it on this class, however reflection calls call it indirectly..
        /// </summary>
        /// <param name="allowUpdate">If true will update the record in the database, otherwise will always insert</param>
        public override bool Save(bool allowUpdate)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This overload is disabled as we should never really use it on this class, however reflection calls call it indirectly..
        /// </summary>
        /// <param name="id">The unique value of the entry</param>
        public override bool Load(string id)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This overload is disabled as we should never really use it on this class, however reflection calls call it indirectly..
        /// </summary>
        public override void Delete(string id)
        {
            throw new NotImplementedException();
        }

        #endregion Methods
    }
}
