/*
 * Holds one migration entry's settings: source and destination names, their object types, per-item
 * migrate flags, paths and references. An entry is filled from CSV through the CsvHelper
 * attributes, from XML attributes by ParseUser, or from a group by the group constructor. The name
 * setters clean values by the object types held at that moment, so the order in which types and
 * names are assigned changes the stored result. WriteUser compares each value with a shared
 * default instance and writes only the ones that differ, while ParseUser leaves absent or empty
 * attributes at their initial values, so omitted defaults read back as defaults. The remaining
 * methods answer planning questions: which item types, documents or link parsing apply, and
 * whether a Team-to-Space entry should run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using CsvHelper.Configuration.Attributes;
using static MelveVia.Migrate.Migration.Core.el;

namespace MelveVia.Migrate.Migration.Core
{
    public class UserConfiguration : IComparable
    {
        /// <summary>
        /// Reference values for WriteUser: an attribute is written only when it differs from this
        /// instance. It has no Configuration, and every field keeps its initial value.
        /// </summary>
        private static readonly UserConfiguration DefaultUserConfiguration = new UserConfiguration();
        /// <summary>
        /// Built once from the characters Path reports as invalid in file names or paths, escaped
        /// and placed into the azs(266228630) pattern. ImportName uses it to replace those
        /// characters before it turns spaces into '-'.
        /// </summary>
        private static readonly Regex RemoveInvalidFileSystemCharsRegex = new(string.Format(azs(266228630), Regex.Escape(new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars()))));
        /// <summary>
        /// Supplies the platforms that steer name cleaning and group type selection. It is null
        /// after the parameterless constructor, so the name setters test it for null before reading
        /// it.
        /// </summary>
        private readonly Configuration _spcConfiguration;

        // Map
        
        private string _parentNodeId;

        // Migration
        private bool _processUser = true;
        private bool _priority;
        /// <summary>
        /// Each instance starts with a fresh GUID string, and WriteUser always writes it, even
        /// though every other attribute is compared with the defaults.
        /// </summary>
        private string _objectNodeId = Guid.NewGuid().ToString();
        private List<string> _publicFolderPaths = new List<string>();
        /// <summary>
        /// Both types start as User, the destination type whose names the setters lowercase and
        /// clean most strictly.
        /// </summary>
        private UserType _exportObjectType = MelveVia.Migrate.Migration.Core.UserType.User;
        private UserType _userObjectType = MelveVia.Migrate.Migration.Core.UserType.User;
        /// <summary>
        /// These initial flag values match the CSV Default attributes and the default instance, so
        /// an omitted CSV column or XML attribute yields the same value either way.
        /// </summary>
        private bool _processMail = true;
        private bool _processContacts = true;
        private bool _processChatAttachments = true;
        private bool _processCalendar = true;
        private bool _processDocuments;
        private bool _migrateSite;
        private bool _processTasks;
        private bool _processChannels;
        private bool _processGoogleChat;
        private bool _processLinksParser;
        /// <summary>
        /// String fields start as "" rather than null, so the getters and the default comparisons
        /// in WriteUser see an empty string.
        /// </summary>
        private string _exportObjectRef = string.Empty;
        private string _password = string.Empty;
        private string _importObjectRef = string.Empty;
        private string _importName = string.Empty;
        private string _exportName = string.Empty;
        private string _groupwisePassword = string.Empty;
        private string _givenName = string.Empty;
        private string _familyName = string.Empty;
        private string _archivePath = string.Empty;
        private string _documentsPath = string.Empty;
        private string _documentsDestinationPath = string.Empty;
        private string _baseArchivePath;
        private string _originalEmail;
        private bool _isSuspended;
        private bool _preMigrationStepFail;
        private bool _processNotes;

        /// <summary>
        /// Keeps the configuration so that the name setters can apply their platform-specific
        /// rules.
        /// </summary>
        public UserConfiguration(Configuration configuration)
        {
            _spcConfiguration = configuration;
        }

        /// <summary>
        /// Without a configuration, ImportName skips its Google Apps cleaning step and only the
        /// type-based rules apply.
        /// </summary>
        public UserConfiguration()
        {
        }

        /// <summary>
        /// Builds an entry for a group. The configuration must be non-null because its platforms
        /// are read here without a check, and a null groupItem throws ArgumentNullException before
        /// any property changes.
        /// </summary>
        public UserConfiguration(Configuration configuration, InternalSystemGroup groupItem)
            : this(configuration)
        {
            if (groupItem == null) throw new ArgumentNullException(azs(266228651));

            // Both types start as Group and are replaced only in the platform cases below.
            var tempExportObjectType = MelveVia.Migrate.Migration.Core.UserType.Group;
            var tempUserObjectType = MelveVia.Migrate.Migration.Core.UserType.Group;

            // Google Apps export to Office 365 import targets a UnifiedGroup. The export type
            // stays Group here because the export platform is not Office 365.
            if (_spcConfiguration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration && _spcConfiguration.MigrationPlatformImport == MigrationPlatformImport.Office365)
            {
                tempUserObjectType = MelveVia.Migrate.Migration.Core.UserType.UnifiedGroup;
            }
            else if (_spcConfiguration.MigrationPlatformImport == MigrationPlatformImport.Office365)
            {
                // Any other Office 365 import takes the import type carried by the group itself,
                // which may be any UserType.
                tempUserObjectType = groupItem.ImportUserType;
            }
            else if (IsMicrosoftTeamToSpace(groupItem))
            {
                // A Microsoft Team going from Office 365 to a Google import becomes a GoogleSpace
                // and has channels switched on, which ShouldMigrateTeamToSpace later requires for
                // spaces.
                tempUserObjectType = MelveVia.Migrate.Migration.Core.UserType.GoogleSpace;
                ProcessChannels = true;
            }

            if (_spcConfiguration.MigrationPlatform == MigrationPlatformExport.Office365)
            {
                // Only an Office 365 export uses the group's own export type; every other export
                // platform keeps Group.
                tempExportObjectType = groupItem.ExportUserType;
            }

            // ExportObjectType and ObjectType are assigned before the names, so the name setters
            // clean the names by the group types chosen above, not by the default User rules.
            ExportObjectType = tempExportObjectType;
            ObjectType = tempUserObjectType;
            ExportName = groupItem.Id;
            // A Group destination runs the id through the invalid-character regex and the space
            // replacement. UnifiedGroup is only trimmed unless the import platform is Google Apps,
            // and GoogleSpace is always only trimmed.
            ImportName = groupItem.ImportId;
            // The group's name and description fill the given and family name fields, so Name
            // joins them.
            GivenName = groupItem.Name;
            FamilyName = groupItem.Description;
        }

        /// <summary>
        /// Sorts by the ObjectType enum value first, then by import name using the
        /// culture-sensitive string.CompareTo. A null or non-UserConfiguration argument throws
        /// ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is UserConfiguration other)
            {
                int result = ObjectType.CompareTo(other.ObjectType);
                if (result == 0)
                {
                    result = _importName.CompareTo(other.ImportName);
                }

                return result;
            }

            throw new ArgumentException(azs(266228610));
        }

        /// <summary>
        /// Excluded from CSV mapping, and neither WriteUser nor ParseUser touches it.
        /// </summary>
        [Ignore]
        public List<string> PublicFolderPaths
        {
            get => _publicFolderPaths;
            set => _publicFolderPaths = value;
        }

        #region Map

        /// <summary>
        /// Read from the CSV column "Migrate"; Selected exposes the same value.
        /// </summary>
        [Name("Migrate")]
        [Default(true)]
        public bool ProcessUser
        {
            get => _processUser;
            set => _processUser = value;
        }

        /// <summary>
        /// Whether the user is selected for the migration: the same flag as ProcessUser.
        /// </summary>
        public bool Selected => ProcessUser;

        /// <summary>
        /// A public folder entry: its export name is the folder's path, and the entries that share
        /// an import name are migrated together.
        /// </summary>
        public bool IsPublicFolder => ExportObjectType == MelveVia.Migrate.Migration.Core.UserType.PublicFolder;

        /// <summary>
        /// A PublicFolder export type keeps the original case in ExportName, so the path comes back
        /// trimmed but not lowercased when the type was set before the name.
        /// </summary>
        public string PublicFolderPath => ExportName;

        [Name("Priority")]
        [Default(false)]
        public bool IsPriority
        {
            get => _priority;
            set => _priority = value;
        }

        /// <summary>
        /// Read from the CSV column "Id". ParseUser accepts only values that parse as a GUID, while
        /// the setter itself takes any string.
        /// </summary>
        [Name("Id")]
        [Default("")]
        public string NodeId
        {
            get => _objectNodeId;
            set => _objectNodeId = value;
        }

        [Default(null)]
        public string ParentNodeId
        {
            get => _parentNodeId;
            // Whitespace-only input is not empty, so it is trimmed to "" rather than stored as
            // null.
            set { _parentNodeId = !string.IsNullOrEmpty(value) ? value.Trim() : null; }
        }

        /// <summary>
        /// EnumIgnoreCase lets a CSV value such as "publicfolder" match its enum name. ParseUser's
        /// Enum.Parse, by contrast, is case-sensitive.
        /// </summary>
        [Default(MelveVia.Migrate.Migration.Core.UserType.User)]
        [EnumIgnoreCase]
        public UserType ExportObjectType
        {
            get => _exportObjectType;
            set => _exportObjectType = value;
        }

        /// <summary>
        /// Read from the CSV column "ImportObjectType". This destination type drives the ImportName
        /// cleaning rules and the case rule for ExportName.
        /// </summary>
        [Name("ImportObjectType")]
        [Default(MelveVia.Migrate.Migration.Core.UserType.User)]
        [EnumIgnoreCase]
        public UserType ObjectType
        {
            get => _userObjectType;
            set => _userObjectType = value;
        }

        [Default("")]
        public string ExportName
        {
            // The setter already trims, so a read normally returns the stored text unchanged.
            get => _exportName?.Trim();
            set
            {
                _exportName = value != null ? (ShouldExportNameRetainOriginalCase() ? value.Trim() : value.ToLower(CultureInfo.InvariantCulture).Trim()) : string.Empty;
            }
        }

        /// <summary>
        /// Case is kept for any destination type other than User and for PublicFolder, TeamSite,
        /// TeamDrive or GoogleSpace sources. The check reads the types at call time, so changing a
        /// type later does not recase a name already stored.
        /// </summary>
        private bool ShouldExportNameRetainOriginalCase()
        {
            return ObjectType != MelveVia.Migrate.Migration.Core.UserType.User || ExportObjectType == MelveVia.Migrate.Migration.Core.UserType.PublicFolder ||
                   ExportObjectType == MelveVia.Migrate.Migration.Core.UserType.TeamSite || ExportObjectType == MelveVia.Migrate.Migration.Core.UserType.TeamDrive ||
                   ExportObjectType == MelveVia.Migrate.Migration.Core.UserType.GoogleSpace || _spcConfiguration != null &&
                   _spcConfiguration.MigrationPlatform == MigrationPlatformExport.BackupGoogleCloudStorage && ObjectType is MelveVia.Migrate.Migration.Core.UserType.TeamDrive;
        }

        [Default("")]
        public string ImportName
        {
            get => _importName?.Trim();
            set
            {
                // Null becomes "" and skips every cleaning step.
                if (value == null)
                {
                    _importName = string.Empty;
                }
                else
                {
                    // A User destination is lowercased with the invariant culture and then
                    // trimmed; every other type keeps its case at this step.
                    _importName = value != null && ObjectType == MelveVia.Migrate.Migration.Core.UserType.User ? value.ToLower(CultureInfo.InvariantCulture).Trim() : value.Trim();
                    // Destination types outside this list, such as User and Group, get regex
                    // matches replaced with the azs(266317323) value and each remaining space
                    // turned into '-', and then the setter returns.
                    if (!(ObjectType.Equals(MelveVia.Migrate.Migration.Core.UserType.PublicFolder)
                        || ObjectType.Equals(MelveVia.Migrate.Migration.Core.UserType.TeamSite)
                        || ObjectType.Equals(MelveVia.Migrate.Migration.Core.UserType.UnifiedGroup)
                        || ObjectType.Equals(MelveVia.Migrate.Migration.Core.UserType.Resource)
                        || ObjectType.Equals(MelveVia.Migrate.Migration.Core.UserType.TeamDrive)
                        || ObjectType.Equals(MelveVia.Migrate.Migration.Core.UserType.MicrosoftTeam)
                        || ObjectType.Equals(MelveVia.Migrate.Migration.Core.UserType.GoogleSpace)))
                    {
                        _importName = RemoveInvalidFileSystemCharsRegex.Replace(_importName, azs(266317323)).Replace(' ', '-');
                        return;
                    }

                    // Listed types stay merely trimmed unless a configuration exists and its
                    // import platform is Google Apps.
                    if (_spcConfiguration != null)
                    {
                        if (_spcConfiguration.MigrationPlatformImport.Equals(MigrationPlatformImport.GoogleApps))
                        {
                            // Under a Google Apps import, PublicFolder, TeamSite, UnifiedGroup and
                            // MicrosoftTeam names get the same regex and space cleaning plus
                            // invariant lowercasing. Resource, TeamDrive and GoogleSpace keep the
                            // trimmed name.
                            if (!ObjectType.Equals(MelveVia.Migrate.Migration.Core.UserType.Resource) && !ObjectType.Equals(MelveVia.Migrate.Migration.Core.UserType.TeamDrive) && !ObjectType.Equals(MelveVia.Migrate.Migration.Core.UserType.GoogleSpace))
                            {
                                _importName = RemoveInvalidFileSystemCharsRegex.Replace(_importName, azs(266317323)).Replace(' ', '-').ToLowerInvariant();
                            }
                        }
                    }
                }
            }
        }

        [Ignore]
        public string GroupwisePassword
        {
            // Not mapped from CSV. ParseUser fills it, and the setter stores null as "" after
            // trimming.
            get => _groupwisePassword?.Trim();
            set => _groupwisePassword = value != null ? value.Trim() : string.Empty;
        }


        [Default("")]
        public string GivenName
        {
            get => _givenName?.Trim();
            set => _givenName = value != null ? value.Trim() : string.Empty;
        }

        [CsvHelper.Configuration.Attributes.Ignore]
        public string Name
        {
            // Joins the stored given and family names with the azs(266297407) separator. Both
            // parts are already trimmed by their setters, and an empty part still leaves the
            // separator in place.
            get => this._givenName + azs(266297407) + this._familyName;
        }

        [Default("")]
        public string FamilyName
        {
            get => _familyName?.Trim();
            set => _familyName = value != null ? value.Trim() : string.Empty;
        }

        [Default("")]
        public string Password
        {
            // The setter stores the value as given, null included. Only the getter trims, so
            // WriteUser and AreStringFieldValuesInvalid see the trimmed text, or null.
            get => _password?.Trim();
            set => _password = value;
        }

        [Default("")]
        public string ArchivePath
        {
            // The path setters trim the value and store null as "", so the getters return the
            // stored text directly.
            get => _archivePath;
            set => _archivePath = value != null ? value.Trim() : string.Empty;
        }

        [Default("")]
        public string DocumentsPath
        {
            get => _documentsPath;
            set => _documentsPath = value != null ? value.Trim() : string.Empty;
        }

        [Default("")]
        public string DocumentsDestinationPath
        {
            get => _documentsDestinationPath;
            set => _documentsDestinationPath = value != null ? value.Trim() : string.Empty;
        }

        /// <summary>
        /// Each item flag maps to a CSV column named Migrate plus the item name and defaults as
        /// declared. WriteUser writes each flag only when it differs from the default instance.
        /// </summary>
        [Name("MigrateMail")]
        [Default(true)]
        public bool ProcessMail
        {
            get => _processMail;
            set => _processMail = value;
        }

        [Name("MigrateContacts")]
        [Default(true)]
        public bool ProcessContacts
        {
            get => _processContacts;
            set => _processContacts = value;
        }

        [Name("MigrateChatAttachments")]
        [Default(true)]
        public bool ProcessChatAttachments
        {
            get => _processChatAttachments;
            set => _processChatAttachments = value;
        }

        [Name("MigrateCalendar")]
        [Default(true)]
        public bool ProcessCalendar
        {
            get => _processCalendar;
            set => _processCalendar = value;
        }

        /// <summary>
        /// Read from the CSV column "MigrateDrive". Together with the destination type, this flag
        /// decides CanMigrateDocuments and IsMigrateTypesInParallel.
        /// </summary>
        [Name("MigrateDrive")]
        [Default(false)]
        public bool ProcessDocuments
        {
            get => _processDocuments;
            set => _processDocuments = value;
        }

        [Name("MigrateSites")]
        [Default(false)]
        public bool ProcessSites
        {
            get => _migrateSite;
            set => _migrateSite = value;
        }

        [Name("MigrateTasks")]
        [Default(false)]
        public bool ProcessTasks
        {
            get => _processTasks;
            set => _processTasks = value;
        }

        /// <summary>
        /// Feeds ShouldMigrateTeamToSpace and the channel checks in IsExchangeItemChecked. The
        /// group constructor switches it on for Team-to-Space entries.
        /// </summary>
        [Name("MigrateChannels")]
        [Default(false)]
        public bool ProcessChannels
        {
            get => _processChannels;
            set => _processChannels = value;
        }

        [Name("MigrateGoogleChat")]
        [Default(false)]
        public bool ProcessGoogleChat
        {
            get => _processGoogleChat;
            set => _processGoogleChat = value;
        }

        /// <summary>
        /// Affects only CanParseLinks, and only for the destination types that
        /// IsDocumentOrParseLinkValid accepts.
        /// </summary>
        [Name("MigrateLinksParser")]
        [Default(false)]
        public bool ProcessLinksParser
        {
            get => _processLinksParser;
            set => _processLinksParser = value;
        }

        /// <summary>
        /// This and the other Ignore-marked runtime values below are excluded from CSV, and
        /// WriteUser does not write them.
        /// </summary>
        [Ignore]
        public string BaseArchivePath
        {
            get => _baseArchivePath;
            set => _baseArchivePath = value;
        }

        [Ignore]
        public string OriginalEmail
        {
            get => _originalEmail;
            set => _originalEmail = value;
        }

        [Ignore]
        public bool IsSuspended
        {
            get => _isSuspended;
            set => _isSuspended = value;
        }

        /// <summary>
        /// Read from the CSV column "ExportObjectRef"; the setter stores it trimmed and turns null
        /// into "".
        /// </summary>
        [Name("ExportObjectRef")]
        [Default("")]
        public string ObjectRef
        {
            get => _exportObjectRef;
            set => _exportObjectRef = value != null ? value.Trim() : string.Empty;
        }

        [Default("")]
        public string ImportObjectRef
        {
            get => _importObjectRef;
            set => _importObjectRef = value != null ? value.Trim() : string.Empty;
        }

        [Ignore]
        public bool PreMigrationStepFail
        {
            get => _preMigrationStepFail;
            set => _preMigrationStepFail = value;
        }

        [Name("MigrateNotes")]
        [Default(false)]
        public bool ProcessNotes
        {
            get => _processNotes;
            set => _processNotes = value;
        }

        #endregion

        
        /// <summary>
        /// Called by the group constructor. It is true for a Microsoft Team group exported from
        /// Office 365 into a Google import platform, and it reads _spcConfiguration directly.
        /// </summary>
        private bool IsMicrosoftTeamToSpace(InternalSystemGroup c)
        {
            return c.ExportUserType == MelveVia.Migrate.Migration.Core.UserType.MicrosoftTeam && PlatformHelper.IsGoogleImport(_spcConfiguration.MigrationPlatformImport) && _spcConfiguration.MigrationPlatform == MigrationPlatformExport.Office365;
        }

        #region Methods

        /// <summary>
        /// Tests the destination type only, so a PublicFolder source with a different destination
        /// type returns false.
        /// </summary>
        public bool IsGroupOrPublicFolder()
        {
            return ObjectType == MelveVia.Migrate.Migration.Core.UserType.Group || ObjectType == MelveVia.Migrate.Migration.Core.UserType.PublicFolder;
        }

        /// <summary>
        /// Destination side is a Team or UnifiedGroup; the channel-message check in
        /// IsExchangeItemChecked relies on it.
        /// </summary>
        public bool IsMicrosoftTeamGroupImport()
        {
            return ObjectType == MelveVia.Migrate.Migration.Core.UserType.MicrosoftTeam || ObjectType == MelveVia.Migrate.Migration.Core.UserType.UnifiedGroup;
        }

        /// <summary>
        /// Applies the same test to the source type.
        /// </summary>
        public bool IsMicrosoftTeamGroupExport()
        {
            return ExportObjectType == MelveVia.Migrate.Migration.Core.UserType.MicrosoftTeam || ExportObjectType == MelveVia.Migrate.Migration.Core.UserType.UnifiedGroup;
        }

        /// <summary>
        /// Unlike the private overload, this checks only the stored types, not the configured
        /// platforms.
        /// </summary>
        public bool IsMicrosoftTeamToSpace()
        {
            return ExportObjectType == MelveVia.Migrate.Migration.Core.UserType.MicrosoftTeam && ObjectType == MelveVia.Migrate.Migration.Core.UserType.GoogleSpace;
        }

        public bool IsSpaceToSpace()
        {
            return ExportObjectType == MelveVia.Migrate.Migration.Core.UserType.GoogleSpace && ObjectType == MelveVia.Migrate.Migration.Core.UserType.GoogleSpace;
        }

        /// <summary>
        /// Writes one element only when both names are non-empty; otherwise nothing is written.
        /// NodeId, ImportName and ExportName always appear, and every other attribute appears only
        /// when it differs from DefaultUserConfiguration.
        /// </summary>
        public void WriteUser(XmlWriter writer)
        {
            if (!string.IsNullOrEmpty(ImportName) && !string.IsNullOrEmpty(ExportName))
            {
                writer.WriteStartElement(azs(266277715));
                writer.WriteAttributeString(azs(266278531), NodeId.ToString());
                // The default holds null, so the attribute is written whenever a parent id is set.
                if (ParentNodeId != DefaultUserConfiguration.ParentNodeId)
                    writer.WriteAttributeString(azs(266214574), ParentNodeId != null ? ParentNodeId.ToString() : string.Empty);
                if (ProcessUser != DefaultUserConfiguration.ProcessUser)
                    writer.WriteAttributeString(azs(266228590), ProcessUser.ToString());
                if (IsPriority != DefaultUserConfiguration.IsPriority)
                    writer.WriteAttributeString(azs(266228572), IsPriority.ToString());
                // The type attributes are written before the name attributes, so ParseUser,
                // reading attributes in document order, sets the types before the names are
                // cleaned.
                if (ObjectType != DefaultUserConfiguration.ObjectType)
                    writer.WriteAttributeString(azs(266228557), ObjectType.ToString());
                if (ExportObjectType != DefaultUserConfiguration.ExportObjectType)
                    writer.WriteAttributeString(azs(266228514), ExportObjectType.ToString());
                // Both names are always written here, since an entry with either name empty was
                // skipped above.
                writer.WriteAttributeString(azs(266304749), ImportName);
                writer.WriteAttributeString(azs(266304764), ExportName);
                if (GivenName != DefaultUserConfiguration.GivenName)
                    writer.WriteAttributeString(azs(266228501), GivenName);
                if (FamilyName != DefaultUserConfiguration.FamilyName)
                    writer.WriteAttributeString(azs(266228485), FamilyName);
                if (Password != DefaultUserConfiguration.Password)
                    writer.WriteAttributeString(azs(266228474), Password);
                // Flags are written with bool.ToString, giving "True" or "False", which bool.Parse
                // in ParseUser reads back.
                if (ProcessMail != DefaultUserConfiguration.ProcessMail)
                    writer.WriteAttributeString(azs(266228453), ProcessMail.ToString());
                if (ProcessCalendar != DefaultUserConfiguration.ProcessCalendar)
                    writer.WriteAttributeString(azs(266228443), ProcessCalendar.ToString());
                if (ProcessContacts != DefaultUserConfiguration.ProcessContacts)
                    writer.WriteAttributeString(azs(266228429), ProcessContacts.ToString());
                if (ProcessChatAttachments != DefaultUserConfiguration.ProcessChatAttachments)
                    writer.WriteAttributeString(azs(266228391), ProcessChatAttachments.ToString());
                if (ProcessTasks != DefaultUserConfiguration.ProcessTasks)
                    writer.WriteAttributeString(azs(266228352), ProcessTasks.ToString());
                if (ProcessNotes != DefaultUserConfiguration.ProcessNotes)
                    writer.WriteAttributeString(azs(266228343), ProcessNotes.ToString());
                if (ProcessDocuments != DefaultUserConfiguration.ProcessDocuments)
                    writer.WriteAttributeString(azs(266228330), ProcessDocuments.ToString());
                if (ProcessSites != DefaultUserConfiguration.ProcessSites)
                    writer.WriteAttributeString(azs(266228317), ProcessSites.ToString());
                if (ProcessChannels != DefaultUserConfiguration.ProcessChannels)
                    writer.WriteAttributeString(azs(266228272), ProcessChannels.ToString());
                if (ProcessGoogleChat != DefaultUserConfiguration.ProcessGoogleChat)
                    writer.WriteAttributeString(azs(266228266), ProcessGoogleChat.ToString());
                // Paths and references are compared with their default of "", so only non-empty
                // values appear.
                if (ArchivePath != DefaultUserConfiguration.ArchivePath)
                    writer.WriteAttributeString(azs(266228226), ArchivePath);
                if (DocumentsPath != DefaultUserConfiguration.DocumentsPath)
                    writer.WriteAttributeString(azs(266228208), DocumentsPath);
                if (DocumentsDestinationPath != DefaultUserConfiguration.DocumentsDestinationPath)
                    writer.WriteAttributeString(azs(266228196), DocumentsDestinationPath);
                if (ObjectRef != DefaultUserConfiguration.ObjectRef)
                    writer.WriteAttributeString(azs(266228167), ObjectRef.ToString());
                if (ImportObjectRef != DefaultUserConfiguration.ImportObjectRef)
                    writer.WriteAttributeString(azs(266228151), ImportObjectRef.ToString());
                if (ProcessLinksParser != DefaultUserConfiguration.ProcessLinksParser)
                    writer.WriteAttributeString(azs(266228137), ProcessLinksParser.ToString());
                writer.WriteEndElement();
            }
        }

        public override string ToString()
        {
            StringBuilder msg = new StringBuilder();
            // Produces the export name, the azs(266228102) separator and the export type, then a
            // comma, then the import name, the separator and the import type.
            msg.Append(this.ExportName + azs(266228102) + ExportObjectType.ToString());
            msg.Append(',');
            msg.Append(this.ImportName + azs(266228102) + this.ObjectType.ToString());
            return msg.ToString();
        }

        /// <summary>
        /// Applies each attribute of the current element through the property setters, in document
        /// order. Empty values and unknown names are skipped, which leaves the property as it was.
        /// </summary>
        public void ParseUser(XmlReader reader)
        {
            while (reader.MoveToNextAttribute())
            {
                if (!string.IsNullOrEmpty(reader.Value))
                {
                    string name = reader.Name;
                    if (name == azs(266214574))
                    {
                        try
                        {
                            // A value that is not a GUID throws InvalidDataValueException with the
                            // value. A valid one is normalized by Guid.ToString, so a braced
                            // upper-case GUID becomes the plain lowercase hyphenated form.
                            ParentNodeId = string.IsNullOrEmpty(reader.Value) ? string.Empty : new Guid(reader.Value).ToString();
                        }
                        catch
                        {
                            throw new InvalidDataValueException(string.Format(azs(266228032), reader.Value));
                        }
                    }
                    else if (name == azs(266228590))
                    {
                        // bool.Parse accepts "true" or "false" in any case and throws
                        // FormatException otherwise. The same applies to every flag parsed below.
                        ProcessUser = bool.Parse(reader.Value);
                    }
                    else if (name == azs(266228572))
                    {
                        IsPriority = bool.Parse(reader.Value);
                    }
                    else if (name == azs(266278531))
                    {
                        try
                        {
                            // Same GUID check and normalization as the parent id, with its own
                            // error message.
                            NodeId = new Guid(reader.Value).ToString();
                        }
                        catch (Exception)
                        {
                            throw new InvalidDataValueException(string.Format(azs(266228069), reader.Value));
                        }
                    }
                    else if (name == azs(266299090))
                    {
                        // This attribute sets both names. Each setter applies its own case and
                        // character rules, so the two can still end up different.
                        ImportName = reader.Value;
                        ExportName = reader.Value;
                    }
                    else if (name == azs(266304749))
                    {
                        ImportName = reader.Value;
                    }
                    else if (name == azs(266304764))
                    {
                        ExportName = reader.Value;
                    }
                    else if (name == azs(266228501))
                    {
                        GivenName = reader.Value;
                    }
                    else if (name == azs(266228485))
                    {
                        FamilyName = reader.Value;
                    }
                    else if (name == azs(266228474))
                    {
                        Password = reader.Value;
                    }
                    else if (name == azs(266228453))
                    {
                        ProcessMail = bool.Parse(reader.Value);
                    }
                    else if (name == azs(266228429))
                    {
                        ProcessContacts = bool.Parse(reader.Value);
                    }
                    else if (name == azs(266228391))
                    {
                        ProcessChatAttachments = bool.Parse(reader.Value);
                    }
                    else if (name == azs(266228443))
                    {
                        ProcessCalendar = bool.Parse(reader.Value);
                    }
                    else if (name == azs(266228352))
                    {
                        ProcessTasks = bool.Parse(reader.Value);
                    }
                    else if (name == azs(266228343))
                    {
                        ProcessNotes = bool.Parse(reader.Value);
                    }
                    else if (name == azs(266228330))
                    {
                        ProcessDocuments = bool.Parse(reader.Value);
                    }
                    else if (name == azs(266228272))
                    {
                        ProcessChannels = bool.Parse(reader.Value);
                    }
                    else if (name == azs(266228317))
                    {
                        ProcessSites = bool.Parse(reader.Value);
                    }
                    else if (name == azs(266228266))
                    {
                        ProcessGoogleChat = bool.Parse(reader.Value);
                    }
                    else if (name == azs(266228226))
                    {
                        ArchivePath = reader.Value;
                    }
                    else if (name == azs(266228208))
                    {
                        DocumentsPath = reader.Value;
                    }
                    else if (name == azs(266228196))
                    {
                        DocumentsDestinationPath = reader.Value;
                    }
                    else if (name == azs(266228109))
                    {
                        GroupwisePassword = reader.Value;
                    }
                    else if (name == azs(266228557))
                    {
                        // Enum.Parse is case-sensitive here and throws ArgumentException for an
                        // unknown name.
                        ObjectType = (UserType)Enum.Parse(typeof(UserType), reader.Value);
                    }
                    else if (name == azs(266228514))
                    {
                        ExportObjectType = (UserType)Enum.Parse(typeof(UserType), reader.Value);
                    }
                    else if (name == azs(266228167))
                    {
                        ObjectRef = reader.Value;
                    }
                    else if (name == azs(266228151))
                    {
                        _importObjectRef = reader.Value;
                    }
                    else if (name == azs(266228137))
                    {
                        ProcessLinksParser = bool.Parse(reader.Value);
                    }
                }
            }
        }

        #region Document/Parse Link

        /// <summary>
        /// Documents and links apply to User, TeamSite, TeamDrive, MicrosoftTeam, UnifiedGroup and
        /// GoogleSpace destinations, and not to Group, PublicFolder or Resource.
        /// </summary>
        private bool IsDocumentOrParseLinkValid()
        {
            return ObjectType == MelveVia.Migrate.Migration.Core.UserType.User || ObjectType == MelveVia.Migrate.Migration.Core.UserType.TeamSite ||
                   ObjectType == MelveVia.Migrate.Migration.Core.UserType.TeamDrive || ObjectType == MelveVia.Migrate.Migration.Core.UserType.MicrosoftTeam ||
                   ObjectType == MelveVia.Migrate.Migration.Core.UserType.UnifiedGroup || ObjectType == MelveVia.Migrate.Migration.Core.UserType.GoogleSpace;
        }

        /// <summary>
        /// For example, a Group entry with ProcessDocuments true still returns false.
        /// </summary>
        public bool CanMigrateDocuments()
        {
            return IsDocumentOrParseLinkValid() && ProcessDocuments;
        }
        public bool CanParseLinks()
        {
            return IsDocumentOrParseLinkValid() && ProcessLinksParser;
        }

        #endregion
        /// <summary>
        /// Checks the text fields in a fixed order and stops at the first one StringUtil rejects,
        /// reporting it under the same key its XML attribute uses. It returns false with a null
        /// name when every field passes.
        /// </summary>
        public bool AreStringFieldValuesInvalid(out string invalidFieldName)
        {
            invalidFieldName = null;
            if (!StringUtil.IsXmlCompatibleString(ImportName))
            {
                invalidFieldName = azs(266304749);
                return true;
            }

            if (!StringUtil.IsXmlCompatibleString(ExportName))
            {
                invalidFieldName = azs(266304764);
                return true;
            }

            if (!StringUtil.IsXmlCompatibleString(GivenName))
            {
                invalidFieldName = azs(266228501);
                return true;
            }

            if (!StringUtil.IsXmlCompatibleString(FamilyName))
            {
                invalidFieldName = azs(266228485);
                return true;
            }

            if (!StringUtil.IsXmlCompatibleString(Password))
            {
                invalidFieldName = azs(266228474);
                return true;
            }

            if (!StringUtil.IsXmlCompatibleString(DocumentsPath))
            {
                invalidFieldName = azs(266228208);
                return true;
            }

            if (!StringUtil.IsXmlCompatibleString(DocumentsDestinationPath))
            {
                invalidFieldName = azs(266228196);
                return true;
            }

            if (!StringUtil.IsXmlCompatibleString(ArchivePath))
            {
                invalidFieldName = azs(266228226);
                return true;
            }

            if (!StringUtil.IsXmlCompatibleString(ObjectRef))
            {
                invalidFieldName = azs(266228167);
                return true;
            }

            if (!StringUtil.IsXmlCompatibleString(ImportObjectRef))
            {
                invalidFieldName = azs(266228151);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks whether configuration and user flag are set for atleast one exchange item to process.
        /// </summary>
        /// <returns>True if one of exchange field is set.</returns>
        public bool IsExchangeItemChecked(Configuration configuration, bool isImport)
        {
            // Any one item flag is enough; otherwise the channel and chat helpers decide. For
            // example, with every item flag off, a User destination with channels on returns true
            // when isImport is true.
            return ProcessCalendar || ProcessContacts || ProcessMail || ProcessNotes || ProcessTasks || IsMigrateMessageExchangeOrNotOffice365ToGoogleChat(configuration, isImport)
                   || IsMigrateMessageAsGoogleChat(isImport) || IsGoogleChatExportOnly(configuration);
        }

        private bool IsMigrateMessageAsGoogleChat(bool isImport)
        {
            // During import, a User destination with channels on counts as having item work.
            return isImport && ProcessChannels && this.ObjectType == MelveVia.Migrate.Migration.Core.UserType.User;
        }

        /// <summary>
        /// Check migrate message task
        /// </summary>
        private bool IsMigrateMessageExchangeOrNotOffice365ToGoogleChat(Configuration c, bool isImport)
        {
            // A Team or UnifiedGroup destination with channels on counts only when channel
            // messages are exported as Email or EmailDocument.
            return isImport && IsMicrosoftTeamGroupImport() &&
                   ProcessChannels && (c.ExportChannelMessageType == ExportChatMessage.EmailDocument || c.ExportChannelMessageType == ExportChatMessage.Email);
        }

        /// <summary>
        /// Is process chat Get only config
        /// </summary>
        public bool IsGoogleChatExportOnly(Configuration configuration)
        {
            // Only User or Group sources from GoogleAppsMigration or GoogleVault with mail off
            // defer to GoogleExportMigrateChats; every other case returns false.
            if (ExportObjectType == MelveVia.Migrate.Migration.Core.UserType.User || ExportObjectType == MelveVia.Migrate.Migration.Core.UserType.Group)
            {
                if (configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration ||
                    configuration.MigrationPlatform == MigrationPlatformExport.GoogleVault)
                {
                    if (!ProcessMail)
                    {
                        return configuration.GoogleExportMigrateChats;
                    }
                }
            }

            return false;
        }

        public bool IsMigrateTypesInParallel()
        {
            // True when documents run alongside at least one other item type; ChatAttachments and
            // LinksParser are not counted. For example, documents plus contacts gives true, while
            // documents alone gives false.
            return ProcessDocuments && (ProcessMail || ProcessContacts || ProcessCalendar || ProcessTasks || ProcessNotes || ProcessSites || ProcessChannels || ProcessGoogleChat);
        }

        /// <summary>
        /// Don't migrate team of google supported import only
        /// </summary>
        public bool ShouldMigrateTeamToSpace(MigrationPlatformImport migrationPlatformImport, MigrationPlatformExport migrationPlatformExport)
        {
            // Anything other than a Microsoft Team exported from Office 365 to a Google import
            // platform is allowed.
            if (!PlatformHelper.IsGoogleImport(migrationPlatformImport) || migrationPlatformExport != MigrationPlatformExport.Office365 ||
                ExportObjectType != MelveVia.Migrate.Migration.Core.UserType.MicrosoftTeam)
            {
                return true;
            }

            // Such a Team sent to a destination other than GoogleSpace or TeamDrive is also
            // allowed, so only those two types reach the check below.
            if (ObjectType != MelveVia.Migrate.Migration.Core.UserType.GoogleSpace && ObjectType != MelveVia.Migrate.Migration.Core.UserType.TeamDrive)
            {
                return true;
            }

            // If object type is space, only migrate if channel is enabled
            return ObjectType == MelveVia.Migrate.Migration.Core.UserType.GoogleSpace && ProcessChannels ||
                   // If object type is drive, migrate anyway
                   ObjectType == MelveVia.Migrate.Migration.Core.UserType.TeamDrive;
        }

        #endregion
    }
}
