/*
 * Holds an item's class string and its hidden and system flags, set by the constructor and
 * settable afterwards without validation.
 */
namespace MelveVia.Migrate.Migration.Pst
{
    public class PstItem
    {
        public PstItem(string itemClass, bool isHidden, bool isSystem)
        {
            Class = itemClass;
            IsHidden = isHidden;
            IsSystem = isSystem;
        }

        public bool IsHidden { get; set; }
        public bool IsSystem { get; set; }
        public string Class { get; set; }
    }
}
