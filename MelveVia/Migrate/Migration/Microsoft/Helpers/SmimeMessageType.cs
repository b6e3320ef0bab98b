/*
 * Named S/MIME classifications for a message, from NOT_SMIME (0) to UNKNOWN (4).
 */
namespace MelveVia.Migrate.Migration.Microsoft.Helpers;

#region SMIME Types
    public enum SmimeMessageType 
    {
        NOT_SMIME = 0,
        CLEAR_SIGNED = 1,
        OPAQUE_SIGNED = 2,
        ENCRYPTED = 3,
        UNKNOWN = 4
    }
#endregion
