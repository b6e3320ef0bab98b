namespace MelveVia.Migrate.Migration.Oracle.Communications
{
    /// <summary>
    /// The vCard 3.0 lines of the contacts server's address books as VCardProcessor reads them: a
    /// line is "KEY:value", where a typed key carries its type ("EMAIL;TYPE=HOME").
    /// </summary>
    public static class OracleCommunicationsConstants
    {
        public const string VCard_Begin = "BEGIN:VCARD";
        public const string VCard_End = "END:VCARD";
        public const string Colon = ":";
        public const string Comment_Separator = "\n";

        public const string VERSION_KEY = "VERSION";
        public const string VERSION_VALUE = "3.0";

        /// <summary>
        /// The contact's id, either plain or with its value type given (vCard's "UID;VALUE=TEXT").
        /// </summary>
        public const string UID_Key = "UID";
        public const string FN_Key = "UID;VALUE=TEXT";
        public const string UID_VALUE_PREFIX = "urn:uuid:";
        public const string UID_VALUE_GROUP_SUFFIX = "-group-";

        /// <summary>
        /// The formatted (display) name, and the structured name "family;given;middle;prefix;suffix".
        /// </summary>
        public const string N_Key = "FN";
        public const string N_KEY = "N";
        public const string NICKNAME_KEY = "NICKNAME";
        public const string TITLE_KEY = "TITLE";
        public const string TITLE_KEY2 = "ROLE";
        public const string ORG_KEY = "ORG";
        public const string NOTE_KEY = "NOTE";
        public const string BDAY_KEY = "BDAY";
        public const string ANNIVERSARY_KEY = "ANNIVERSARY";
        public const string IMPP_KEY = "IMPP";
        public const string MEMBER_KEY = "MEMBER";

        public const string TYPE_Key = "TYPE=";
        public const string EMAIL_KEY = "EMAIL";
        public const string EMAIL_WORK_KEY = "EMAIL;TYPE=WORK";
        public const string EMAIL_HOME_KEY = "EMAIL;TYPE=HOME";
        public const string EMAIL_OTHER_KEY = "EMAIL;TYPE=OTHER";
        public const string ADR_KEY = "ADR";
        public const string ADR_WORK_KEY = "ADR;TYPE=WORK";
        public const string ADR_HOME_KEY = "ADR;TYPE=HOME";
        public const string TEL_WORK_KEY = "TEL;TYPE=WORK";
        public const string TEL_HOME_KEY = "TEL;TYPE=HOME";
        public const string TEL_CELL_KEY = "TEL;TYPE=CELL";
        public const string TEL_PAGER_KEY = "TEL;TYPE=PAGER";
        public const string TEL_FAX_KEY = "TEL;TYPE=FAX";
        public const string TEL_VOICE_KEY = "TEL;TYPE=VOICE";
        public const string URL_PERSONAL_KEY = "URL;TYPE=HOME";
        public const string URL_OTHER_KEY = "URL";

        /// <summary>
        /// The address book a card belongs to; a card whose address book is "group" is a group of
        /// contacts (its MEMBER lines).
        /// </summary>
        public const string X_ADDRESSBOOK_KEY = "X-ADDRESSBOOK";
        public const string ADDRESSBOOK_NAME_KEY = "group";
        public const string Personal_Group = "personal";
        public const string Shared_Personal_Group = "sharedpersonal";
        public const string Global_Group = "global";
        public const string Shared_Global_Group = "sharedglobal";
    }
}
