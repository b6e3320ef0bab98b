/*
 * Holds deprovisioning settings for a migration run as get/set properties over private fields,
 * each property tagged with DeprovisioningAttribute. MapStandardMailLabel is the only logic here.
 * It searches the caller-supplied MailMappingLabels first and the built-in
 * _defaultMailMappingLabels second, so entries loaded into MailMappingLabels override the defaults
 * name by name. Setters store values without checks. The list properties start as empty lists
 * rather than null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.ConfigSection
{
    /// <summary>
    /// Has no constructor logic; all state comes from field initializers and setters.
    /// </summary>
    public class Deprovisioning
    {
        private bool _enabled;
        private bool _applyPermissions;
        private bool _restoreToOriginalFileType;
        private string _googleMailLabel;
        private bool _googleMailIncludeSpamTrash;
        /// <summary>
        /// Declared without a modifier, so it is private like the other fields; it starts empty, so
        /// ExcludedDriveFolders reads null only if a caller assigns null.
        /// </summary>
        List<string> _excludedDriveFolders = new List<string>();
        private string _googleEmailApiQuery;
        private string _googleDriveApiQuery;
        private string _googleCalendarName;
        private string _googleContactsLabel;
        private string _googleDocumentsFolderName;
        private string _officeMailFolderName;
        private string _officeMailQuery;
        private string _officeCalendarFolderName;
        private string _officeContactsFolderName;
        private string _officeDriveFolderName;
        private bool _officeDriveOnlyShared;

        /// <summary>
        /// Caller-supplied Name/Value pairs consulted before the defaults. An entry here hides any
        /// default with the same name, ignoring case, even when its Value is blank.
        /// </summary>
        private List<NameValueStringPair> _mailMappingLabels = new List<NameValueStringPair>();

        /// <summary>
        /// Eight fallback pairs, searched only when MailMappingLabels has no entry with the
        /// requested name; no property exposes this list, so outside code cannot replace it.
        /// </summary>
        private List<NameValueStringPair> _defaultMailMappingLabels =
            new List<NameValueStringPair>()
            {
                new NameValueStringPair() { Name = el.azs(266281661), Value = el.azs(266281641) },
                new NameValueStringPair() { Name = el.azs(266281621), Value = el.azs(266281607) },
                new NameValueStringPair() { Name = el.azs(266281585), Value = el.azs(266281569) },
                new NameValueStringPair() { Name = el.azs(266281553), Value = el.azs(266281564) },
                new NameValueStringPair() { Name = el.azs(266281547), Value = el.azs(266281527) },
                new NameValueStringPair() { Name = el.azs(266281507), Value = el.azs(266281518) },
                new NameValueStringPair() { Name = el.azs(266281493), Value = el.azs(266281473) },
                new NameValueStringPair() { Name = el.azs(266281485), Value = el.azs(266281470) }
            };

        /// <summary>
        /// Not read by any code in this class; like the other lists, it starts empty.
        /// </summary>
        private List<NameValueStringPair> _chatSpacesToFoldersMapping = new List<NameValueStringPair>();

        public Deprovisioning()
        {
        }

        [DeprovisioningAttribute]
        public bool Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        [DeprovisioningAttribute]
        public bool ApplyPermissions
        {
            get => _applyPermissions;
            set => _applyPermissions = value;
        }

        [DeprovisioningAttribute]
        public bool RestoreToOriginalFileType
        {
            get => _restoreToOriginalFileType;
            set => _restoreToOriginalFileType = value;
        }

        [DeprovisioningAttribute]
        public string GoogleMailLabel
        {
            get => _googleMailLabel;
            set => _googleMailLabel = value;
        }

        [DeprovisioningAttribute]
        public bool GoogleMailIncludeSpamTrash
        {
            get => _googleMailIncludeSpamTrash;
            set => _googleMailIncludeSpamTrash = value;
        }

        [DeprovisioningAttribute]
        public string GoogleEmailApiQuery
        {
            get => _googleEmailApiQuery;
            set => _googleEmailApiQuery = value;
        }

        [DeprovisioningAttribute]
        public string GoogleDriveApiQuery
        {
            get => _googleDriveApiQuery;
            set => _googleDriveApiQuery = value;
        }

        [DeprovisioningAttribute]
        public List<string> ExcludedDriveFolders
        {
            get => _excludedDriveFolders;
            set => _excludedDriveFolders = value;
        }

        [DeprovisioningAttribute]
        public string GoogleCalendarName
        {
            get => _googleCalendarName;
            set => _googleCalendarName = value;
        }

        [DeprovisioningAttribute]
        public string GoogleContactsLabel
        {
            get => _googleContactsLabel;
            set => _googleContactsLabel = value;
        }

        [DeprovisioningAttribute]
        public string GoogleDocumentsFolderName
        {
            get => _googleDocumentsFolderName;
            set => _googleDocumentsFolderName = value;
        }

        [DeprovisioningAttribute]
        public string OfficeMailFolderName
        {
            get => _officeMailFolderName;
            set => _officeMailFolderName = value;
        }

        [DeprovisioningAttribute]
        public string OfficeMailQuery
        {
            get => _officeMailQuery;
            set => _officeMailQuery = value;
        }

        [DeprovisioningAttribute]
        public string OfficeCalendarFolderName
        {
            get => _officeCalendarFolderName;
            set => _officeCalendarFolderName = value;
        }

        [DeprovisioningAttribute]
        public string OfficeContactsFolderName
        {
            get => _officeContactsFolderName;
            set => _officeContactsFolderName = value;
        }

        [DeprovisioningAttribute]
        public string OfficeDriveFolderName
        {
            get => _officeDriveFolderName;
            set => _officeDriveFolderName = value;
        }

        [DeprovisioningAttribute]
        public bool OfficeDriveOnlyShared
        {
            get => _officeDriveOnlyShared;
            set => _officeDriveOnlyShared = value;
        }

        /// <summary>
        /// Assigning null here makes MapStandardMailLabel throw, because FirstOrDefault is called
        /// on this list without a null check.
        /// </summary>
        [DeprovisioningAttribute]
        public List<NameValueStringPair> MailMappingLabels
        {
            get => _mailMappingLabels;
            set => _mailMappingLabels = value;
        }

        /// <summary>
        /// Returns the Value of the first pair whose Name equals standardFolderName under
        /// InvariantCultureIgnoreCase. It returns standardFolderName itself when no pair matches or
        /// the match has a null, empty or whitespace Value. Example: if MailMappingLabels holds
        /// {Name = "Sent", Value = "Outbox"}, a call with "SENT" returns "Outbox". A call with
        /// "Drafts" returns a default pair's Value if one is named "Drafts", else "Drafts".
        /// </summary>
        public string MapStandardMailLabel(string standardFolderName)
        {
            // The ?? falls through to the defaults only when no caller pair matches at all.
            // FirstOrDefault takes the earliest match, so duplicate names resolve to the first
            // entry in list order.
            var mapped = MailMappingLabels.FirstOrDefault(c =>
                    string.Compare(c.Name, standardFolderName, StringComparison.InvariantCultureIgnoreCase) == 0)
                         ?? _defaultMailMappingLabels.FirstOrDefault(c =>
                             string.Compare(c.Name, standardFolderName, StringComparison.InvariantCultureIgnoreCase) ==
                             0);

            if (mapped != null)
            {
                // A matched pair with a blank Value does not fall back to the defaults; control
                // drops to the final return and the input name comes back unchanged.
                if (!string.IsNullOrWhiteSpace(mapped?.Value))
                {
                    return mapped.Value;
                }
            }

            // Reached on no match or a blank Value, so unknown names pass through as given.
            return standardFolderName;
        }

        [DeprovisioningAttribute]
        public List<NameValueStringPair> ChatSpacesToFoldersMapping
        {
            get => _chatSpacesToFoldersMapping;
            set => _chatSpacesToFoldersMapping = value;
        }
    }
}
