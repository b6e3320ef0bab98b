using System;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Stored binary value linked to a parent record; ParentId is indexed for lookups by parent.
    /// </summary>
    public class InternalBinaryChildValue : InternalBase, IInternalBinaryValue
    {
        #region Fields

        private string _id;
        private string _parentId;
        private string _childId;

        #endregion Fields

        #region Constructors
        public InternalBinaryChildValue() { }
        #endregion Constructors

        #region Members

        /// <summary>
        /// Overridden so the key can carry the long text attribute for ids longer than the default
        /// column.
        /// </summary>
        [PrimaryKey(true)]
        [LongText(true)]
        public override string Id
        {
            get => _id;
            set => _id = value;
        }

        [CreateIndex]
        [LongText(true)]
        public string ParentId
        {
            get => _parentId;
            set => _parentId = value;
        }

        [LongText(true)]
        public string ChildId
        {
            get => _childId;
            set => _childId = value;
        }

        /// <summary>
        /// Value is stored as JSON, so it must be serializable and comes back as whatever the JSON
        /// reader produces.
        /// </summary>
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
