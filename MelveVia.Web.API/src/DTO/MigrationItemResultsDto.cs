/*
 * Holds one result record as six settable values: an integer Code and the strings DetailedType,
 * Id, Reason, Details and UserId. All start at 0 or empty and are stored exactly as assigned.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Web.API.DTO
{
    public class MigrationItemResultsDto
    {
        /// <summary>
        /// Code starts at 0, and the class attaches no meaning to any particular code.
        /// </summary>
        private int code = 0;
        private string detailedType = string.Empty;
        /// <summary>
        /// Id is a string here, unlike MigrationItemDto's int Id, so matching the two needs a
        /// conversion.
        /// </summary>
        private string id = string.Empty;
        private string reason = string.Empty;
        private string details = string.Empty;
        private string userId = string.Empty;

        public MigrationItemResultsDto()
        {

        }

        public string DetailedType
        {
            get
            {
                return detailedType;
            }
            set
            {
                detailedType = value;
            }
        }

        public int Code
        {
            get
            {
                return code;
            }
            set
            {
                code = value;
            }
        }

        public string Id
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

        public string Reason
        {
            get
            {
                return reason;
            }
            set
            {
                reason = value;
            }
        }

        public string Details
        {
            get
            {
                return details;
            }
            set
            {
                details = value;
            }
        }

        public string UserId
        {
            get
            {
                return userId;
            }
            set
            {
                userId = value;
            }
        }
    }

}
