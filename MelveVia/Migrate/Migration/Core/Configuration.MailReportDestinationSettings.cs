/*
 * Holds a group of migration options on the partial Configuration class as auto-properties with no
 * logic of their own. Each option carries attributes that give its display name, its group heading
 * and a numeric value for reporting. Most options also carry a readiness key and prefix key, and a
 * tag for a source or destination platform. The one exception is NotificationEmailAddresses: each
 * read merges MigratingUserEmailAddresses into the stored list. Apart from that, the properties
 * share no state and need no particular order of calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.MigrationReadiness;

namespace MelveVia.Migrate.Migration.Core
{
    public partial class Configuration
    {
        #region Contacts Options

        /// <summary>
        /// Sits in the Contacts region, but its layout value 545.1f falls between PstEncoding's
        /// 545f and GoogleDelegates' 548f in the same "Source Platform Migration Settings" group.
        /// </summary>
        [MigrationReadiness("Settings_ExcludeGroupGALContactAliases", "Settings_Prefix_Contact")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Exclude Contact Aliases", "Source Platform Migration Settings", 545.1f) ]
        public bool ExcludeGroupGALContactAliases { get; set; }

        #endregion

        #region Emails Options

        /// <summary>
        /// Unlike most settings in this file, none of the five Pst-tagged options here has a
        /// MigrationReadiness attribute. The bools start false and the string and list start null.
        /// </summary>
        [GlobalSetting]
        [Pst]
        [ReportingLayout("AutoGenerate Missing MessageIds", "Source Platform Migration Settings", 541f) ]
        public bool PstAutoGenMissingMessageIds { get; set; }

        [GlobalSetting]
        [Pst]
        [ReportingLayout("Allow Duplicate Messages", "Source Platform Migration Settings", 542f) ]
        public bool PstAllowDuplicateMessages { get; set; }

        [GlobalSetting]
        [Pst]
        [ReportingLayout("Migrate Drafts", "Source Platform Migration Settings", 543f) ]
        public bool PstAllowDrafts { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null until assigned. Code reading it must handle null as
        /// well as an empty list.
        /// </summary>
        [GlobalSetting]
        [Pst]
        [ReportingLayout("Excluded Item Classes", "Source Platform Migration Settings", 544f)]
        public List<string> PstExcludedItemTypes { get; set; }

        [GlobalSetting]
        [Pst]
        [ReportingLayout("Pst Encoding", "Source Platform Migration Settings", 545f) ]
        public string PstEncoding { get; set; }

        /// <summary>
        /// Has no platform tag and is grouped under "Address Replacements" at 120f, well apart from
        /// the 54x–55x source options declared around it.
        /// </summary>
        [MigrationReadiness("Settings_ReplaceDomainAddresses", "Settings_Prefix_Address_Replacement")]
        [GlobalSetting]
        [ReportingLayout("Replace Usernames", "Address Replacements", 120f) ]
        public bool ReplaceDomainAddresses { get; set; }
        

        /// <summary>
        /// GoogleDelegates and ExchangeWsDelegates share the display name "Migrate Account
        /// Delegates" and the same group. Only the platform attribute and the values 548f and 550f
        /// tell them apart. The same holds for the signature pair (549f, 551f) and the
        /// out-of-office pair (552f, 553f).
        /// </summary>
        [MigrationReadiness("Settings_GoogleDelegates", "Settings_Prefix_Other")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Migrate Account Delegates", "Source Platform Migration Settings", 548f) ]
        public bool GoogleDelegates { get; set; }


        [MigrationReadiness("Settings_GoogleSignatures", "Settings_Prefix_Other")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Migrate Signatures", "Source Platform Migration Settings", 549f) ]
        public bool GoogleSignatures { get; set; }

        [MigrationReadiness("Settings_ExchangeWsDelegates", "Settings_Prefix_User")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Migrate Account Delegates", "Source Platform Migration Settings", 550f) ]
        public bool ExchangeWsDelegates { get; set; }

        [MigrationReadiness("Settings_ExchangeWsSignatures", "Settings_Prefix_User")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Migrate Signatures", "Source Platform Migration Settings", 551f) ]
        public bool ExchangeWsSignatures { get; set; }

        [MigrationReadiness("Settings_ExchangeWsOutOfOffice", "Settings_Prefix_User")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Migrate Out Of Office", "Source Platform Migration Settings", 552f) ]
        public bool ExchangeWsOutOfOffice { get; set; }

        /// <summary>
        /// The value 552.1f places this option between ExchangeWsOutOfOffice at 552f and
        /// GoogleOutOfOffice at 553f.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeWsMigrateNonOrganizerAttendeeStatus", "Settings_Prefix_Calendar")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Migrate Attendee Status", "Source Platform Migration Settings", 552.1f) ]
        public bool ExchangeWsMigrateNonOrganizerAttendeeStatus { get; set; }

        [MigrationReadiness("Settings_GoogleOutOfOffice", "Settings_Prefix_Other")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Migrate Out Of Office", "Source Platform Migration Settings", 553f) ]
        public bool GoogleOutOfOffice { get; set; }

        [MigrationReadiness("Settings_GoogleForwarding", "Settings_Prefix_Other")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Migrate Forwarding Settings", "Source Platform Migration Settings", 554f) ]
        public bool GoogleForwarding { get; set; }

        [MigrationReadiness("Settings_GooglePopSettings", "Settings_Prefix_Other")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Google Pop Settings", "Source Platform Migration Settings", 555f) ]
        public bool GooglePopSettings { get; set; }

        [MigrationReadiness("Settings_GoogleImapSettings", "Settings_Prefix_Other")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Migrate Imap Settings", "Source Platform Migration Settings", 556f) ]
        public bool GoogleImapSettings { get; set; }
        
        [MigrationReadiness("Settings_GoogleNicknames", "Settings_Prefix_Other")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Migrate Nicknames", "Source Platform Migration Settings", 557f) ]
        public bool GoogleNicknames { get; set; }

        /// <summary>
        /// A plain string that is null unless set. Its value is 559f, and no option in this file
        /// uses 558f.
        /// </summary>
        [MigrationReadiness("Settings_GoogleExportGmailApiFilter", "Settings_Prefix_Email")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Google Export Gmail Api Filter", "Source Platform Migration Settings", 559f) ]
        public string GoogleExportGmailApiFilter { get; set; }

        #endregion

        #region Reports Options

        /// <summary>
        /// Shares its readiness prefix with ProduceInProgressCsvReports, but the two go to
        /// different layout groups: "Reports" here and "Output Options" there.
        /// </summary>
        [MigrationReadiness("Settings_ProduceReports", "Settings_Prefix_Reporting")]
        [GlobalSetting]
        [ReportingLayout("Create Migration Report", "Reports", 560f)]
        public bool ProduceReports { get; set; }

        [MigrationReadiness("Settings_ProduceInProgressCsvReports", "Settings_Prefix_Reporting")]
        [GlobalSetting]
        [ReportingLayout("Produce In Progress Csv Reports", "Output Options", 561f) ]
        public bool ProduceInProgressCsvReports { get; set; }

        /// <summary>
        /// The property has the same name as its type. Inside this class, C# resolves an expression
        /// like ReportFormatType.Member to either the enum type or the property depending on the
        /// member found. This option has no readiness attribute.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Report Format", "Reports", 564f) ]
        public ReportFormatType ReportFormatType { get; set; }

        /// <summary>
        /// CustomImagePath and CustomReportTitle are plain strings with no default, so they are
        /// null until assigned.
        /// </summary>
        [MigrationReadiness("Settings_CustomImagePath", "Settings_Prefix_Reporting")]
        [GlobalSetting]
        [ReportingLayout("Image Path", "Reports Customisation", 565f) ]
        public string CustomImagePath { get; set; }

        [MigrationReadiness("Settings_CustomReportTitle", "Settings_Prefix_Reporting")]
        [GlobalSetting]
        [ReportingLayout("Report Title", "Reports Customisation", 566f) ]
        public string CustomReportTitle { get; set; }

        #endregion

        #region Notification

        [GlobalSetting]
        [ReportingLayout("Notification Send Email", "Notification Settings", 567f) ]
        public bool NotificationSendEmail { get; set; }

        /// <summary>
        /// The only setting marked Sanitize = true. Reads and writes use different values: the
        /// setter stores the list as given, while the getter may return a merged copy. A round trip
        /// of get then set can therefore persist the migrating user's address into the stored list.
        /// </summary>
        [GlobalSetting(Sanitize = true)]
        [ReportingLayout("Notification Email Addresses", "Notification Settings", 568f) ]
        public List<string> NotificationEmailAddresses
        {
            get
            {

                // When MigratingUserEmailAddresses is null, the getter returns the stored field
                // itself, which may be null. In that case callers share and can mutate the same
                // instance the setter received.
                if (MigratingUserEmailAddresses != null)
                {
                    // A null stored list counts as empty. The HashSet uses the default
                    // case-sensitive string comparer, so duplicates collapse only when they match
                    // exactly. For example, stored ["a@x", "b@x", "a@x"] with migrating "c@x"
                    // yields three entries, while "A@x" and "a@x" would both be kept.
                    var addressSet = new HashSet<string>(_notificationEmailAddresses ?? new List<string>()) { MigratingUserEmailAddresses };
                    // Each read builds a new list, so adding to the result does not change the
                    // stored value. HashSet enumeration order is not guaranteed, so neither is
                    // entry order.
                    return addressSet.ToList();
                }
                return _notificationEmailAddresses;
            }
            // Stores the reference unchanged, including null. No merging or de-duplication happens
            // on assignment.
            set { _notificationEmailAddresses = value; }
        }

        /// <summary>
        /// Holds a single string that the getter adds as one element. A value containing several
        /// addresses stays one entry and is not split.
        /// </summary>
        public string MigratingUserEmailAddresses { get; set; }

        #endregion

        #region Formatting

        /// <summary>
        /// Declared in the Formatting region, but its layout group is "Source Platform Migration
        /// Settings" at 142f, and it carries the Pst tag.
        /// </summary>
        [MigrationReadiness("Settings_CategoryLabels", "Settings_Prefix_Email")]
        [GlobalSetting]
        [Pst]
        [ReportingLayout("Category Labels", "Source Platform Migration Settings", 142f) ]
        public bool CategoryLabels { get; set; }

        #endregion

        #region Destination Options

        /// <summary>
        /// The only MigrationReadiness attribute here with just a key; every other one also passes
        /// a prefix key.
        /// </summary>
        [MigrationReadiness("Settings_ModifySentAddress")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Modify Sent Address", "Destination Platform Migration Settings", 203f) ]
        public bool ModifySentAddress { get; set; }

        /// <summary>
        /// The initializer 0 equals the int default, so it changes nothing at construction.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeWsMaxMessageSize", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Max Message Size", "Destination Platform Migration Settings", 219f) ]
        public int ExchangeWsMaxMessageSize { get; set; } = 0;

        [MigrationReadiness("Settings_ExchangeWsTrimOversizedHeaders", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Trim Oversized Message Headers", "Destination Platform Migration Settings", 219.5f)]
        public bool ExchangeWsTrimOversizedHeaders { get; set; }

        /// <summary>
        /// One of three time zone options with different types: this export setting and
        /// Exchange2010WsTimeZone are strings, while Exchange2007WsTimeZone is a StandardTimeZone.
        /// </summary>
        [MigrationReadiness("Settings_Exchange2007WsExportTimeZone", "Settings_Prefix_Calendar")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Exchange 2007 Calendar TimeZone", "Source Platform Migration Settings", 570f) ]
        public string Exchange2007WsExportTimeZone { get; set; }

        /// <summary>
        /// Has no MigrationReadiness attribute, unlike the time zone options on either side of it.
        /// </summary>
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Use Destination Calendar Timezone", "Source Platform Migration Settings", 570.5f) ]
        public bool ExchangeWsUseCalendarTimezone { get; set; }

        /// <summary>
        /// StandardTimeZone starts at its own default value, whereas the two string time zone
        /// options start null.
        /// </summary>
        [MigrationReadiness("Settings_Exchange2007WsTimeZone", "Settings_Prefix_Calendar")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Exchange 2007 TimeZone", "Destination Platform Migration Settings", 571f) ]
        public StandardTimeZone Exchange2007WsTimeZone { get; set; }

        [MigrationReadiness("Settings_Exchange2010WsTimeZone", "Settings_Prefix_Calendar")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Exchange 2010/Office 365 Calendar TimeZone", "Destination Platform Migration Settings", 572f) ]
        public string Exchange2010WsTimeZone { get; set; }

        /// <summary>
        /// Shares the public-folders readiness prefix with ExchangeWsNestedPublicName, which
        /// supplies the folder name.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeWsNestPublic", "Settings_Prefix_Public_Folders")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Nest Public Folders", "Destination Platform Migration Settings", 573f) ]
        public bool ExchangeWsNestPublic { get; set; }

        [MigrationReadiness("Settings_ExchangeWsStripReceivedHeaders", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Remove Received Headers", "Destination Platform Migration Settings", 574.2f) ]
        public bool ExchangeWsStripReceivedHeaders { get; set; }

        /// <summary>
        /// The only option in this file in the "Destination Platform Server Settings" group.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeUseChunkedWebRequests", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Use Chunked HTTP Web Requests", "Destination Platform Server Settings", 574.3f) ]
        public bool ExchangeUseChunkedWebRequests { get; set; }

        /// <summary>
        /// Starts at the default value of RecoverableItemsDestination, since it has no initializer.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeWsRecoverableItemsDestination", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Recoverable Items Destination", "Destination Platform Migration Settings", 574.4f) ]
        public RecoverableItemsDestination ExchangeWsRecoverableItemsDestination { get; set; }

        /// <summary>
        /// The included and excluded item class lists both start null. Their values 573.5f and 574f
        /// sit among the public-folder and header options.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeWsIncludedItemTypes", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Included Item Classes", "Source Platform Migration Settings", 573.5f)]
        public List<string> ExchangeWsIncludedItemTypes { get; set; }

        /// <summary>
        /// Lies between the excluded list at 574f and the header trimming at 574.2f via 574.1f
        /// SMIME and 574.5f here, mixing source and destination groups in one numeric run.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeWsLogExcludedItems", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Log Excluded Items", "Source Platform Migration Settings", 574.5f)]
        public bool ExchangeWsLogExcludedItems { get; set; }

        [MigrationReadiness("Settings_ExchangeWsExcludedItemTypes", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Excluded Item Classes", "Source Platform Migration Settings", 574f)]
        public List<string> ExchangeWsExcludedItemTypes { get; set; }

        [MigrationReadiness("Settings_ExchangeWsMigrateSmimeUnmodified", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Migrate SMIME Signed Messages Without Modification", "Source Platform Migration Settings", 574.1f)]
        public bool ExchangeWsMigrateSmimeUnmodified { get; set; }

        /// <summary>
        /// The property initializer runs at construction, so this name is set even while
        /// ExchangeWsNestPublic is false.
        /// </summary>
        [MigrationReadiness("Settings_ExchangeWsNestedPublicName", "Settings_Prefix_Public_Folders")]
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Nested Public Folder Name", "Destination Platform Migration Settings", 575f) ]
        public string ExchangeWsNestedPublicName { get; set; } = "Migrated Public Folders";

        /// <summary>
        /// Has no readiness attribute. Its value 578f is the same as ArchiveFolderStructure's,
        /// although the two are in different groups.
        /// </summary>
        [GlobalSetting]
        [ExchangeWs]
        [ReportingLayout("Create Users", "Destination Platform Migration Settings", 578f) ]
        public bool ExchangeWsCreateUsers { get; set; }

        /* IMAP OPTIONS */

        [MigrationReadiness("Settings_ImapAutoMessageIds", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ImapCategory]
        [ReportingLayout("Imap Auto MessageIds", "Source Platform Migration Settings", 576f) ]
        public bool ImapAutoMessageIds { get; set; }

        /// <summary>
        /// A string that is null by default, tagged ImapCategory like the other IMAP options.
        /// </summary>
        [MigrationReadiness("Settings_ImapRemovePrefix", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ImapCategory]
        [ReportingLayout("Imap Remove Prefix", "Source Platform Migration Settings", 577f) ]
        public string ImapRemovePrefix { get; set; }

        /// <summary>
        /// A list of NameValueStringPair that is null until set. Its value 178.5f, and 179f for the
        /// next option, sit far below the 576f–577.5f values of the other IMAP options.
        /// </summary>
        [MigrationReadiness("Settings_ImapReplacementStrings", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ImapCategory]
        [ReportingLayout("IMAP Replacement Strings", "Source Platform Migration Settings", 178.5f)]
        public List<NameValueStringPair> ImapReplacementStrings { get; set; }

        /// <summary>
        /// Null by default, like the other list-valued options in this file.
        /// </summary>
        [MigrationReadiness("Settings_ImapSpecialFolderNames", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ImapCategory]
        [ReportingLayout("IMAP Special Folder Names", "Source Platform Migration Settings", 179f)]
        public List<string> ImapSpecialFolderNames { get; set; }

        [MigrationReadiness("Settings_ImapIgnoreSearchDateRange", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ImapCategory]
        [ReportingLayout("Imap Ignore Search Date Range", "Source Platform Migration Settings", 577.5f) ]
        public bool ImapIgnoreSearchDateRange { get; set; }

        /// <summary>
        /// Has no platform tag, and its value 135f places it apart from the 578f–583f run in the
        /// same "Email Options" group.
        /// </summary>
        [MigrationReadiness("Settings_MessageHeadersOnly", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ReportingLayout("Message Headers Only", "Email Options", 135f) ]
        public bool MessageHeadersOnly { get; set; }

        [MigrationReadiness("Settings_ArchiveFolderStructure", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ReportingLayout("Archive Folder Structure", "Email Options", 578f) ]
        public bool ArchiveFolderStructure { get; set; }

        /// <summary>
        /// Pairs with the ArchiveFolderStructure bool and starts null.
        /// </summary>
        [MigrationReadiness("Settings_ArchiveFolderStructureName", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ReportingLayout("Archive Folder Structure Name", "Email Options", 579f) ]
        public string ArchiveFolderStructureName { get; set; }

        /// <summary>
        /// A string with no default, placed at 579.5f between the archive name and
        /// LabelModifiedMessages.
        /// </summary>
        [MigrationReadiness("Settings_PrivateChatTopLevelFolderName", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ReportingLayout("Private Chat Top Level Folder Name", "Email Options", 579.5f) ]
        public string PrivateChatTopLevelFolderName { get; set; }

        [MigrationReadiness("Settings_LabelModifiedMessages", "Settings_Prefix_Email")]
        [GlobalSetting]
        [ReportingLayout("Label Modified Messages", "Email Options", 580f) ]
        public bool LabelModifiedMessages { get; set; }

        /// <summary>
        /// Starts as "modified", so a label is present even when LabelModifiedMessages is false.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Modified Messages Label", "Email Options", 581f) ]
        public string ModifiedMessagesLabel { get; set; } = "modified";

        /// <summary>
        /// The explicit initializer makes a new Configuration start with Auto_Detect, whatever the
        /// enum's zero value is.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Intermediate Mail Storage Location", "Email Options", 582f) ]
        public IntermediateMailStorage MailStorage { get; set; } = IntermediateMailStorage.Auto_Detect;

        /// <summary>
        /// Has no readiness attribute or platform tag.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Migrate Deleted Items To Litigation Hold", "Email Options", 583f) ]
        public bool MigrateDeletedItemsToLitigationHold { get; set; }

        #endregion

        #region Global Settings

        /// <summary>
        /// The TimePeriod starts at its type's default, since there is no initializer.
        /// </summary>
        [MigrationReadiness("Settings_AutoCancelPeriod", "Settings_Prefix_System")]
        [GlobalSetting]
        [ReportingLayout("Auto Cancel Period", "General Settings", 5.5f) ]
        public TimePeriod AutoCancelPeriod { get; set; }
        
        /// <summary>
        /// Declared before ValidateSSLCertificates, but its value 8f is higher than that option's
        /// 7f. Neither has a platform tag.
        /// </summary>
        [GlobalSetting]
        [ReportingLayout("Encrypt Passwords", "General Settings", 8f) ]
        public bool EncryptPasswords { get; set; }

        [MigrationReadiness("Settings_ValidateSSLCertificates", "Settings_Prefix_System")]
        [GlobalSetting]
        [ReportingLayout("Validate SSL Certificates", "General Settings", 7f) ]
        public bool ValidateSSLCertificates { get; set; }

        #endregion

        #region Documents Conversion

        /// <summary>
        /// Tagged GoogleApps and grouped under "Destination Platform Migration Settings" at 214f,
        /// next to the 203f and 219f destination options.
        /// </summary>
        [MigrationReadiness("Settings_DocumentsConvertText", "Settings_Prefix_Document_Conversion")]
        [GlobalSetting]
        [GoogleApps]
        [ReportingLayout("Convert Text", "Destination Platform Migration Settings", 214f) ]
        public bool DocumentsConvertText { get; set; }

        #endregion
    }
}
