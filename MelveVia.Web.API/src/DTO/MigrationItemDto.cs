/*
 * Describes one migration item as a bag of settable values. It holds an id, a name and
 * description, an export side and an import side each with a name and a UserType, archive and
 * document paths, a password with a separate set flag, and boolean switches named after content
 * kinds such as Mail, Calendar, Contacts and Sites. Every property is a plain pass-through to its
 * private field. A fresh instance has empty strings, false flags, id 0 and both types at the
 * enum's zero value, and nothing checks or links the values afterwards.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Web.API.DTO
{
    public class MigrationItemDto
    {
        /// <summary>
        /// String fields start as string.Empty rather than null, but the setters accept null. An
        /// assigned null replaces the empty default, so readers should not assume a non-null value.
        /// </summary>
        private string archivePath = string.Empty;
        private bool calendar = false;
        private bool channels = false;
        private bool contacts = false;
        private string description = string.Empty;
        private string documentsDestinationPath = string.Empty;
        private string documentsPath = string.Empty;
        private bool drive = false;
        private string exportName = string.Empty;
        /// <summary>
        /// default(UserType) is whichever value the enum has at 0, so ExportType and ImportType are
        /// equal on a new instance until one is set.
        /// </summary>
        private UserType exportType = default(UserType);
        /// <summary>
        /// Id starts at 0, and nothing here assigns it or checks that it is unique.
        /// </summary>
        private int id = 0;
        private string importName = string.Empty;
        private UserType importType = default(UserType);
        private bool isPriority = false;
        private bool linksParser = false;
        private bool mail = false;
        private bool migrate = false;
        private string name = string.Empty;
        private bool notes = false;
        private string password = string.Empty;
        /// <summary>
        /// isPasswordSet is independent of password: assigning Password leaves IsPasswordSet
        /// unchanged, so the two agree only when the caller sets both.
        /// </summary>
        private bool isPasswordSet = false;
        private bool sites = false;
        private bool tasks = false;

        /// <summary>
        /// The parameterless constructor leaves every field at its initializer, so object
        /// initializers or property-by-property assignment fill in the item.
        /// </summary>
        public MigrationItemDto()
        {

        }

        public string ArchivePath
        {
            get
            {
                return archivePath;
            }
            set
            {
                archivePath = value;
            }
        }

        public bool Calendar
        {
            get
            {
                return calendar;
            }
            set
            {
                calendar = value;
            }
        }

        public bool Channels
        {
            get
            {
                return channels;
            }
            set
            {
                channels = value;
            }
        }

        public bool Contacts
        {
            get
            {
                return contacts;
            }
            set
            {
                contacts = value;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        /// <summary>
        /// DocumentsDestinationPath and DocumentsPath are separate strings; neither is derived from
        /// the other or from ArchivePath.
        /// </summary>
        public string DocumentsDestinationPath
        {
            get
            {
                return documentsDestinationPath;
            }
            set
            {
                documentsDestinationPath = value;
            }
        }

        public string DocumentsPath
        {
            get
            {
                return documentsPath;
            }
            set
            {
                documentsPath = value;
            }
        }

        public bool Drive
        {
            get
            {
                return drive;
            }
            set
            {
                drive = value;
            }
        }

        public string ExportName
        {
            get
            {
                return exportName;
            }
            set
            {
                exportName = value;
            }
        }

        /// <summary>
        /// ExportType and ImportType are separate UserType values, so the two sides can hold
        /// different kinds.
        /// </summary>
        public UserType ExportType
        {
            get
            {
                return exportType;
            }
            set
            {
                exportType = value;
            }
        }

        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        public string ImportName
        {
            get
            {
                return importName;
            }
            set
            {
                importName = value;
            }
        }

        public UserType ImportType
        {
            get
            {
                return importType;
            }
            set
            {
                importType = value;
            }
        }

        /// <summary>
        /// IsPriority is only stored; any ordering it implies happens outside this class.
        /// </summary>
        public bool IsPriority
        {
            get
            {
                return isPriority;
            }
            set
            {
                isPriority = value;
            }
        }

        public bool LinksParser
        {
            get
            {
                return linksParser;
            }
            set
            {
                linksParser = value;
            }
        }

        public bool Mail
        {
            get
            {
                return mail;
            }
            set
            {
                mail = value;
            }
        }

        /// <summary>
        /// Migrate is one more independent flag, and nothing in this class stops a true Migrate
        /// with every content flag false.
        /// </summary>
        public bool Migrate
        {
            get
            {
                return migrate;
            }
            set
            {
                migrate = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public bool Notes
        {
            get
            {
                return notes;
            }
            set
            {
                notes = value;
            }
        }

        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }

        public bool IsPasswordSet
        {
            get
            {
                return isPasswordSet;
            }
            set
            {
                isPasswordSet = value;
            }
        }

        public bool Sites
        {
            get
            {
                return sites;
            }
            set
            {
                sites = value;
            }
        }

        public bool Tasks
        {
            get
            {
                return tasks;
            }
            set
            {
                tasks = value;
            }
        }
    }

}
