namespace MelveVia.Migrate.Migration.Core
{
    // The save form with the synchronous flag that token caches call.
    public partial class InternalBase
    {
        /// <summary>
        /// Saves through Save(allowUpdate). InternalBase writes straight through its database
        /// access, so every save has completed when it returns: synchronous only states what the
        /// caller relies on.
        /// </summary>
        public bool Save(bool allowUpdate = true, bool synchronous = true)
        {
            return Save(allowUpdate);
        }
    }
}
