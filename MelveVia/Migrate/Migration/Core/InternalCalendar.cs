/*
 * Calendar record for one user. It holds a display name, a description, colours, a time zone id,
 * two source ids and the users it is shared with, with strings defaulting to empty and the list to
 * empty rather than null. The RIGHTS_ values are permission codes kept as static fields.
 */
using System.Collections.Generic;

using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    public class InternalCalendar : InternalBase
    {
        public static readonly string MAIN_CALENDAR = T8dd592349cc7380e1dff;
        /// <summary>
        /// The rights from READ to ALL are powers of two, 1 through 512, so they combine as bit
        /// flags; READ|ADD|EDIT is 1+32+128 = 161. NONE is -1, all bits set, so test it with ==
        /// rather than &amp;.
        /// </summary>
        public static readonly int RIGHTS_NONE = -1;
        public static readonly int RIGHTS_READ = 1;
        public static readonly int RIGHTS_FREE_BUSY = 2;
        public static readonly int RIGHTS_FREE_BUSY_DETAIL = 4;
        public static readonly int RIGHTS_DELETE = 8;
        public static readonly int RIGHTS_DELETE_OWN = 16;
        public static readonly int RIGHTS_ADD = 32;
        public static readonly int RIGHTS_ADD_FOLDER = 64;
        public static readonly int RIGHTS_EDIT = 128;
        public static readonly int RIGHTS_EDIT_OWN = 256;
        public static readonly int RIGHTS_ALL = 512;


        /// <summary>
        /// Starts empty; the setter stores whatever list is given, including null.
        /// </summary>
        private List<string> _sharedUsers = new List<string>();

        private string _name = string.Empty;

        private string _primaryCalendarName = string.Empty;
        private string _description = string.Empty;
        private string _backgroundColor = string.Empty;
        private string _foregroundColor = string.Empty;
        private string _tzId = string.Empty;
        private string _sourceId = string.Empty;
        private string _calendarSourceId = string.Empty;

        #region Constructors
        /// <summary>
        /// The accessor is created when userId is non-null; Id is not assigned here and stays null
        /// until set.
        /// </summary>
        public InternalCalendar(Configuration configuration, string userId) : base(configuration, userId) { }

        #endregion

        #region Members
        public List<string> SharedUsers
        {
            get { return _sharedUsers; }
            set { _sharedUsers = value; }
        }

        /// <summary>
        /// What to show
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string PrimaryCalendarName
        {
            get { return _primaryCalendarName; }
            set { _primaryCalendarName = value; }
        }
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        public string BackgroundColor
        {
            get { return _backgroundColor; }
            set { _backgroundColor = value; }
        }
        public string ForegroundColor
        {
            get { return _foregroundColor; }
            set { _foregroundColor = value; }
        }
        public string TzId
        {
            get { return _tzId; }
            set { _tzId = value; }
        }
        public string SourceId
        {
            get { return _sourceId; }
            set { _sourceId = value; }
        }
        public string CalendarSourceId
        {
            get { return _calendarSourceId; }
            set { _calendarSourceId = value; }
        }

        #endregion Members
    }
}
