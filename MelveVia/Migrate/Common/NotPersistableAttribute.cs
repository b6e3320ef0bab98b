using System;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// This attribute can be applied to properties or members. This indicates that the property/member should not
    /// be persisted in the XML configuration data when stored.
    /// </summary>
    public class NotPersistableAttribute : Attribute
    {
        /// <summary>
        /// Marks a member to leave out of the stored XML configuration.
        /// </summary>
        public NotPersistableAttribute()
        {
        }
    }
}
