/*
 * Pairs a display string TypeName with an integer TypeValue; both are plain settable values
 * starting at empty and 0, and nothing here checks that one matches the other.
 */
namespace MelveVia.Web.API.DTO
{
    public class MigrationItemType
    {
        private string typeName = string.Empty;
        private int typeValue = 0;

        public MigrationItemType()
        {

        }

        public string TypeName
        {
            get
            {
                return typeName;
            }
            set
            {
                typeName = value;
            }
        }

        public int TypeValue
        {
            get
            {
                return typeValue;
            }
            set
            {
                typeValue = value;
            }
        }
    }

}
