/*
 * Describes one user row in a preview, with export and import names, object references and types,
 * paths, a description, a password outcome and a set of yes/no content flags. Every field is a
 * plain settable value, and nothing checks or links one field to another. A new instance has every
 * flag false and every string empty, not null.
 */
namespace MelveVia.Web.API.DTO
{
    public class PreviewUserDto
    {
        /// <summary>
        /// The flags default to false, so only content areas that a caller sets to true are marked.
        /// Calendar, Contacts, Conversations, Drive, Mail, Notes, Sites and Tasks are each set on
        /// their own.
        /// </summary>
        private bool calendar;
        private bool contacts;
        private bool conversations;
        private bool drive;
        private bool isPriority;
        private bool mail;
        private bool migrate;
        private bool notes;
        private bool sites;
        private bool tasks;
        /// <summary>
        /// All string fields start as string.Empty, so serializing a fresh instance yields ""
        /// rather than null for every path, name and reference.
        /// </summary>
        private string archivePath = string.Empty;

        private string documentsDestinationPath = string.Empty;

        private string documentsPath = string.Empty;

        private string exportName = string.Empty;

        private string exportObjectRef = string.Empty;

        /// <summary>
        /// ExportType and ImportObjectType are free text, not enums, so no value is rejected or
        /// normalized here.
        /// </summary>
        private string exportType = string.Empty;

        private string importName = string.Empty;

        private string importObjectRef = string.Empty;

        private string importObjectType = string.Empty;

        private string itemName = string.Empty;

        /// <summary>
        /// PasswordOutcome is a string, not a flag, and holds whatever text the caller assigns.
        /// </summary>
        private string passwordOutcome = string.Empty;

        private string description = string.Empty;

        public PreviewUserDto()
        {
        }

        public string ArchivePath
        {
            get => archivePath;
            set => archivePath = value;
        }

        public bool Calendar
        {
            get => calendar;
            set => calendar = value;
        }

        public bool Contacts
        {
            get => contacts;
            set => contacts = value;
        }

        public bool Conversations
        {
            get => conversations;
            set => conversations = value;
        }

        public string DocumentsDestinationPath
        {
            get => documentsDestinationPath;
            set => documentsDestinationPath = value;
        }

        public string DocumentsPath
        {
            get => documentsPath;
            set => documentsPath = value;
        }

        public bool Drive
        {
            get => drive;
            set => drive = value;
        }

        public string ExportName
        {
            get => exportName;
            set => exportName = value;
        }

        public string ExportObjectRef
        {
            get => exportObjectRef;
            set => exportObjectRef = value;
        }

        public string ExportType
        {
            get => exportType;
            set => exportType = value;
        }

        public string ImportName
        {
            get => importName;
            set => importName = value;
        }

        public string ImportObjectRef
        {
            get => importObjectRef;
            set => importObjectRef = value;
        }

        public string ImportObjectType
        {
            get => importObjectType;
            set => importObjectType = value;
        }

        /// <summary>
        /// IsPriority is stored apart from the content flags and does not affect them.
        /// </summary>
        public bool IsPriority
        {
            get => isPriority;
            set => isPriority = value;
        }

        public string ItemName
        {
            get => itemName;
            set => itemName = value;
        }

        public bool Mail
        {
            get => mail;
            set => mail = value;
        }

        /// <summary>
        /// Migrate is a separate flag, and nothing in this class sets or clears it from the content
        /// flags.
        /// </summary>
        public bool Migrate
        {
            get => migrate;
            set => migrate = value;
        }

        public bool Notes
        {
            get => notes;
            set => notes = value;
        }

        public string PasswordOutcome
        {
            get => passwordOutcome;
            set => passwordOutcome = value;
        }

        public bool Sites
        {
            get => sites;
            set => sites = value;
        }

        public bool Tasks
        {
            get => tasks;
            set => tasks = value;
        }

        public string Description
        {
            get => description;
            set => description = value;
        }
    }
}
