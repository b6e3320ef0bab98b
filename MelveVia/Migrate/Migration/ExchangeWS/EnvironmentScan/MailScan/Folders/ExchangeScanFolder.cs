using System;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using Independentsoft.Exchange;


namespace MelveVia.Migrate.Migration.ExchangeWS.EnvironmentScan.MailScan.Folders
{
    /// <summary>
    /// Represents a folder found within an Exchange Online mailbox.
    /// </summary>
    public class ExchangeScanFolder
    {
        /// <summary>
        /// Display name of the Deleted Items folder.
        /// </summary>
        public const string DeletedItemsFolderName = "Deleted Items";

        #region Fields
        /// <summary>
        /// Gets the unique identifier of this object.
        /// </summary>
        private string _id;
        /// <summary>
        /// Gets the name of this object.
        /// </summary>
        private string _name;
        /// <summary>
        /// Gets the Class of this object.
        /// </summary>
        private ExchangeFolderClass _class;
        /// <summary>
        /// Gets the type of this folder.
        /// </summary>
        private ExchangeFolderType _type;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeScanFolder"/> class.
        /// </summary>
        public ExchangeScanFolder()
        {
            // A folder built with no arguments is Other in both class and type until set.
            Class = ExchangeFolderClass.Other;
            Type = ExchangeFolderType.Other;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeScanFolder" /> class.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="folderType">Type of the folder.</param>
        public ExchangeScanFolder(Folder folder, ExchangeFolderType folderType)
            : this(folder, folder.DisplayName, folderType) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExchangeScanFolder"/> class.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="name">The name.</param>
        /// <param name="folderType">Type of the folder.</param>
        public ExchangeScanFolder(Folder folder, string name, ExchangeFolderType folderType)
        {
            Id = folder.FolderId.Id;
            Name = name;
            // The class comes from the folder's message class string; any unrecognised or empty
            // value maps to Other.
            Class = ExtractClass(folder.FolderClass);
            Type = folderType;
        }
        #endregion


        #region Public properties
        /// <summary>
        /// Gets the unique identifier of this object.
        /// </summary>
        public string Id
        {
            get => _id;
            set => _id = value;
        }

        /// <summary>
        /// Gets the name of this object.
        /// </summary>
        public string Name
        {
            get => _name;
            set => _name = value;
        }

        /// <summary>
        /// Gets the Class of this object.
        /// </summary>
        public ExchangeFolderClass Class
        {
            get => _class;
            set => _class = value;
        }

        /// <summary>
        /// Gets the type of this folder.
        /// </summary>
        public ExchangeFolderType Type
        {
            get => _type;
            set => _type = value;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Converts this <see cref="ExchangeFolderType" /> to a <see cref="BasicFolderType" />.
        /// </summary>
        /// <returns></returns>
        public BasicFolderType ToBasicFolderType()
        {
            // Only Inbox, Sent Items, Drafts, Deleted Items and their subfolder types have basic
            // equivalents; Junk, Archive, public and any other types all map to Other.
            switch (Type)
            {
                case ExchangeFolderType.Inbox:
                    return BasicFolderType.Inbox;

                case ExchangeFolderType.SubFolderOfInbox:
                    return BasicFolderType.SubFolderOfInbox;

                case ExchangeFolderType.SentItems:
                    return BasicFolderType.SentItems;

                case ExchangeFolderType.SubFolderOfSentItems:
                    return BasicFolderType.SubFolderOfSentItems;

                case ExchangeFolderType.Drafts:
                    return BasicFolderType.Drafts;

                case ExchangeFolderType.DeletedItems:
                    return BasicFolderType.DeletedItems;

                case ExchangeFolderType.SubFolderOfDeletedItems:
                    return BasicFolderType.SubFolderOfDeletedItems;

                default:
                    return BasicFolderType.Other;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns a <see cref="ExchangeFolderClass"/> which represents the supplied value.
        /// </summary>
        /// <param name="folderClass">The value.</param>
        /// <returns></returns>
        private static ExchangeFolderClass ExtractClass(string folderClass)
        {
            // All comparisons ignore case, so a value such as "ipf.note" also counts as Email.
            if (Equals(folderClass, "IPF.Note"))
            {
                return ExchangeFolderClass.Email;
            }
            else if (EqualsStarting(folderClass, "IPF.Appointment"))
            {
                return ExchangeFolderClass.Calendar;
            }
            else if (Equals(folderClass, "IPF.TASK"))
            {
                return ExchangeFolderClass.Task;
            }
            else if (Equals(folderClass, "IPF.Contact"))
            {
                return ExchangeFolderClass.Contact;
            }
            else if (Equals(folderClass, "IPF.STICKYNOTE"))
            {
                return ExchangeFolderClass.StickyNote;
            }

            return ExchangeFolderClass.Other;
        }

        /// <summary>
        /// Returns a value indiciating whether the values are equal, ignoring case.
        /// </summary>
        /// <param name="v">The value.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private static bool Equals(string v, string value)
        {
            // A null, empty or whitespace value never matches, even when it is compared with
            // another blank value.
            return !string.IsNullOrWhiteSpace(v) && string.Equals(v, value, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Returns a value indiciating whether this value starts with the value.
        /// </summary>
        /// <param name="v">The value.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private static bool EqualsStarting(string v, string value)
        {
            // The dot is appended so that "IPF.Appointment.X" matches while "IPF.AppointmentX"
            // does not, and a null value is treated as empty.
            return Equals(v, value) || (v ?? string.Empty).StartsWith(value + ".", StringComparison.InvariantCultureIgnoreCase);
        }
        #endregion
    }
}
