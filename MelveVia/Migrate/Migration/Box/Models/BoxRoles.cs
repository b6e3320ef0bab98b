using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Box.Models
{
    /// <summary>
    /// The access a collaboration role becomes on the destination: reading, or editing.
    /// </summary>
    public static class BoxRoles
    {
        public static readonly string Viewer = AclItem.ACE_ROLE_READ;
        public static readonly string CoOwner = AclItem.ACE_ROLE_CAN_WRITE;
    }
}
