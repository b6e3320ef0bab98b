/*
 * Whether appointment fanout is prevented, enabled, or enabled only for internal appointments,
 * with display text.
 */
using System.ComponentModel;

namespace MelveVia.Migrate.Migration.Core
{
    public enum SyncEventBehaviour
    {
        [Description("Prevent Appointment Fanout")]
        PreventFanout,
        [Description("Enable Appointment Fanout")]
        EnableFanout,
        [Description("Enable Appointment Fanout for Internal Appointments")]
        EnableInternalFanout
    }
}
