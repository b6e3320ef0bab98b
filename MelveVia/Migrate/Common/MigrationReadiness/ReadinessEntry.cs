/*
 * A mutable record of one readiness finding: two string identifiers, an item type, an issue type,
 * a description and a severity. No checks run on assignment, so Id and GroupId may be null, empty
 * or repeated across entries. Each enum property holds its zero value until it is set.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Common.MigrationReadiness
{
    public class ReadinessEntry
    {
        private string _id;
        private string _groupId;
        private ReadinessItemType _itemType;
        private ReadinessIssueType _issueType;
        private string _description;
        private ReadinessSeverity _severity;

        public ReadinessEntry()
        {
        }

        public string Id
        {
            get
            {
                return this._id;
            }
            set
            {
                this._id = value;
            }
        }

        public string GroupId
        {
            get
            {
                return this._groupId;
            }
            set
            {
                this._groupId = value;
            }
        }

        public ReadinessItemType ItemType
        {
            get
            {
                return this._itemType;
            }
            set
            {
                this._itemType = value;
            }
        }

        public ReadinessIssueType IssueType
        {
            get
            {
                return this._issueType;
            }
            set
            {
                this._issueType = value;
            }
        }

        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                this._description = value;
            }
        }

        public ReadinessSeverity Severity
        {
            get
            {
                return this._severity;
            }
            set
            {
                this._severity = value;
            }
        }
    }
}
