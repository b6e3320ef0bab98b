/*
 * Holds a parsed name in three settable parts. The fields start as an empty string or an empty
 * array, so a part that is never set reads as empty, not null.
 */
namespace MelveVia.Migrate.Common
{
    public class NameParts
    {
        private string surname = string.Empty;
        private string forename = string.Empty;
        private string[] middleNames = System.Array.Empty<string>();

        public NameParts()
        {
        }

        public string Surname
        {
            get { return surname; }
            set { surname = value; }
        }

        public string Forename
        {
            get { return forename; }
            set { forename = value; }
        }

        public string[] MiddleNames
        {
            get { return middleNames; }
            set { middleNames = value; }
        }

        public bool IsEmpty
        {
            get
            {
                // True only when all three parts are empty; a MiddleNames assigned null is treated
                // as holding no middle names.
                return string.IsNullOrEmpty(Surname) && string.IsNullOrEmpty(Forename) && (MiddleNames ?? System.Array.Empty<string>()).Length == 0;
            }
        }
    }
}
