namespace MelveVia.Migrate.Migration.Core.InternalObjects
{
    /// <summary>
    /// Represents the SharePoint list columns.
    /// </summary>
    public class InternalSharePointListField
    {
        /// <summary>
        /// Every field is a string and stays null until set, so none of them is checked or
        /// converted here.
        /// </summary>
        private string _id;

        private string _name;

        private string _displayName;

        private string _description;

        private string _type;

        /// <summary>
        /// Kept as text rather than a bool, so the value passes through as the source gives it.
        /// </summary>
        private string _showInViewForms;

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalSharePointListField"/> class.
        /// </summary>
        /// <remarks>
        /// Default constructor for the serialization.
        /// </remarks>
        public InternalSharePointListField()
        {
        }

        /// <summary>
        /// Gets or sets the field id of the column.
        /// </summary>
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Gets or sets the name of the column.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Gets or sets the display name of the column.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        /// <summary>
        /// Gets or sets the description of the column..
        /// </summary>
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>
        /// Gets or sets the type of the column.
        /// </summary>
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Gets or sets the showInViewForms shows whether the column is visible in the UI.
        /// </summary>
        public string ShowInViewForms
        {
            get { return _showInViewForms; }
            set { _showInViewForms = value; }
        }
    }
}
