namespace MelveVia.Migrate.Migration.Core.InternalObjects
{
    using System.Collections.Generic;

    /// <summary>
    /// Represents SharePoint list metadata for internal processing.
    /// </summary>
    public class InternalSharePointListMetadata : InternalBase
    {
        private string _id;

        /// <summary>
        /// Stays null until set, so callers must expect a null list as well as an empty one.
        /// </summary>
        private List<InternalSharePointListField> _columns;

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalSharePointListMetadata"/> class.
        /// </summary>
        /// <param name="configuration">Class providing harding database connection, type of persistence, etc.</param>
        /// <param name="userId">User ID corresponding to the data directory of the user.</param>
        public InternalSharePointListMetadata(Configuration configuration, string userId)
            : base(configuration, userId)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalSharePointListMetadata"/> class.
        /// </summary>
        public InternalSharePointListMetadata()
        {
        }

        /// <summary>
        /// Gets or sets the GUID of the list.
        /// </summary>
        [Common.PrimaryKeyAttribute(true, false, false)]
        public override string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Gets or sets the columns of the list.
        /// </summary>
        public List<InternalSharePointListField> CustomFields
        {
            get { return _columns; }
            set { _columns = value; }
        }
    }
}
