/*
 * Holds a list item as an integer id plus a name-to-value field map, which starts out empty.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class CustomListItem
    {
        public CustomListItem()
        {
            Fields = new Dictionary<string, object>();
        }

        public int Id { get;set; }
        public Dictionary<string, object> Fields { get; set; }
    }
}
